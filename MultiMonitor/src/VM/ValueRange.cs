namespace MultiMonitor.VM
{
    /// <summary>
    /// A signal's value range.
    /// </summary>
    public class ValueRange
    {
        public ValueRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; private set; }

        public double Max { get; private set; }
    }
}
