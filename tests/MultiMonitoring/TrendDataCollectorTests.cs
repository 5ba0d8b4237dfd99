using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils.Core.IO.Monitoring;
using App.Drives;
using Callbacks;
using DCT.Tests.Trending;
using MultiMonitor.VM;
using Recording.Models;
using Utils.Adapter.IO.Monitoring.SQLite;
using Utils.Core.GUI.Trending.Utils;
using Xunit;
using Variable = Utils.Core.IO.Monitoring.Variable;
using Device = Utils.Core.IO.Monitoring.Device;

namespace DCT.Tests.MultiMonitoring
{
    public class TrendDataCollectorTests
    {
        [Fact]
        public void ExportRange_WritesTheSamplesAndBreakPointsInsideTheRange()
        {
            NativeSqlite.PlaceBesideShadowCopy();
            string folder = Path.Combine(Path.GetTempPath(), "dct-export-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "export.db");
            var logger = new ListLogger();
            var device = new Device { Identification = new Dictionary<uint, string> { { 0, "Drive 3" } } };
            var current = new Variable { Name = "Current", Unit = "A", Device = device };
            var source = new MemoryPointSource();
            source.Devices.Add(device);
            source.AddSignal(current);
            for (long tick = 1; tick <= 5; tick++)
                source.Sample(current, tick, tick * 10);
            source.BreakPoints.Add(new DataItem { Tick = 1, Description = "before", Type = BreakPointType.User, Device = device });
            source.BreakPoints.Add(new DataItem { Tick = 4, Description = "inside", Type = BreakPointType.User, Device = device });
            var collection = new PointDataSourceCollection(0);
            collection.AddDataSource(source);
            var state = new ChartState(logger);
            state.Initialize(collection, new AppendingBuffer());

            var collector = new TrendDataCollector(collection, state, logger, new MonitorSQLiteSession(logger, path), TickUnit.SECOND);
            Assert.True(collector.ExportRange(2, 4));
            state.TearDown();

            var storage = new MonitorSQLiteDBVer2(logger, "Data Source=" + path + ";Version=3;", new Database(1, path));
            Assert.True(storage.SetConnection());
            IList<IDevice> devices;
            Assert.True(storage.TryLoadDevices(out devices));
            IList<SignalContext> variables;
            Assert.True(storage.TryLoadVariables(devices.Single(), out variables));
            IList<SamplePoint> points;
            Assert.True(storage.TryLoadPoints(variables.Single(), 0, 10, out points));
            Assert.Equal(new[] { 2L, 3L, 4L }, points.Select(p => p.Tick).OrderBy(t => t));
            IList<IBreakPoint> events;
            Assert.True(storage.TryLoadRecords(devices[0], out events));
            Assert.Equal("inside", events.Single().Description);
            IChartSettings settings;
            Assert.True(storage.TryLoadChartSettings(out settings));
            Assert.Equal(TickUnit.SECOND, settings.TickUnit);
            storage.CloseConnection();
            Assert.Empty(logger.Errors);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExportRange_WithoutWriter_FailsAndLogs()
        {
            var logger = new ListLogger();
            var collection = new PointDataSourceCollection(0);
            var state = new ChartState(logger);

            var collector = new TrendDataCollector(collection, state, logger, null);

            Assert.False(collector.ExportRange(0, 1));
            Assert.Single(logger.Errors);
        }
    }
}
