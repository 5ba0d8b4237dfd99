using System.Collections.Generic;
using System.IO;
using Utils.Core.IO.Monitoring;
using MultiMonitor.VM;
using Recording.Models;
using Utils.Adapter.IO.Monitoring.SQLite;
using Utils.GUI.Trending.AsyncWriter;
using Xunit;

namespace DCT.Tests.Trending
{
    public class RecordingTests
    {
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

        [Fact]
        public void EventInsertThatFailsIsReportedAsFailed()
        {
            NativeSqlite.PlaceBesideShadowCopy();
            // A database file without the Event table, so the insert fails.
            string path = Path.Combine(Path.GetTempPath(), "dct-empty-" + Path.GetRandomFileName() + ".db");
            var storage = new MonitorSQLiteDBVer2(new ListLogger(), "Data Source=" + path + ";Version=3;", new Database(1, path));
            Assert.True(storage.SetConnection());
            Assert.False(storage.AddEvent(new DataItem { Description = "Start" }));
            storage.CloseConnection();
            File.Delete(path);
        }
    }
}
