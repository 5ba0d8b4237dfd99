using System.Windows.Controls;

namespace MultiMonitor
{
    /// <summary>
    /// Interaction logic for MultiMonitorToolbar.xaml
    /// </summary>
    public partial class MultiMonitorToolbar : UserControl
    {
        /// <summary>
        /// Loads the XAML markup, which declares no child elements.
        /// </summary>
        public MultiMonitorToolbar() {
            this.InitializeComponent();
        }
    }
}
