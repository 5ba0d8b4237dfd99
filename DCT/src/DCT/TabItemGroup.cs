/*
 * Provides a tab that acts as a group separator in a tab strip. It is styled from the TabSeparator
 * resource and disabled. Its template grid gets a fixed height of 25 and a top margin of 15 for a
 * Files group, or 2 for any other mode.
 */
using System.Windows.Controls;
using System.Windows;


namespace DCT
{
    public class TabItemGroup : TabItem
    {
        public enum Mode
        {
            Undefined,
            Drives,
            Files
        }

        private Mode m_mode;

        public TabItemGroup(Mode mode)
        {
            m_mode = mode;
            this.Style = Application.Current.Resources["TabSeparator"] as Style;
            // Disabled, so the separator cannot be selected like a normal tab.
            this.IsEnabled = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only a template with a Grid named tabGrid is adjusted; the left and right margins
            // keep their template values.
            Grid tabGrid = this.GetTemplateChild("tabGrid") as Grid;

            if (tabGrid != null)
            {
                if (m_mode == Mode.Files)
                {
                    tabGrid.Margin = new Thickness(tabGrid.Margin.Left, 15, tabGrid.Margin.Right, 1.0);
                }
                else
                {
                    tabGrid.Margin = new Thickness(tabGrid.Margin.Left, 2, tabGrid.Margin.Right, 1.0);
                }

                tabGrid.MinHeight = 25;
                tabGrid.MaxHeight = 25; 
            }
        }

        public Mode GroupMode
        {
            get { return m_mode; }
        }
    }
}
