using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils.Core.IO.Monitoring;
using App.Drives;
using Callbacks;
using DCT.Tests.Trending;
using GalbeVan;
using MultiMonitor.VM;
using Recording.Models;
using Utils.Adapter.IO.Monitoring.SQLite;
using Utils.Core.GUI.Trending.Utils;
using Utils.GUI.Trending.AsyncWriter;
using Xunit;
using Variable = Utils.Core.IO.Monitoring.Variable;

namespace DCT.Tests.MultiMonitoring
{
    /// <summary>
    /// A clock the test moves on by hand.
    /// </summary>
    internal class ManualClock : ITimeSource
    {
        public bool Started { get; private set; }
        public double CurrentTimeMs { get; set; }
        public void Start() { Started = true; }
    }

    public class DriveTrendDataSourceTests
    {
        private static Drive NewDrive(string name)
        {
            Drive drive = new Drive(DriveProperties.DriveType.COMMUNICATION, 2);
            drive.DriveName = name;
            return drive;
        }

        [Fact]
        public void DriveSamplesAndRestartMark_AreRecordedIntoTheTrendDatabase()
        {
            NativeSqlite.PlaceBesideShadowCopy();
            string folder = Path.Combine(Path.GetTempPath(), "dct-mm-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "trend.db");
            var logger = new ListLogger();
            var clock = new ManualClock();
            var source = new DriveTrendDataSource(NewDrive("Drive 7"), null, clock, logger);
            var speed = new Variable { Name = "Speed", Unit = "rpm", Device = source.Devices[0] };
            source.AddSignal(speed);

            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);
            var state = new ChartState(logger);
            state.Initialize(collection, new AppendingBuffer());
            var recorder = new PointSourceCollectionRecorder(collection, state, logger, new MonitorSQLiteSession(logger, path), TickUnit.Ticks);
            Assert.True(recorder.Initialize());

            // Samples before the start time are dropped.
            source.AddPoint(speed, 1, 99);
            source.StartTime = System.DateTime.Now;
            source.AddPoint(speed, 2, 10);
            source.AddPoint(speed, 3, 20);
            source.Start();
            source.Stop();
            source.Start();
            source.Stop();
            // The chart is told about new points once the refresh interval has passed.
            clock.CurrentTimeMs = 20000;
            source.NotifyIfRefreshDue();
            recorder.Stop();
            state.TearDown();

            var storage = new MonitorSQLiteDBVer2(logger, "Data Source=" + path + ";Version=3;", new Database(1, path));
            Assert.True(storage.SetConnection());
            IList<IDevice> devices;
            Assert.True(storage.TryLoadDevices(out devices));
            Assert.Equal("Drive 7", devices.Single().DeviceName);
            IList<SignalContext> variables;
            Assert.True(storage.TryLoadVariables(devices[0], out variables));
            IList<SamplePoint> points;
            Assert.True(storage.TryLoadPoints(variables.Single(), 0, 100000, out points));
            Assert.Equal(new[] { 20000L, 30000L }, points.Select(p => p.Tick).OrderBy(t => t));
            Assert.Equal(20, points.Single(p => p.Tick == 30000).Value);
            IList<IBreakPoint> events;
            Assert.True(storage.TryLoadRecords(devices[0], out events));
            // Only the start after a stop is marked.
            Assert.Equal("Line charts start", events.Single().Description);
            Assert.Equal(BreakPointType.System, events[0].Type);
            storage.CloseConnection();
            Assert.Empty(logger.Errors);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RefreshWithoutNewSample_IsSkipped_LaterSamplesRecordedOnce()
        {
            NativeSqlite.PlaceBesideShadowCopy();
            string folder = Path.Combine(Path.GetTempPath(), "dct-mm-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "trend.db");
            var logger = new ListLogger();
            var clock = new ManualClock();
            var source = new DriveTrendDataSource(NewDrive("Drive 8"), null, clock, logger);
            var speed = new Variable { Name = "Speed", Device = source.Devices[0] };
            source.AddSignal(speed);
            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);
            var state = new ChartState(logger);
            state.Initialize(collection, new AppendingBuffer());
            var recorder = new PointSourceCollectionRecorder(collection, state, logger, new MonitorSQLiteSession(logger, path), TickUnit.Ticks);
            Assert.True(recorder.Initialize());

            // The sampler's passes: a sample and a refresh, a refresh with no new sample, a
            // sample and a refresh.
            source.StartTime = System.DateTime.Now;
            source.AddPoint(speed, 1000, 10);
            clock.CurrentTimeMs = 20000;
            source.NotifyIfRefreshDue();
            clock.CurrentTimeMs = 40000;
            source.NotifyIfRefreshDue();
            source.AddPoint(speed, 41000, 20);
            clock.CurrentTimeMs = 60000;
            source.NotifyIfRefreshDue();
            recorder.Stop();
            state.TearDown();

            var storage = new MonitorSQLiteDBVer2(logger, "Data Source=" + path + ";Version=3;", new Database(1, path));
            Assert.True(storage.SetConnection());
            IList<IDevice> devices;
            Assert.True(storage.TryLoadDevices(out devices));
            IList<SignalContext> variables;
            Assert.True(storage.TryLoadVariables(devices[0], out variables));
            IList<SamplePoint> points;
            Assert.True(storage.TryLoadPoints(variables.Single(), 0, long.MaxValue, out points));
            Assert.Equal(new[] { 10000000L, 410000000L }, points.Select(p => p.Tick).OrderBy(t => t));
            storage.CloseConnection();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void IsStarted_TrueWhileSampling_FalseAfterStop()
        {
            var source = new DriveTrendDataSource(NewDrive("Drive 2"), null, new ManualClock(), new ListLogger());
            source.Start();
            bool whileSampling = source.IsStarted;
            source.Stop();

            Assert.True(whileSampling);
            Assert.False(source.IsStarted);
        }

        [Fact]
        public void Refresh_OneDefaultSampleIntervalLater_NotifiesTheChart()
        {
            var clock = new ManualClock();
            var source = new DriveTrendDataSource(NewDrive("Drive 3"), null, clock, new ListLogger());
            int notified = 0;
            source.PointsChanged += sender => notified++;

            // The default sample interval is 500 ms.
            clock.CurrentTimeMs = 500;
            source.NotifyIfRefreshDue();

            Assert.Equal(1, notified);
        }

        [Fact]
        public void GetPoints_RangeInSeconds_UnknownSignalGetsNull()
        {
            var source = new DriveTrendDataSource(NewDrive("Drive 1"), null, new ManualClock(), new ListLogger());
            var speed = new Variable { Name = "Speed", Device = source.Devices[0] };
            source.AddSignal(speed);
            source.StartTime = System.DateTime.Now;
            for (int sec = 1; sec <= 4; sec++)
                source.AddPoint(speed, sec * 1000, sec * 2);

            IList<SamplePoint> read = null;
            source.GetPoints(speed, 2, 3, (s, signal, points) => read = points);
            Assert.Equal(new[] { 4.0, 6.0 }, read.Select(p => p.Value));
            Assert.Equal(4, source.MaxTick);

            source.GetPoints(new Variable { Name = "Other" }, 0, 10, (s, signal, points) => read = points);
            Assert.Null(read);
        }
    }
}
