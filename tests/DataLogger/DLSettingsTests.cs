using System.Collections.Generic;
using System.Data;
using DataLogger;
using GalbeVan;
using Xunit;

namespace DCT.Tests.DataLogger
{
    public class DLSettingsTests
    {
        private static DLSettings MakeSettings()
        {
            DLSettings settings = new DLSettings();
            settings.Signals.Add(new DLSignal("V12", SignalCategoryType.VariableName, 4, "ApplicationVariable:Speed"));
            settings.Signals.Add(new DLSignal("V13", SignalCategoryType.VariableName, "FirmwareVariable:V13"));
            settings.Triggers.Add(new DLTrigger("V12", SignalCategoryType.VariableName, 4, "ApplicationVariable:Speed"));
            settings.Triggers.Add(new DLTrigger("100", SignalCategoryType.Constant, ""));
            settings.Config.Operator = OperatorType.GreaterThan;
            settings.Config.SampleRate = 250;
            settings.Config.TriggerPosition = 30;
            settings.Config.Mode = TriggerMode.Auto;
            settings.Config.OverWrite = OverWriteType.No;
            settings.Config.Disk = MemoryType.Flash;
            return settings;
        }

        [Fact]
        public void SettingsSurviveTheirBinaryForm()
        {
            DLSettings back = new DLSettings(MakeSettings().GetAsBinary());

            Assert.Equal(2, back.Signals.Count);
            Assert.Equal("V12", back.Signals[0].Signal);
            Assert.Equal(4, back.Signals[0].SignalType);
            Assert.Equal(0, back.Signals[1].SignalType);
            Assert.Equal("Speed (V12)", back.Signals[0].DCTName);
            Assert.Equal(SignalCategoryType.Constant, back.Triggers[1].ActualCategory);
            Assert.Equal(OperatorType.GreaterThan, back.Config.Operator);
            Assert.Equal((ushort)250, back.Config.SampleRate);
            Assert.Equal((byte)30, back.Config.TriggerPosition);
            Assert.Equal(TriggerMode.Auto, back.Config.Mode);
            Assert.Equal(OverWriteType.No, back.Config.OverWrite);
            Assert.Equal(MemoryType.Flash, back.Config.Disk);
        }

        [Fact]
        public void TriggerConditionIsValidatedAndWritten()
        {
            DLSettings settings = MakeSettings();
            Assert.True(settings.ValidateTriggerConditions().OperationSuccessful);
            Assert.Equal("Speed (V12) " + settings.Config.OperatorStr + " 100", settings.GetTriggerAsString());

            // A range operator needs a second compare value.
            settings.Config.Operator = OperatorType.GreaterThanOneOrLessThanTwo;
            DLFacadeReturn ret = settings.ValidateTriggerConditions();
            Assert.False(ret.OperationSuccessful);
            Assert.NotNull(ret.Exception);
            Assert.Equal(string.Empty, settings.GetTriggerAsString());

            settings.Triggers.Add(new DLTrigger("200", SignalCategoryType.Constant, ""));
            Assert.Equal("100 < Speed (V12) || Speed (V12) < 200", settings.GetTriggerAsString());
        }

        [Fact]
        public void RangeOperatorWithFaultInsteadOfSecondConstantIsRejected()
        {
            DLSettings settings = MakeSettings();
            settings.Config.Operator = OperatorType.GreaterThanOneOrLessThanTwo;
            settings.Triggers.Add(new DLTrigger("7", SignalCategoryType.FaultID, ""));
            Assert.False(settings.ValidateTriggerConditions().OperationSuccessful);
            Assert.Equal(string.Empty, settings.GetTriggerAsString());
        }

        [Fact]
        public void ConfigAndMetadataComeThroughTheirTables()
        {
            DLConfig config = new DLConfig(MakeSettings().Config.GetAsDataTable());
            Assert.Equal(OperatorType.GreaterThan, config.Operator);
            Assert.Equal(MemoryType.Flash, config.Disk);

            DataTable table = new DataTable();
            table.Columns.Add("Define");
            table.Columns.Add("Value");
            table.Rows.Add("OverWrite", "Maybe");
            Assert.Throws<System.ArgumentException>(() => new DLConfig(table));

            DataSet set = new DataSet();
            DataTable meta = set.Tables.Add("DL_METADATA");
            meta.Columns.Add("Name");
            meta.Columns.Add("Value");
            meta.Rows.Add("DriveName", "Drive 1");
            meta.Rows.Add("RealTime", "2026-03-01 10:20:30");
            meta.Rows.Add("Unknown", "x");
            DLMetadata metadata = new DLMetadata(new global::FileHandler.VDBFile(set).GetAsBinary());

            Assert.Equal("Drive 1", metadata.DriveName);
            Assert.Equal("2026-03-01 10:20:30", metadata.RealTime);
            Assert.Null(metadata.Software);
            Assert.Equal(3, metadata.GetAsDataTable().Rows.Count);
        }

        [Fact]
        public void ItemPickedByAddressIsFoundAgain()
        {
            // No variable name and an ID of 0: the pick is kept as a module:table:row address.
            Drive drive = new Drive(DriveProperties.DriveType.File);
            Item driveItem = new Item(drive, 2, 5, 7);
            ItemAttribute id = new ItemAttribute(drive, 2, 5, 7, Item.TABLE_COLUMN_NAME_ID);
            id.Value = "0";
            driveItem.AddElement(id);
            DCT.ComboItemWrapper item = new DCT.ComboItemWrapper(driveItem);
            DCT.DataLoggerSettingsSignal row = new DCT.DataLoggerSettingsSignal(drive, new DLSignal("", SignalCategoryType.VariableName, ""));

            row.SelectedItem = item;

            Assert.Equal("2:5:7", row.Signal.Signal);
            Assert.Same(item, row.FindCorrect(new List<DCT.ComboItemWrapper> { item }, row.Signal));
        }
    }
}
