using System.Diagnostics;

namespace App.Drives
{
    /// <summary>
    /// What the drive data sources of one multi-monitoring view share: the clock their samples
    /// are stamped with, so all drives lie on one time axis, and whether stored recordings may be
    /// read (not while the recorder writes).
    /// </summary>
    public interface IDataSourceStore : ITimeSource
    {
        bool AllowRetrieveRecordings { get; set; }
        void Clear();
    }

    public class DataSourceStore : IDataSourceStore
    {
        private readonly Stopwatch _clock = new Stopwatch();

        public DataSourceStore()
        {
            AllowRetrieveRecordings = true;
        }

        public bool AllowRetrieveRecordings { get; set; }

        public bool Started
        {
            get { return _clock.IsRunning; }
        }

        public double CurrentTimeMs
        {
            get { return _clock.Elapsed.TotalMilliseconds; }
        }

        public void Start()
        {
            _clock.Start();
        }

        /// <summary>
        /// Sets the clock back to 0; it runs on when it ran.
        /// </summary>
        public void Clear()
        {
            bool running = _clock.IsRunning;
            _clock.Reset();
            if (running)
                _clock.Start();
        }
    }
}
