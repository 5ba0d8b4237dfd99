using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Microsoft.Win32;
using RendaNia.Branding;

namespace RendaNia.EventReporting
{
    /// <summary>
    /// Shows the visible events of EventStorage with a filter per type, and lets the user clear
    /// them or save them to a log file. Events added while the window is open appear at once.
    /// </summary>
    public partial class EventReportingView : System.Windows.Window
    {
        /// <summary>
        /// Window the view is opened from.
        /// </summary>
        public enum EventReportingParent
        {
            MAIN
        }

        private string m_applicationName;
        private EventReportingParent m_parent;

        /// <param name="style">style of the opening window; used when it fits this window</param>
        /// <param name="brandDocument">brand settings of the event window, or null</param>
        /// <param name="language">language texts, made available to the window as the resource "Language"</param>
        /// <param name="parent">window the view is opened from</param>
        /// <param name="applicationName">application name written to saved log files</param>
        public EventReportingView(Style style, BrandDocument brandDocument, XmlDataProvider language, EventReportingParent parent, string applicationName)
        {
            InitializeComponent();

            m_applicationName = applicationName;
            m_parent = parent;

            if (style != null && style.TargetType != null && style.TargetType.IsAssignableFrom(GetType()))
            {
                Style = style;
            }
            if (language != null)
            {
                Resources["Language"] = language;
            }
            ApplyBrand(brandDocument);

            listView.ItemsSource = EventStorage.Events;
            UpdateFilter();

            EventStorage.EventAdded += new EventAdded(EventStorage_EventAdded);
            Closed += new EventHandler(EventReportingView_Closed);
        }

        private void ApplyBrand(BrandDocument brandDocument)
        {
            try
            {
                if (brandDocument is DCTBrandDocument)
                {
                    ((DCTBrandDocument)brandDocument).SetWindowStyle(DCTBrandDocument.Windows.EVENT, this);
                }
                else if (brandDocument is SUTBrandDocument)
                {
                    ((SUTBrandDocument)brandDocument).SetWindowStyle(SUTBrandDocument.Windows.EVENT, this);
                }
            }
            catch (Exception ex)
            {
                EventStorage.AddEvent(new DCTEvent(ex.Message, DCTEvent.EventType.SessionDebug));
            }
        }

        public EventReportingParent ReportingParent
        {
            get { return m_parent; }
        }

        /// <summary>
        /// Shows the events of the checked types and the counts in the check box texts.
        /// </summary>
        private void UpdateFilter()
        {
            bool errors = ErrorsCheckBox.IsChecked == true;
            bool warnings = WarningsCheckBox.IsChecked == true;
            bool messages = MessagesCheckBox.IsChecked == true;

            lock (EventStorage.Events)
            {
                foreach (DCTEvent e in EventStorage.Events)
                {
                    switch (e.Type)
                    {
                        case DCTEvent.EventType.Error:
                            e.Visible = errors;
                            break;
                        case DCTEvent.EventType.Warning:
                            e.Visible = warnings;
                            break;
                        default:
                            e.Visible = messages;
                            break;
                    }
                }
            }

            ErrorsCheckBox.Content = "Errors (" + EventStorage.ErrorCount + ")";
            WarningsCheckBox.Content = "Warnings (" + EventStorage.WarningCount + ")";
            MessagesCheckBox.Content = "Messages (" + EventStorage.InfoCount + ")";
            listView.Items.Refresh();
        }

        private void EventStorage_EventAdded(DCTEvent report)
        {
            // Events may come from worker threads.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateFilter));
        }

        private void EventReportingView_Closed(object sender, EventArgs e)
        {
            EventStorage.EventAdded -= new EventAdded(EventStorage_EventAdded);
        }

        private void Filter_Click(object sender, RoutedEventArgs e)
        {
            UpdateFilter();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            EventStorage.ClearEvents();
            UpdateFilter();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            dialog.FileName = "event_report.txt";
            if (dialog.ShowDialog(this) == true)
            {
                try
                {
                    EventStorage.WriteLogFile(ErrorsCheckBox.IsChecked == true, WarningsCheckBox.IsChecked == true, MessagesCheckBox.IsChecked == true, dialog.FileName, m_applicationName);
                }
                catch (Exception ex)
                {
                    EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN10") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Error));
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listView_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = e.OriginalSource as GridViewColumnHeader;
            if (column == null || column.Column == null)
            {
                return;
            }

            string property = null;
            if (column.Column == IndexColumn) { property = "Index"; }
            else if (column.Column == TypeColumn) { property = "TypeAsString"; }
            else if (column.Column == TimeColumn) { property = "Time"; }
            else if (column.Column == DriveColumn) { property = "DriveName"; }
            else if (column.Column == MessageColumn) { property = "Message"; }

            try
            {
                ListViewSorter.SortListView(listView, property);
            }
            catch (Exception ex)
            {
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("ERV1") + EventDefinitionManager.FormatException(ex.Message), DCTEvent.EventType.Warning));
            }
        }
    }
}
