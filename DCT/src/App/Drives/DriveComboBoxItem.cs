using System.Windows.Controls;

namespace App.Drives
{

    /// <summary>
    /// A combo box entry that holds the drive it stands for.
    /// </summary>
    internal class DriveComboBoxItem : ComboBoxItem
    {
        /// <summary>
        /// Starts as null until Drive is assigned; nothing here checks or raises a change
        /// notification when it is set.
        /// </summary>
        private GalbeVan.Drive drive;

        public DriveComboBoxItem()
        {
        }

        /// <summary>
        /// Setting this does not change Content, so the displayed text must be set separately.
        /// </summary>
        public GalbeVan.Drive Drive
        {
            get
            {
                return drive;
            }
            set
            {
                drive = value;
            }
        }
    }
}
