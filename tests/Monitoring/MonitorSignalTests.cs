using DCT.Monitoring;
using DCT.Tests.GalbeVan;
using GalbeVan;
using Xunit;

namespace DCT.Tests.Monitoring
{
    public class MonitorSignalTests
    {
        [Fact]
        public void SignalOfDriveItem_ReadsByVariableAddress_LimitsAndValueScaledByDecimals()
        {
            Drive drive = DriveModelFixture.NewDrive();
            Item item = DriveModelFixture.NewItem(drive, 4, 1205, "DC voltage", 4, "5400");
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_DECIMALS, "1");
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_MIN, "-200");
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_MAX, "10000");

            MonitorSignal signal = new MonitorSignal(item, null);

            Assert.Equal(new[] { 1, 80, 4, 1205 }, new[] { signal.Module, signal.Table, signal.Row, signal.ID });
            Assert.Equal("DC voltage", signal.Name);
            Assert.Same(drive, signal.ParentDrive);
            Assert.Equal(1, signal.EditableDesimals);
            Assert.Equal(-20.0, signal.DefaultMinLimit);
            Assert.Equal(1000.0, signal.DefaultMaxLimit);
            Assert.Equal(signal.DefaultMinLimit, signal.Min);
            Assert.Equal(signal.DefaultMaxLimit, signal.Max);

            // The sampler hands in the read value already divided by 10^decimals.
            signal.SetCurrentValue(540.0);
            Assert.Equal(540.0.ToString("F1"), signal.Value);
            signal.ShowValue = MonitorSignal.ShowValueType.Hexadecimal;
            Assert.Equal("0x1518", signal.Value);
        }
    }
}
