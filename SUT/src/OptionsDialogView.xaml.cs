namespace App
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;

    /// <summary>
    /// Interaction logic for OptionsDialogView.xaml
    /// </summary>
    public partial class OptionsDialogView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsDialogView"/> class.
        /// </summary>
        public OptionsDialogView()
        {
            // Loads the markup; the control shows nothing until this runs, since all content comes
            // from the XAML.
            this.InitializeComponent();
        }
    }
}
