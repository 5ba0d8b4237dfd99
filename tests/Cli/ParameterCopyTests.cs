using System.Collections.Generic;
using DCT.Tests.GalbeVan;
using GalbeVan;
using Xunit;

namespace DCT.Tests.Cli
{
    [CollectionDefinition("Cli simulated drive", DisableParallelization = true)]
    public class CliSimulatedDriveCollection
    {
    }

    /// <summary>
    /// Copying a parameter set to several drives: DCT does it in LoadingDrivesView (the other
    /// version's DriveCompareWindow stays out), which gives each drive its own download buffer
    /// that the drive's parameter browser writes item by item, by ID, reading each value back.
    /// Both are WPF windows, so the test makes their drive calls against simulated drives.
    /// </summary>
    [Collection("Cli simulated drive")]
    public class ParameterCopyTests
    {
        private static List<Item> ParameterSet(Drive drive, string acceleration, string speed)
        {
            return new List<Item>
            {
                DriveModelFixture.NewItem(drive, 1, 1101, "AccelerationTime", (int)CommUtils.IECDataTypes.REAL, acceleration),
                DriveModelFixture.NewItem(drive, 2, 1103, "MotorNominalSpeed", (int)CommUtils.IECDataTypes.UINT16, speed),
            };
        }

        private static void Download(Drive target, List<Item> items)
        {
            target.DownloadItemsBuffer = new DLList(items, true, true);
            DLList buffer = target.DownloadItemsBuffer;
            foreach (Item item in new List<Item>(buffer.Items))
            {
                byte status = 0;
                Assert.True(target.WriteValue(item, buffer.DLByID, ref status, true));
            }
        }

        private static List<string> Values(Drive drive)
        {
            List<string> values = new List<string>();
            foreach (Item item in ParameterSet(drive, "0", "0"))
            {
                Assert.True(drive.ReadValue(item, false));
                values.Add(item.ItemValue);
            }
            return values;
        }

        [Fact(Skip = "Writing an item asks the drive model (TargetInfo.Model), whose ids are hidden values (pool GalbeVan%).")]
        public void ParameterSetOfOneDriveIsWrittenToTwoOthers()
        {
            using (OnlineDrive source = new OnlineDrive().Connect())
            using (OnlineDrive first = new OnlineDrive().Connect())
            using (OnlineDrive second = new OnlineDrive().Connect())
            {
                Download(source.Drive, ParameterSet(source.Drive, "7.5", "1200"));
                List<Item> set = ParameterSet(source.Drive, "0", "0");
                foreach (Item item in set)
                {
                    Assert.True(source.Drive.ReadValue(item, false));
                }
                Assert.NotEqual(Values(source.Drive), Values(first.Drive));

                Download(first.Drive, set);
                Download(second.Drive, set);

                Assert.Equal(Values(source.Drive), Values(first.Drive));
                Assert.Equal(Values(source.Drive), Values(second.Drive));
            }
        }
    }
}
