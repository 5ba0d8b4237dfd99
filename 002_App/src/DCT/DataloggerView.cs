using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DataLogger;
using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;

namespace DCT
{
    /// <summary>
    /// A drive's data-logger view. Live, it starts and stops the drive's data logger, shows its
    /// status as polled, and opens the logged sessions stored on the drive. In viewer mode it shows
    /// a logged session: a row per sample with the time and each signal's value.
    /// </summary>
    public class DataloggerView : LiveUserControlBase
    {
        private Drive m_drive;
        private DLObjectInterface m_dataLogger;
        private DLSession m_session;
        private string m_sessionName = string.Empty;
        private TextBlock m_status = new TextBlock();
        private ListView m_list = new ListView();

        private delegate void UpdateStatusDelegate(string status);

        public DataloggerView(Drive drive, bool viewerMode)
            : base(drive)
        {
            m_drive = drive;
            IsInViewerMode = viewerMode;

            DockPanel panel = new DockPanel();

            if (!viewerMode)
            {
                StackPanel toolbar = new StackPanel();
                toolbar.Orientation = Orientation.Horizontal;
                toolbar.Children.Add(NewButton(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0002"), (s, e) => Report(m_dataLogger.StartLogger())));
                toolbar.Children.Add(NewButton(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0003"), (s, e) => Report(m_dataLogger.StopLogger())));
                toolbar.Children.Add(NewButton(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0004"), (s, e) => OpenSessions()));
                toolbar.Children.Add(NewButton(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0005"), (s, e) => OpenSettings()));
                m_status.Margin = new Thickness(6, 0, 0, 0);
                m_status.VerticalAlignment = VerticalAlignment.Center;
                toolbar.Children.Add(m_status);
                DockPanel.SetDock(toolbar, Dock.Top);
                panel.Children.Add(toolbar);

                StartLogger();
            }

            panel.Children.Add(m_list);
            Content = panel;
        }

        private static Button NewButton(string text, RoutedEventHandler click)
        {
            Button button = new Button();
            button.Content = text;
            button.Margin = new Thickness(3);
            button.MinWidth = 60;
            button.Click += click;
            return button;
        }

        public bool IsInViewerMode { get; private set; }

        /// <summary>
        /// The tab's text: the session's file name in viewer mode, else the drive's name.
        /// </summary>
        public string GetLoggerName()
        {
            if (IsInViewerMode && m_sessionName.Length > 0)
                return m_sessionName;

            return m_drive.DriveName;
        }

        #region Live logger

        /// <summary>
        /// Opens the drive's data logger and polls its status; a failure is reported and leaves
        /// the view without a logger.
        /// </summary>
        private void StartLogger()
        {
            if (!m_drive.IsOnline || m_drive.DriveCommunication == null)
                return;

            m_dataLogger = m_drive.DriveCommunication.GetDataLoggerInstance(1);
            DLFacadeReturn opened = m_dataLogger.OpenConnection();
            if (!opened.OperationSuccessful)
            {
                Report(opened);
                m_dataLogger = null;
                return;
            }

            m_dataLogger.StatusAndSignalValuesReceived += new DLObjectInterface.StatusAndSignalValuesReceivedEventHandler(m_dataLogger_StatusAndSignalValuesReceived);
            m_dataLogger.ErrorOccured += new DLObjectInterface.ErrorEventHandler(Report);
            m_dataLogger.StartStatusPolling();
        }

        private void m_dataLogger_StatusAndSignalValuesReceived(DataLogger.DataLogger.StatusAndSignalValues ret)
        {
            string status = ret.ActualStatus.ToString();

            if (Dispatcher.CheckAccess())
            {
                UpdateStatus(status);
            }
            else
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new UpdateStatusDelegate(UpdateStatus), status);
            }
        }

        private void UpdateStatus(string status)
        {
            m_status.Text = status;
        }

        private void Report(DLFacadeReturn result)
        {
            if (result != null && !result.OperationSuccessful)
            {
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("DATALOGGER2") + Environment.NewLine +
                    EventDefinitionManager.FormatException(result.ToString()), m_drive.DriveName, DCTEvent.EventType.WARNING));
            }
        }

        private void OpenSessions()
        {
            if (m_dataLogger == null)
                return;

            DataLoggerOpenDialog dialog = new DataLoggerOpenDialog(m_drive, m_dataLogger);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        /// <summary>
        /// The settings dialog on the logger's current settings; without a logger, on defaults
        /// (load and save as .vdl only).
        /// </summary>
        private void OpenSettings()
        {
            DLSettings settings = new DLSettings();
            if (m_dataLogger != null)
            {
                DLFacadeReturn<DLSettings> current = m_dataLogger.GetCurrentSettings();
                if (current.OperationSuccessful)
                    settings = current.ReturnValue;
                else
                    Report(current);
            }

            DataLoggerSettings dialog = new DataLoggerSettings(m_drive, m_dataLogger, settings);
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        #endregion

        #region Session viewer

        public void LoadSession(DLSession session)
        {
            m_session = session;
            ShowSession();
        }

        public void LoadSessionFromFile(string sessionfile)
        {
            m_sessionName = Path.GetFileName(sessionfile);
            LoadSession(new DLSession(sessionfile));
        }

        /// <summary>
        /// A column for the time and for each signal of the logged data, a row per sample.
        /// </summary>
        private void ShowSession()
        {
            GridView gridView = new GridView();
            DataTable table = new DataTable();
            table.Columns.Add("Time", typeof(decimal));

            if (m_session != null)
            {
                foreach (TimeAndValues sample in m_session.ValueList)
                {
                    DataRow row = table.NewRow();
                    row["Time"] = sample.Time;
                    foreach (StatusSignalValue value in sample.Values)
                    {
                        if (!table.Columns.Contains(value.Name))
                            table.Columns.Add(value.Name, typeof(double));
                        row[value.Name] = value.ActualValue;
                    }
                    table.Rows.Add(row);
                }
            }

            foreach (DataColumn column in table.Columns)
            {
                GridViewColumn gridColumn = new GridViewColumn();
                gridColumn.Header = column.ColumnName;
                gridColumn.DisplayMemberBinding = new System.Windows.Data.Binding("[" + column.ColumnName + "]");
                gridView.Columns.Add(gridColumn);
            }

            m_list.View = gridView;
            m_list.ItemsSource = table.DefaultView;
        }

        #endregion

        #region LiveUserControlBase implementation

        public override bool IsClosingViewOK()
        {
            return true;
        }

        public override void CloseView()
        {
            if (m_dataLogger != null)
            {
                m_dataLogger.StopStatusPolling();
                m_dataLogger.CloseConnection();
                m_dataLogger = null;
            }
        }

        public override void ViewActivated()
        {
        }

        /// <summary>
        /// The session's samples as CSV text.
        /// </summary>
        public override void CopyViewToClipboard()
        {
            DataView view = m_list.ItemsSource as DataView;
            if (view == null)
                return;

            StringBuilder text = new StringBuilder();
            foreach (DataRowView row in view)
            {
                text.AppendLine(string.Join(";", row.Row.ItemArray));
            }
            Clipboard.SetText(text.ToString());
        }

        public override bool CopyViewToClipboard_CanExecute()
        {
            return m_list.ItemsSource is DataView && ((DataView)m_list.ItemsSource).Count > 0;
        }

        #endregion
    }
}
