using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MultiMonitor
{
    /// <summary>
    /// The signal table of a multi-monitoring view (DataContext: SignalViewVM): each device row
    /// followed by its signals.
    /// </summary>
    public class SignalGrid : UserControl
    {
        public SignalGrid()
        {
            DataGrid grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("DataSourcesDrivesAndSignals"));
            foreach (string path in new[] { "DeviceName", "Name", "TypeText", "Unit", "ActualValueOnline", "MinValue", "MaxValue" })
                grid.Columns.Add(new DataGridTextColumn { Header = path, Binding = new Binding(path) });
            Content = grid;
            IsVisibleChanged += (sender, e) =>
            {
                if (SignalGridVisibleChanged != null)
                    SignalGridVisibleChanged(this, e);
            };
        }

        /// <summary>
        /// Raised when the grid is shown or hidden (NewValue: the new visibility as bool).
        /// </summary>
        public event DependencyPropertyChangedEventHandler SignalGridVisibleChanged;
    }
}
