using System.Windows;
using System.Windows.Controls;

namespace DCT
{
    public delegate void UpdateWidthValue(CustomGridViewColumn customGridViewColumn);

    /// <summary>
    /// A list column with the name of its column option, telling whenever its width changes so
    /// the width can be stored in the options.
    /// </summary>
    public class CustomGridViewColumn : GridViewColumn
    {
        /// <summary>
        /// Static, so every view hears the width changes of every column and keeps those of its
        /// own list.
        /// </summary>
        public static event UpdateWidthValue UpdateWidthValueEvent;

        public string Name { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == WidthProperty && UpdateWidthValueEvent != null)
            {
                UpdateWidthValueEvent(this);
            }
        }
    }
}
