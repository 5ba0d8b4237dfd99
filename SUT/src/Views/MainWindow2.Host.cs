using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace App
{
    /// <summary>
    /// The menu commands of MainForm.xaml without a handler in MainWindow2.cs, and what the pages
    /// and the filter list read and set on the window.
    /// </summary>
    public partial class MainWindow2
    {
        private string m_ConfigPath = string.Empty;
        private bool m_OverwriteParameters;

        private void OpenFileMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "SUT project (*.vcx)|*.vcx";
            if (dialog.ShowDialog(this) == true)
            {
                OpenFile(dialog.FileName);
            }
        }

        /// <summary>A project chosen in the recent projects menu or on the project page is opened.</summary>
        public void Handle(string fileName)
        {
            OpenFile(fileName);
        }

        private void OptionsMenuExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Window dialog = new Window();
            dialog.Title = Text.Translate("Options");
            dialog.Owner = this;
            dialog.SizeToContent = SizeToContent.WidthAndHeight;
            dialog.ResizeMode = ResizeMode.NoResize;
            OptionsDialogView view = new OptionsDialogView();
            view.DataContext = AppInfo.Settings.GeneralOptions;
            dialog.Content = view;
            dialog.ShowDialog();
            DisableTaskPages();
        }

        /// <summary>The file and folder progress bars are shown in debug mode.</summary>
        public bool ShowDetailedProgress
        {
            get { return m_Debug; }
        }

        /// <summary>The event log of the run, shown when programming ends; empty when nothing was logged.</summary>
        public string ReportText
        {
            get { return Dialogs.Events.Count == 0 ? string.Empty : Dialogs.GetReport(true, true, false, Title); }
        }

        /// <summary>Unattended runs close the window when programming succeeded.</summary>
        public bool CloseOnSuccess
        {
            get { return !m_Interactive; }
        }

        public string ConfigPath
        {
            get { return m_ConfigPath; }
            set { m_ConfigPath = value; }
        }

        public bool OverwriteParameters
        {
            get { return m_OverwriteParameters; }
            set { m_OverwriteParameters = value; }
        }
    }
}
