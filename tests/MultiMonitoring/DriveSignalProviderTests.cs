using System.Collections.Generic;
using System.Linq;
using System.Threading;
using App.Drives;
using Callbacks;
using CommUtils;
using DCT.Tests.GalbeVan;
using DCT.Tests.Trending;
using GalbeVan;
using MultiMonitor.VM;
using MultiMonitor.VM.Core;
using Utils.Core.IO.Monitoring.Enums;
using Utils.GUI.Common.Controls.ViewModels;
using Xunit;

namespace DCT.Tests.MultiMonitoring
{
    public class DriveSignalProviderTests
    {
        private const string NeedsHiddenPools = "DriveSignalProvider names its signal types from the hidden \"DCT$\" string pool when it is made, "
            + "ChannelSettings reads the \"DCT$\" constants and the item list asks Element.Visible, which reads \"GalbeVan%\"; none of them is in the repository";

        [Fact(Skip = NeedsHiddenPools)]
        public void TwoItemsOfADrive_TakenByTheProvider_AreReadFromTheDriveOnceTheToolBarStarts()
        {
            var logger = new ListLogger();
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                Drive drive = online.Drive;
                // Each item's value lies in table 80 of the simulated drive, apart from its description row.
                ItemGroup root = new ItemGroup(drive, 0, 0, 0);
                root.AddElement(DriveModelFixture.NewItem(drive, 2, 20, "Maximum frequency", (int)IECDataTypes.REAL, "0"));
                root.AddElement(DriveModelFixture.NewItem(drive, 3, 30, "Current limit", (int)IECDataTypes.UINT16, "0"));
                drive.SetRootGroup(root);
                var manager = new DriveManager();
                manager.Drives.Add(drive);

                var collection = new PointDataSourceCollection(0);
                var provider = new DriveSignalProvider(manager, collection, new List<IBaseValueConverter<double, SignalContext>>(), logger);
                ValueSelectorVM<Drive> device = provider.GetDevices().Single();
                ValueSelectorVM<SignalType> type = provider.GetTypes(drive).Single(t => t.Value == SignalType.Item);
                foreach (ValueSelectorVM<object> item in provider.GetSignals(drive, SignalType.Item).ToList())
                    provider.CreateSignal(device, type, item);
                var source = (DriveTrendDataSource)collection.DataSources.Single();
                List<ChannelSettings> channels = source.Signals.Cast<ChannelSettings>().ToList();

                var state = new ChartState(logger);
                state.Initialize(collection, new AppendingBuffer());
                var toolbar = new MonitorToolbarVM(new MultiMonitorVM(collection, state, null, logger, null, null, null), collection, logger);
                toolbar.RecordingCommand.Execute(null);
                for (int wait = 0; wait < 100 && channels.Any(c => c.CurrentValue == null); wait++)
                    Thread.Sleep(50);
                toolbar.RecordingCommand.Execute(null);
                provider.Dispose();
                state.TearDown();

                // The drive's values of the two items (stubs/Comm/Simulation/SimulatedDrive.xml).
                Assert.Equal(new double?[] { 50, 90 }, channels.Select(c => c.CurrentValue));
            }
        }
    }
}
