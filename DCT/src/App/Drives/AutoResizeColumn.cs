/*
 * Extends a grid view column so that a change to the Width of any instance is reported through one
 * static event that carries the column. It also stores a Name and an auto-resize flag, which
 * nothing here reads.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Drives
{
    public class AutoResizeColumn : GridViewColumn
    {
        static AutoResizeColumn()
        {
            // Overriding the Width metadata for this type alone makes the callback fire only for
            // these columns, not for plain GridViewColumn instances.
            WidthProperty.OverrideMetadata(typeof(AutoResizeColumn), new FrameworkPropertyMetadata(OnWidthChanged));
        }

        /// <summary>
        /// Static, so a single subscriber hears from every column, and each handler stays
        /// referenced until it is removed.
        /// </summary>
        public static event ColumnHandler WidthChanged;

        private static void OnWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var column = obj as AutoResizeColumn;
            if (WidthChanged != null)
            {
                WidthChanged(column);
            }
        }


        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private bool shouldAutoResizeOnCollectionChange;
        public bool ShouldAutoResizeOnCollectionChange
        {
            get { return shouldAutoResizeOnCollectionChange; }
            set { shouldAutoResizeOnCollectionChange = value; }
        }

    }
}
