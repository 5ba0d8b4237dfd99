/*
 * Extends a modifiable point data source with start, stop and reset control, sampling settings,
 * state flags and a start-time change event.
 */
using Utils.Core.GUI.Trending.Data;
namespace MultiMonitor.VM.Core
{
    public interface IControllableDataSource : IModifiablePointDataSource
    {
        event DataSourceStartTimeChangedEvent StartTimeChanged;
        ISamplingSettings Settings { get;  }
        void Start();
        void Stop();
        void Reset();
        bool IsStarted { get; }
        bool IsOnline { get; }
    }
}
