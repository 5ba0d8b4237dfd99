/*
 * Shows a startup dialog with localized texts and online and offline choices, where choosing
 * online closes it with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GalbeVan;

namespace DCT
{
    /// <summary>
    /// Interaction logic for StartupView.xaml
    /// </summary>
    public partial class StartupView : Window
    {
        public StartupView()
        {
            InitializeComponent();
            SetLanguageData(App.Language);
        }

        /// <summary>
        /// Labels the title, info text and both buttons from the language file.
        /// </summary>
        private void SetLanguageData(LanguageManager languageManager)
        {
            this.Title = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0277");
            this.InfoTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0278");

            this.OnlineButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0279");
            this.OfflineButton.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0280");
        }

        /// <summary>
        /// Setting DialogResult to true makes ShowDialog return true for the caller.
        /// </summary>
        private void OnlineButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
