namespace RendaNia.Diagramming
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using RendaNia.UIComponents;

    /// <summary>
    /// A block of a diagram: a templated control placed on the designer's canvas at its
    /// position. Derived blocks keep their editable cells in SubControls and pass the cells'
    /// editing state on through Editing.
    /// </summary>
    public class BasicShape : Control, IDraggable, IConnectable
    {
        /// <summary>
        /// editing is true while one of the block's cells shows an editor.
        /// </summary>
        public delegate void EditingEventHandler(object sender, bool editing);
        public event EditingEventHandler Editing;

        private List<MultiControlGrid> m_subControls = new List<MultiControlGrid>();

        public BasicShape()
        {
        }

        /// <summary>
        /// Editable cells of the block.
        /// </summary>
        public List<MultiControlGrid> SubControls
        {
            get { return m_subControls; }
        }

        protected void FireEditingEvent(object sender, bool editing)
        {
            EditingEventHandler handler = Editing;
            if (handler != null)
            {
                handler(sender, editing);
            }
        }

        public virtual bool CanDrag
        {
            get { return false; }
        }

        public virtual bool CanConnect
        {
            get { return true; }
        }

        /// <summary>
        /// Places the block with its top left corner at value on the canvas.
        /// </summary>
        public void SetPosition(Point value)
        {
            Canvas.SetLeft(this, value.X);
            Canvas.SetTop(this, value.Y);
        }

        /// <summary>
        /// Top left corner of the block on the canvas; an unset coordinate counts as 0.
        /// </summary>
        public Point GetPosition()
        {
            double x = Canvas.GetLeft(this);
            double y = Canvas.GetTop(this);
            return new Point(double.IsNaN(x) ? 0 : x, double.IsNaN(y) ? 0 : y);
        }

        /// <summary>
        /// Size of the block: the laid out size, or the desired size before the first layout.
        /// </summary>
        public Size GetSize()
        {
            if (ActualWidth > 0 || ActualHeight > 0)
            {
                return new Size(ActualWidth, ActualHeight);
            }
            return DesiredSize;
        }
    }
}
