using System.Windows;
using System.Windows.Controls;

namespace DCT
{
    /// <summary>
    /// Raised when the width of a list column changes.
    /// </summary>
    public delegate void UpdateWidthValue(CustomGridViewColumn column);

    /// <summary>
    /// A column of a parameter or fault list, named after the column option it shows. Every width
    /// change, from code or by dragging the header, raises the static UpdateWidthValueEvent, so
    /// each handler hears from every column and checks whether the column is its own.
    /// </summary>
    public class CustomGridViewColumn : GridViewColumn
    {
        static CustomGridViewColumn()
        {
            WidthProperty.OverrideMetadata(typeof(CustomGridViewColumn), new FrameworkPropertyMetadata(OnWidthChanged));
        }

        public static event UpdateWidthValue UpdateWidthValueEvent;

        private static void OnWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (UpdateWidthValueEvent != null)
            {
                UpdateWidthValueEvent((CustomGridViewColumn)obj);
            }
        }

        public RendaNia.ColumnName Name { get; set; }
    }
}
