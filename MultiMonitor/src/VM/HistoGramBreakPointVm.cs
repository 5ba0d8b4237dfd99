using System.ComponentModel;
using System.Windows;

namespace MultiMonitor.VM
{
    /// <summary>
    /// A break point drawn on the overview: its place on a canvas of the given size, from the
    /// chart state's MinTick..MaxTick.
    /// </summary>
    public class HistoGramBreakPointVm : ViewModelBase
    {
        private readonly ChartState state;
        private Size canvasSize;
        private double left;

        public HistoGramBreakPointVm(BreakPointVm breakPointVm, Size canvasSize, ChartState state)
        {
            BreakPointVm = breakPointVm;
            this.state = state;
            breakPointVm.PropertyChanged += OnBreakPointChanged;
            UpdateNewSize(canvasSize);
        }

        public BreakPointVm BreakPointVm { get; private set; }

        public string Description
        {
            get { return BreakPointVm.Description; }
        }

        /// <summary>
        /// Distance from the canvas's left edge.
        /// </summary>
        public double Left
        {
            get { return left; }
            private set
            {
                left = value;
                NotifyPropertyChanged(() => Left);
            }
        }

        public void UpdateNewSize(Size size)
        {
            canvasSize = size;
            double span = state.MaxTick - state.MinTick;
            if (span <= 0 || size.IsEmpty)
            {
                Left = 0;
                return;
            }
            Left = (BreakPointVm.TickInSecondsWithOffset - state.MinTick) / span * size.Width;
        }

        private void OnBreakPointChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateNewSize(canvasSize);
        }
    }
}
