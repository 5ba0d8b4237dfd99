using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// Define custom behavior for a grid view column control
    /// </summary>
    public class CollapsibleColumn : GridViewColumn
    {
        #region -------------------- CSDepenedencyPropertyAnchor --------------------
        //------------------------------- Fields -----------------------------------------------
        //Here the column width is stored while the column is not visible
        private double cachedWidth;

        //Here the field for the dependency property is set
        public static readonly DependencyProperty VisibilityProperty;

        //------------------------------ Constructor -------------------------------------------
        static CollapsibleColumn()
        {
            // The changed callback below caches the width and zeroes it on hide, then restores it
            // on show; the width coercion registered next enforces zero while hidden.
            CollapsibleColumn.VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(CollapsibleColumn),
             new FrameworkPropertyMetadata(Visibility.Visible, (FrameworkPropertyMetadataOptions)ConstantTable.GetInt32(2212), new PropertyChangedCallback(OnVisibilityPropertyChanged)));

            //Configure the coercion of the width, so that columns that are not visible
            //always render with zero width
            GridViewColumn.WidthProperty.OverrideMetadata(typeof(CollapsibleColumn),
            new FrameworkPropertyMetadata(null, new CoerceValueCallback(CoerceWidth)));

        }



        //Public ctor. Defaults to Visibilty.Visible
        public CollapsibleColumn()
            : this(Visibility.Visible)
        {
        }



        //Public ctor with the initial visibility
        public CollapsibleColumn(Visibility visibility)
        {
            // Setting Visibility.Visible equals the registered default, so no change callback
            // runs; setting Collapsed or Hidden runs it and caches the current width.
            this.Visibility = visibility;
        }

        /// <summary>
        /// Coerce the width into a valid value: visible columns keep the requested width,
        /// all other columns get zero width
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceWidth(DependencyObject d, object value)
        {
            CollapsibleColumn tmp = d as CollapsibleColumn;
            if (tmp != null)
            {
                // Both Hidden and Collapsed count as not visible and give zero width.
                if (tmp.Visibility == Visibility.Visible)
                {
                    return value;
                }
                else
                {
                    // Any width assigned while hidden is coerced to 0 here, so only the width
                    // cached by ApplyVisibility comes back on show.
                    return 0.0;//Hide it...
                }
            }
            else
            {
                return value;
            }
        }

        public Visibility Visibility
        {
            get { return (Visibility)base.GetValue(CollapsibleColumn.VisibilityProperty); }
            set { base.SetValue(CollapsibleColumn.VisibilityProperty, value); }
        }

        /// <summary>
        /// Here it occurrs the property change 
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CollapsibleColumn fGridViewColumn = d as CollapsibleColumn;
            if (fGridViewColumn != null)
            {
                fGridViewColumn.ApplyVisibility((Visibility)e.NewValue);
            }
        }

        /// <summary>
        /// The logic done in the visibiliity modification event.... visibility = visibile? => cached width, else => 0;
        /// </summary>
        /// <param name="visibility"></param>
        private void ApplyVisibility(Visibility visibility)
        {
            // If the column was never hidden, cachedWidth is still 0.0, so showing it gives zero
            // width.
            if (visibility == Visibility.Visible)
            {
                //Revert the column width to the cached...
                base.Width = this.cachedWidth;
                return;
            }
            // ActualWidth is read before Width is set to 0, otherwise the cached value would be 0.
            this.cachedWidth = base.ActualWidth > 0.0 ? base.ActualWidth : base.Width;
            base.Width = 0.0;
            return;
        }
        #endregion //-------------------- CSDepenedencyPropertyAnchor --------------------
    }
}
