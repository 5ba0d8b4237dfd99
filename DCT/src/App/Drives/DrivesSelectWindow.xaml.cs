/*
 * Defines a tab model that adds a fixed header and tooltip to DriveKey, and a dialog that asks
 * whether to update drives online. The dialog fills its title, message and button captions from
 * the application's message catalog when it is built, and reports acceptance through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using GalbeVan;

namespace App.Drives
{
    public class TabModel : DriveKey
    {
        private string m_TabHeader;
        private string m_TabTooltip;

        /// <summary>
        /// Header and tooltip can only be set here, because both setters are private.
        /// </summary>
        public TabModel(string p_TabHeader, string p_TabTooltip)
            : base()
        {
            TabHeader = p_TabHeader;
            TabTooltip = p_TabTooltip;
        }

        public string TabHeader
        {
            get { return m_TabHeader; }
            private set { m_TabHeader = value; }
        }

        public string TabTooltip
        {
            get { return m_TabTooltip; }
            private set { m_TabTooltip = value; }
        }
    }

    /// <summary>
    /// Interaction logic for DrivesSelectWindow.xaml
    /// </summary>
    public partial class OnlineDialog : Window
    {
        public OnlineDialog()
        {
            InitializeComponent();
            InitWindow(AppSettings.MessageCatalog);
        }

        //Updates the window with the new language
        private void InitWindow(LocalizationManager p_Language)
        {
            //set texts
            Title               = p_Language.LookupText(lang.TXT_SelectDrive);
            // The title and the message use the same text key.
            MessageText.Text      = p_Language.LookupText(lang.TXT_SelectDrive);
            OnlineButton.Content        = p_Language.LookupText(lang.BT_UpdateOnline);
            CancelButton.Content        = p_Language.LookupText(lang.BT_Cancel);
        }

        private void OnlineButton_Click(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult makes that call return
            // true.
            DialogResult = true;
            Close();
        }
    }
}
