using MultiMonitor.VM.Core;

namespace MultiMonitor.VM
{
    /// <summary>
    /// The sampling periods of a live data source: the one asked for and the one its sampler
    /// reached.
    /// </summary>
    public class SamplingSettings : ISamplingSettings
    {
        public ulong SampleIntervalMs { get; set; }

        public ulong ActualSampleIntervalMs { get; set; }
    }
}
