using Callbacks;

namespace Recording.Models
{
    /// <summary>
    /// A sample created together with its signal.
    /// </summary>
    public class SignalSample : SamplePoint
    {
        public SignalSample(long tick, double value, SignalContext signal)
            : base(tick, value)
        {
            Owner = signal;
        }
    }
}
