using System;
using System.ComponentModel;
using System.Windows;

namespace DCT
{
    /// <summary>
    /// The main window of DCT: the menus and the tool bar, the drives on the left and the views of
    /// the selected drive on the right.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = App.GetProductName() + " " + App.GetVersion();
        }

        #region Window events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            App app = (App)Application.Current;
            if (app.Splash != null)
            {
                app.Splash.Close(TimeSpan.Zero);
            }
            App.Language.UpdateToCurrentLanguage();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        #endregion

        #region Menu commands

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void menuHelpContents_Click(object sender, RoutedEventArgs e)
        {
            App.Help.OpenPage(Help.HelpManager.HelpPages.MainWindow);
        }

        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            RendaNia.UIComponents.CustomMessageBox.Show(this, Title, Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion
    }
}
