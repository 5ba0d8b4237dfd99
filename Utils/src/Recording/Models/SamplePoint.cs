using Callbacks;

namespace Recording.Models
{
    /// <summary>
    /// One sample of a signal: tick and value.
    /// </summary>
    public class SamplePoint : BufferItem
    {
        public SamplePoint(long tick, double value)
        {
            Tick = tick;
            Value = value;
        }

        public long Tick { get; set; }

        public double Value { get; set; }

        /// <summary>
        /// The signal the sample belongs to.
        /// </summary>
        public SignalContext Owner { get; set; }
    }
}
