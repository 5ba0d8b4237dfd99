using System.Collections.Generic;

namespace MultiMonitor.VM
{
    /// <summary>
    /// One zoom step: how far each edge of the time axis moved (old minus new) and the signal
    /// ranges and ruler positions before it.
    /// </summary>
    public class ZoomRequest
    {
        public ZoomRequest(double deltaMin, double deltaMax)
        {
            DeltaMin = deltaMin;
            DeltaMax = deltaMax;
            OldMinMax = new Dictionary<SignalVM, ValueRange>();
        }

        public double DeltaMin { get; private set; }

        public double DeltaMax { get; private set; }

        public Dictionary<SignalVM, ValueRange> OldMinMax { get; private set; }

        /// <summary>
        /// Bottom ruler position as a fraction of the view height.
        /// </summary>
        public double? BottomRuelrPos { get; set; }

        /// <summary>
        /// Top ruler position as a fraction of the view height.
        /// </summary>
        public double? TopRulerPos { get; set; }
    }
}
