using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;

namespace App.Drives
{
    /// <summary>
    /// Interaction logic for AboutDisplay.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();

            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // DCT.ico is loaded twice through separate calls, once for the title bar icon and once
            // for the AppIcon image.
            Icon = RendaNia.WPFTools.LoadIconFromFile(System.IO.Path.Combine(baseDir, "DCT.ico"));
            AppIcon.Source = RendaNia.WPFTools.LoadIconFromFile(System.IO.Path.Combine(baseDir, "DCT.ico"));

            if (File.Exists(System.IO.Path.Combine(baseDir, "logo.png")))
            {
                var logo = RendaNia.WPFTools.LoadIconFromFile(System.IO.Path.Combine(baseDir, "logo.png"));
                LogoImage.Source = logo;
                // Sizing the Image to the bitmap's pixel dimensions shows the logo at its native
                // size instead of stretched to the layout.
                LogoImage.Width = logo.PixelWidth;
                LogoImage.Height = logo.PixelHeight;
            }
            else
            {
                // Collapsed, unlike Hidden, also removes the logo's space from the layout.
                LogoImage.Visibility = Visibility.Collapsed;
            }

            // Runs before the resource labels below, so the product name and subtitle come from
            // application resources, not the language file.
            SetInfo(global::DCT.App.Language);

            ProductNameText.Text = (string)Application.Current.Resources["ResDCT_LabelVersion"];
            SubtitleText.Text = (string)Application.Current.Resources["ResDCT_LabelBuildDate"];
        }

        void SetInfo(global::DCT.LanguageManager localizer)
        {
            this.Title = localizer.GetValueFromLanguageFileByID("lang_text_dct_0036");
            // Label text from the language file, one space, then the version string.
            this.VersionText.Text = localizer.GetValueFromLanguageFileByID("lang_text_dct_0037") + " " + global::DCT.App.GetVersion();
            string copyrightFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cpy-notice.rtf");
            if (File.Exists(copyrightFile))
            {
                // Opened read-only and sharing read access, so other readers can open the notice
                // at the same time.
                FileStream fileStream = File.Open(copyrightFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                FlowDocument doc = new FlowDocument();
                // The range spans the whole new, empty document, so Load fills it with the RTF
                // content.
                TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);

                // http://stackoverflow.com/questions/4179968/rtb-wpftoolkit-richtextbox-load-rtf-from-a-file
                range.Load(fileStream, DataFormats.Rtf);

                ReleaseNotesBox.Document = doc;

                ReleaseNotesBox.Visibility = Visibility.Visible;
            }
            else
            {
                // Show without CPY Notice
                this.Width = 570;
                // Without the notice the window takes a fixed 570 by 400 size.
                this.Height = 400;
                ReleaseNotesBox.Visibility = Visibility.Collapsed;
            }

            //Please Do Not Remove 
            if (!string.IsNullOrEmpty(global::DCT.App.GetCopyright()))
            {
                this.CopyrightText.Text = global::DCT.App.GetCopyright();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
