/*
 * Tab item that keeps a placement fixed at construction, styles itself from application resources
 * and sets its enabled state from a pooled integer. Once its template is applied, it sizes the
 * template's content grid using pooled values, choosing one of two top and bottom margin pairs by
 * placement.
 */
using System.Windows.Controls;

namespace App.Drives
{
    public class PlacedTabItem : TabItem
    {
        private readonly PlacementMode Position ;
        public PlacedTabItem(PlacementMode aPosition)
        {
            Position = aPosition;
            Style = (System.Windows.Style)System.Windows.Application.Current.Resources["PositioningUnitConfigurationTabItemStyle"];
            IsEnabled = ConstantPool.ReadInt32(29787) != 0;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no Grid named partContentGrid, the template's own margins and
            // heights stay.
            if (GetTemplateChild("partContentGrid") is Grid g)
            {
                // The placement is compared by its underlying integer; left and right margins are
                // kept.
                if ((int)Position == ConstantPool.ReadInt32(29735))
                {
                    g.Margin = new System.Windows.Thickness(g.Margin.Left, ConstantPool.ReadDouble(29739), g.Margin.Right, ConstantPool.ReadDouble(29747));
                }
                else
                {
                    g.Margin = new System.Windows.Thickness(g.Margin.Left, ConstantPool.ReadDouble(29755), g.Margin.Right, ConstantPool.ReadDouble(29763));
                }
                g.MinHeight = ConstantPool.ReadDouble(29771);
                g.MaxHeight = ConstantPool.ReadDouble(29779);
            }
        }

        public PlacementMode Placement
        {
            get { return Position; }
        }

        public enum PlacementMode : int
        {
            First = 0,
            Second = 1,
            Third = 2,
            Fourth = 3,
        }
    }
}
