using System.Windows;
using System.Windows.Controls;

namespace DCT
{
    /// <summary>
    /// A tab of a drive view whose header carries a close button. The button is the part named
    /// "PART_CloseButton" of the TabItemWithClose style in ControlResources.xaml; pressing it
    /// raises EventTabitemClosing, and the owner of the tab decides whether it closes.
    /// </summary>
    public class TabItemWithClose : TabItem
    {
        public event TabitemClosing EventTabitemClosing;

        public TabItemWithClose()
            : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button closeButton = GetTemplateChild("PART_CloseButton") as Button;
            if (closeButton != null)
            {
                closeButton.Click += new RoutedEventHandler(closeButton_Click);
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (EventTabitemClosing != null)
            {
                EventTabitemClosing(this);
            }
        }
    }
}
