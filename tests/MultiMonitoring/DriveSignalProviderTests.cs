using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Drives;
using Callbacks;
using CommUtils;
using DCT.Tests.GalbeVan;
using DCT.Tests.Trending;
using GalbeVan;
using MultiMonitor.VM;
using MultiMonitor.VM.Core;
using Recording.Models;
using Utils.Adapter.IO.Monitoring.SQLite;
using Utils.Core.IO.Monitoring.Enums;
using Utils.GUI.Common.Controls.ViewModels;
using Xunit;

namespace DCT.Tests.MultiMonitoring
{
    public class DriveSignalProviderTests
    {
        /// <summary>
        /// The panel's tool bar with the recording into a given trend database.
        /// </summary>
        private class RecordingToolbar : MonitorToolbarVM
        {
            private readonly string path;

            public RecordingToolbar(MultiMonitorVM vm, PointDataSourceCollection collection, A.ILogger logger, string path)
                : base(vm, collection, logger)
            {
                this.path = path;
            }

            protected override ISession CreateSession()
            {
                return new MonitorSQLiteSession(Logger, path);
            }
        }

        [Fact(Skip = "DriveSignalProvider names its signal types from the hidden \"DCT$\" string pool, not in the repository")]
        public void ItemOfADrive_TakenByTheProvider_IsRecordedAndReadBack()
        {
            NativeSqlite.PlaceBesideShadowCopy();
            string folder = Path.Combine(Path.GetTempPath(), "dct-mmp-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "trend.db");
            var logger = new ListLogger();

            Drive drive = DriveModelFixture.NewDrive();
            drive.DriveName = "Drive 3";
            ItemGroup root = new ItemGroup(drive, 0, 0, 0);
            root.AddElement(DriveModelFixture.NewItem(drive, 1, 20, "Speed", (int)IECDataTypes.SINT16, "0"));
            drive.SetRootGroup(root);
            var manager = new DriveManager();
            manager.Drives.Add(drive);

            var collection = new PointDataSourceCollection(0);
            var provider = new DriveSignalProvider(manager, collection, new List<IBaseValueConverter<double, SignalContext>>(), logger);
            ValueSelectorVM<SignalType> type = provider.GetTypes(drive).Single(t => t.Value == SignalType.Item);
            ValueSelectorVM<object> speed = provider.GetSignals(drive, SignalType.Item).Single();
            provider.CreateSignal(new ValueSelectorVM<Drive>(drive, drive.DriveName), type, speed);
            var source = (DriveTrendDataSource)collection.DataSources.Single();
            SignalContext signal = source.Signals.Single();
            Assert.Equal(20u, signal.VariableID);

            var state = new ChartState(logger);
            state.Initialize(collection, new AppendingBuffer());
            var toolbar = new RecordingToolbar(new MultiMonitorVM(collection, state, null, logger, null, null, null), collection, logger, path);
            toolbar.RecordingCommand.Execute(null);
            Assert.True(toolbar.IsRecording);
            source.StartTime = System.DateTime.Now;
            source.AddPoint(signal, 1000, 12);
            source.NotifyIfRefreshDue();
            toolbar.RecordingCommand.Execute(null);
            provider.Dispose();
            state.TearDown();

            var storage = new MonitorSQLiteDBVer2(logger, "Data Source=" + path + ";Version=3;", new A.Database(1, path));
            Assert.True(storage.SetConnection());
            IList<IDevice> devices;
            Assert.True(storage.TryLoadDevices(out devices));
            Assert.Equal("Drive 3", devices.Single().DeviceName);
            IList<SignalContext> variables;
            Assert.True(storage.TryLoadVariables(devices[0], out variables));
            Assert.Equal("Speed", variables.Single().Name);
            IList<SamplePoint> points;
            Assert.True(storage.TryLoadPoints(variables[0], 0, long.MaxValue, out points));
            Assert.Equal(12, points.Single().Value);
            storage.CloseConnection();
            Directory.Delete(folder, true);
        }
    }
}
