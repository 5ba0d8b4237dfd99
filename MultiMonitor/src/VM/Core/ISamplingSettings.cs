/*
 * Pairs a settable requested sample interval in milliseconds with the read-only interval actually
 * achieved.
 */
namespace MultiMonitor.VM.Core
{
    public interface ISamplingSettings
    {
        ulong SampleIntervalMs { get; set; }
        ulong ActualSampleIntervalMs { get; }
    }
}
