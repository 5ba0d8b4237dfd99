using System.Collections.Generic;
using System.IO;
using System.Linq;
using A;
using Callbacks;
using MultiMonitor.VM;
using Recording.Models;
using Utils.Adapter.IO.Monitoring.SQLite;
using Utils.Core.GUI.Trending.Utils;
using Utils.GUI.Trending.AsyncWriter;
using Xunit;

namespace DCT.Tests.Trending
{
    public class RecordingTests
    {
        [Fact]
        public void RecordsSignalsIntoTrendDatabaseAndReadsThemBack()
        {
            NativeSqlite.PlaceBesideShadowCopy();
            string folder = Path.Combine(Path.GetTempPath(), "dct-trend-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "trend.db");
            var logger = new ListLogger();

            var device = new Device { Identification = new Dictionary<uint, string> { { 0, "Drive 1" }, { 1, "0" }, { 2, "V1.2" } } };
            var speed = new Variable { Name = "Speed", Unit = "rpm", Device = device, MonitorMin = -10, MonitorMax = 10 };
            var source = new MemoryPointSource();
            source.Devices.Add(device);
            source.AddSignal(speed);

            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);
            var state = new ChartState(logger);
            state.Initialize(collection, new AppendingBuffer());

            var recorder = new PointSourceCollectionRecorder(collection, state, logger, new MonitorSQLiteSession(logger, path));
            Assert.True(recorder.Initialize());
            for (long tick = 1; tick <= 5; tick++)
                source.Sample(speed, tick, tick * 1.5);
            source.FirePointsChanged();
            source.BreakPoints.Add(new DataItem { Tick = 3, Description = "start", RealTime = 100, Type = BreakPointType.User, Device = device });
            recorder.Stop();
            state.TearDown();

            var storage = new MonitorSQLiteDBVer2(logger, "Data Source=" + path + ";Version=3;", new Database(1, path));
            Assert.True(storage.SetConnection());
            IList<Callbacks.IDevice> devices;
            Assert.True(storage.TryLoadDevices(out devices));
            Assert.Equal("V1.2", devices.Single().Identification[2]);
            IList<SignalContext> variables;
            Assert.True(storage.TryLoadVariables(devices[0], out variables));
            Assert.Equal("Speed", variables.Single().Name);
            IList<SamplePoint> points;
            Assert.True(storage.TryLoadPoints(variables[0], 2, 4, out points));
            Assert.Equal(new[] { 2L, 3L, 4L }, points.Select(p => p.Tick).OrderBy(t => t));
            Assert.Equal(4.5, points.Single(p => p.Tick == 3).Value);
            IList<IBreakPoint> events;
            Assert.True(storage.TryLoadRecords(devices[0], out events));
            Assert.Equal("start", events.Single().Description);
            Assert.Equal(100u, events[0].RealTime);
            IChartSettings settings;
            Assert.True(storage.TryLoadChartSettings(out settings));
            Assert.Equal(TickUnit.SECOND, settings.TickUnit);
            Assert.Equal(0, storage.GetMinimumEntityTime());
            Assert.Equal(5, storage.GetMaximumEntityTime());
            storage.CloseConnection();
            Assert.Empty(logger.Errors);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RecorderStaysOffWhenTheDatabaseCannotBeCreated()
        {
            NativeSqlite.PlaceBesideShadowCopy();
            string path = Path.Combine(Path.GetTempPath(), "dct-missing-" + Path.GetRandomFileName(), "trend.db");
            var logger = new ListLogger();
            var device = new Device { Identification = new Dictionary<uint, string> { { 0, "Drive 1" } } };
            var source = new MemoryPointSource();
            source.Devices.Add(device);
            source.AddSignal(new Variable { Name = "Speed", Device = device });
            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);
            var state = new ChartState(logger);
            state.Initialize(collection, new AppendingBuffer());

            var recorder = new PointSourceCollectionRecorder(collection, state, logger, new MonitorSQLiteSession(logger, path));
            Assert.False(recorder.Initialize());
            Assert.False(recorder.IsRecording);
            source.FirePointsChanged();
            Assert.Equal(0, source.GetPointsCalls);
            Assert.False(File.Exists(path));
            state.TearDown();
        }
    }
}
