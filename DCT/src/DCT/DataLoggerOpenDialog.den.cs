/*
 * Lists data logger session files for one drive and lets the user load a session into a view in
 * that drive's window, refresh the list, or delete the log files. FillFileList asks the data
 * logger for file paths and their metadata and wraps each readable one in a ListItemWrapper.
 * Loading runs on a BackgroundWorker: the worker reads the session off the UI thread, and the
 * completion handler then opens the view and clears the item's loading flag. Only one load runs at
 * a time, and the buttons stay disabled until it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DataLogger;
using RendaNia;
using GalbeVan;
using RendaNia.EventReporting;
using System.Data;
using System.ComponentModel;

namespace DCT
{
    /// <summary>
    /// Interaction logic for DataLoggerOpenDialog.xaml
    /// </summary>
    public partial class DataLoggerOpenDialog : Window
    {
        /// <summary>
        /// Source of paths, metadata and sessions; listing and deleting cast it to the concrete
        /// DataLogger.DataLogger type.
        /// </summary>
        private DataLogger.DLObjectInterface m_Datalogger;
        private Drive m_Drive;
        /// <summary>
        /// Non-null only while a load is running; LoadSession checks it to refuse a second load,
        /// and the completion handler sets it back to null.
        /// </summary>
        private BackgroundWorker m_bgWorker;

        public string SelectedFile { get; private set; }

        /// <summary>
        /// InitializeComponent must run first, because Localize and FillFileList use the controls
        /// it creates.
        /// </summary>
        public DataLoggerOpenDialog(Drive drive, DataLogger.DLObjectInterface datalogger)
        {
            m_Drive = drive;
            m_Datalogger = datalogger;

            InitializeComponent();

            Localize();

            FillFileList();

            Closing += new System.ComponentModel.CancelEventHandler(DataLoggerOpenDialog_Closing);
        }

        /// <summary>
        /// Only the completion handler is removed; the worker is not cancelled, so a running load
        /// still reads the session but opens no view and touches no buttons.
        /// </summary>
        void DataLoggerOpenDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_bgWorker != null)
            {
                m_bgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(Datalogger_RunWorkerCompleted);
            }
        }

        private void Localize()
        {
            // Localisation.
            this.Title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0032");
            this.gbSessions.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0067");
            this.btnLoad.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0068");
            this.btnRefresh.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0069");
            this.btnDelete.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0070");
            this.btnCancel.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0071");

            this.Icon = WPFTools.LoadIconFromFile(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\datalogger.png"));
        }

        private void FillFileList()
        {
            // The listing runs synchronously on the UI thread, so the cursor shows wait until one
            // of the Arrow resets below.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            // Refresh is disabled while a load runs, so clearing here never drops an item whose
            // IsLoading flag is still set.
            listSessions.Items.Clear();
            DataLogger.DLFacadeReturn<List<string>> paths = (m_Datalogger as DataLogger.DataLogger).Log_GetLogFilePaths();
            if (paths.OperationSuccessful)
            {
                foreach (string path in paths.ReturnValue)
                {
                    DLFacadeReturn<DLMetadata> metadata = m_Datalogger.Log_GetDataLoggerMetadata(path);
                    // A path whose metadata cannot be read is skipped without a report, so the
                    // list can hold fewer entries than there are paths.
                    if (metadata.OperationSuccessful)
                        listSessions.Items.Add(new ListItemWrapper(path, metadata.ReturnValue.GetAsDataTable()));
                }
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0074") + EventDefinitionManager.FormatException(paths.ToString()), m_Drive.DriveName, DCTEvent.EventType.WARNING));
            }

            this.Cursor = System.Windows.Input.Cursors.Arrow;

        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no item is selected or the selected item is already loading.
            if (listSessions.SelectedIndex != -1 && !((ListItemWrapper)listSessions.SelectedItem).IsLoading)
                LoadSession((ListItemWrapper)listSessions.SelectedItem);
        }

        private void LoadSession(ListItemWrapper item)
        {
            // A click while a load is running is ignored without any message.
            if (m_bgWorker == null)
            {
                DisableButtons();
                item.IsLoading = true;
                m_bgWorker = new System.ComponentModel.BackgroundWorker();
                m_bgWorker.DoWork += new DoWorkEventHandler(LoadSession_DoWork);
                m_bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Datalogger_RunWorkerCompleted);
                // The worker argument is a two-element list, with the data logger at index 0 and
                // the path at index 1; LoadSession_DoWork reads it by those positions.
                List<object> args = new List<object>();
                args.Add(m_Datalogger);
                args.Add(item.Path);
                m_bgWorker.RunWorkerAsync(args);
            }
        }
        
        void Datalogger_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // If DoWork throws, the error is reported and e.Result, which would rethrow it, is
            // not read; the null check covers only a result that was never set.
            if (e.Error != null)
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("DATALOGGER2") + System.Environment.NewLine + EventDefinitionManager.FormatException(e.Error.ToString()), m_Drive.DriveName, DCTEvent.EventType.WARNING));
                // An error carries no path, so every item's loading flag is cleared.
                foreach (ListItemWrapper loadingItem in listSessions.Items)
                    loadingItem.IsLoading = false;
            }
            else if (e.Result != null)
            {
                // This layout matches what LoadSession_DoWork stores, with the session at index 0
                // and the path at index 1.
                DLFacadeReturn<DLSession> session = ((List<object>)e.Result)[0] as DLFacadeReturn<DLSession>;
                string path = ((List<object>)e.Result)[1] as string;

                if (session.OperationSuccessful)
                {
                    MainWindow m = System.Windows.Application.Current.MainWindow as MainWindow;
                    // The view opens in the drive window that the main window's WindowManager
                    // keeps for this dialog's drive.
                    m.WindowManager.DriveWindows[m_Drive].CreateDataloggerView(session.ReturnValue);
                }
                else
                    EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("DATALOGGER2") + System.Environment.NewLine + EventDefinitionManager.FormatException(session.ToString()), m_Drive.DriveName, DCTEvent.EventType.WARNING));
                if (listSessions != null)
                {
                    lock (listSessions)
                    {
                        foreach (ListItemWrapper item in listSessions.Items)
                        {
                            // Items are matched by path, because only the path comes back from the
                            // worker.
                            if (item.Path == path)
                            {
                                item.IsLoading = false;
                            }
                        }
                    }
                }
            }
            // This runs for an error, a success and a null result alike, so a new load can start
            // and the buttons come back in every case.
            m_bgWorker = null;
            EnableButtons();
        }

        private void DisableButtons()
        {
            btnRefresh.IsEnabled = false;
            btnDelete.IsEnabled = false;
            btnLoad.IsEnabled = false;
        }

        private void EnableButtons()
        {
            btnRefresh.IsEnabled = true;
            btnDelete.IsEnabled = true;
            btnLoad.IsEnabled = true;
        }

        void LoadSession_DoWork(object sender, DoWorkEventArgs e)
        {
            DataLogger.DLObjectInterface d_log = ((List<object>)e.Argument)[0] as DataLogger.DLObjectInterface;
            string path = ((List<object>)e.Argument)[1] as string;

            // This runs on the worker thread and reads the session through the field rather than
            // the passed-in logger.
            DataLogger.DLFacadeReturn<DataLogger.DLSession> session = m_Datalogger.Log_GetDataLoggerSession(path);
            // Constants are converted only when the read succeeded, a trigger variable is set, and
            // the drive reports that variable's signal type as IEC REAL.
            if (session.OperationSuccessful && session.ReturnValue.Settings.TriggerVariable != null && m_Drive.DriveCommunication.GetSignalType(session.ReturnValue.Settings.TriggerVariable) == (int)CommUtils.IECDataTypes.REAL)
            {
                session.ReturnValue.Settings.ConvertConstantsFromREAL4();
            }

            // The path goes back with the session so the completion handler can find the item to
            // clear.
            List<object> args = new List<object>();
            args.Add(session);
            args.Add(path);
            e.Result = args;
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            FillFileList();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // No selection is passed, so this button does not depend on which item is selected; on
            // success the list is rebuilt, and on failure a warning is reported and the list is
            // kept.
            DataLogger.DLFacadeReturn result = (m_Datalogger as DataLogger.DataLogger).Log_DeleteFiles();

            if (result.OperationSuccessful)
            {
                FillFileList();
            }
            else
            {
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0075") + EventDefinitionManager.FormatException(result.ToString()), m_Drive.DriveName, DCTEvent.EventType.WARNING));
            }
        }

        // Wrapper class for the ListBox.

        private class ListItemWrapper : INotifyPropertyChanged
        {
            /// <summary>
            /// Full path of the log file; ToString shows only the file name without its extension,
            /// so a path ending in "\run1.dlg" shows as "run1".
            /// </summary>
            public string Path;
            /// <summary>
            /// Metadata table shown through ToolTip; when it is null, ToolTip returns null and no
            /// table is built.
            /// </summary>
            public DataTable Metadata;

            public ListItemWrapper(string path, DataTable metadata)
            {
                this.Path = path;
                this.Metadata = metadata;
            }

            /// <summary>
            /// Derived from IsLoading: Visible while loading, otherwise Collapsed.
            /// </summary>
            public Visibility Visibility
            {
                get
                {
                    if (IsLoading)
                        return Visibility.Visible;
                    return Visibility.Collapsed;
                }
            }

            private bool m_IsLoading;

            public bool IsLoading
            {
                get { return m_IsLoading; }
                set
                {
                    m_IsLoading = value;
                    NotifyChanged("IsLoading");
                    // Visibility has no setter of its own, so its change must be raised here for
                    // bindings to update.
                    NotifyChanged("Visibility");
                }
            }

            public string Text
            {
                get { return this.ToString(); }
            }

            public ListView ToolTip
            {
                get
                {
                    if (Metadata == null)
                        return null;

                    // A new ListView is built each time the property is read, so each read yields
                    // its own control.
                    ListView view = new ListView();
                    view.View = new GridView();
                    BindTableToListView(Metadata, view);
                    return view;
                }
            }

            private void BindTableToListView(DataTable table, ListView view)
            {
                ((GridView)view.View).Columns.Clear();
                // Adds one column per table column, using the column name as both the header and
                // the binding path into each row.
                foreach (DataColumn column in table.Columns)
                {
                    GridViewColumn c = new GridViewColumn();
                    c.Header = column.ColumnName;
                    c.DisplayMemberBinding = new System.Windows.Data.Binding(column.ColumnName);
                    ((GridView)view.View).Columns.Add(c);
                }
                // The binding has no path, so ItemsSource binds to the DataContext itself; WPF
                // binds a DataTable through its default view, so each row becomes one item.
                System.Windows.Data.Binding b = new System.Windows.Data.Binding();

                view.DataContext = table;
                view.SetBinding(ItemsControl.ItemsSourceProperty, b);
            }

            public override string ToString()
            {
                return System.IO.Path.GetFileNameWithoutExtension(Path);
            }

            // INotifyPropertyChanged stuff.
            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyChanged(string propName)
            {
                // With no subscribers, raising a change does nothing.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
