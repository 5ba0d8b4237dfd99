using System;
using System.Collections.Generic;
using System.Data;
using CommUtils;
using GalbeVan;
using GalbeVan.MCA;
using Xunit;

namespace DCT.Tests.GalbeVan
{
    public class DriveModelTests
    {
        [Fact]
        public void ConvPairTable_GivesTextForValueAndValueForText()
        {
            ConvPairTable table = new ConvPairTable(2, 17);
            table.AddPair(0, 0, 0, 0, "Off", "0");
            table.AddPair(3, 0, 0, 0, "Ramp", "1");
            string text = null;
            int value = -1;

            Assert.True(table.GetText(3, ref text));
            Assert.Equal("Ramp", text);
            Assert.True(table.GetValue("Off", ref value));
            Assert.Equal(0, value);
            Assert.False(table.GetText(9, ref text));
            // A pair with a visible lock set is hidden from selection.
            Assert.False(table.IsVisible(3));
            Assert.True(table.IsVisible(0));
        }

        [Fact]
        public void SpecialDataType_FormatsMembersByTheRules()
        {
            SpecialDataTypeFormatManager manager = new SpecialDataTypeFormatManager(new ConvPairTables());
            List<TypeMemberInfo> members = new List<TypeMemberInfo>
            {
                new TypeMemberInfo(0, (int)IECDataTypes.UINT8, 0, "Hour"),
                new TypeMemberInfo(1, (int)IECDataTypes.UINT16, 0, "Minute")
            };
            SpecialDataTypeFormatInfo info = new SpecialDataTypeFormatInfo(1001, members, "%[M:1][L:2,2][P:0]h %[M:2][L:3,3][P:0]min", manager);

            Assert.Equal("08h 005min", info.GetFormattedValue(new byte[] { 8, 5, 0 }, ""));
            Assert.Equal("1F", info.GetFormattedValue(new byte[] { 31, 0, 0 }, "%[M:1][B:16]"));
        }

        [Fact]
        public void SpecialDataType_FromTableOrMemberList_DefaultFormatLooksUpConversionPairs()
        {
            ConvPairTables tables = new ConvPairTables();
            ConvPairTable modes = new ConvPairTable(2, 17);
            modes.AddPair(3, 0, 0, 0, "Ramp", "1");
            tables.AddConvPairTable(modes);
            SpecialDataTypeFormatManager manager = new SpecialDataTypeFormatManager(tables);
            DataTable table = new DataTable();
            table.Columns.Add("Offset");
            table.Columns.Add("Type");
            table.Columns.Add("TableSize");
            table.Columns.Add("MemberName");
            table.Rows.Add(0, (int)IECDataTypes.UINT8, 0, "Mode");
            List<TypeMemberInfo> list = new List<TypeMemberInfo> { new TypeMemberInfo(0, (int)IECDataTypes.UINT8, 0, "Mode") };

            // Each constructor hands the manager on to the default format's rules.
            Assert.Equal("Ramp", new SpecialDataTypeFormatInfo(1002, table, "%[M:1][C:2,17]", manager).GetFormattedValue(new byte[] { 3 }, ""));
            Assert.Equal("Ramp", new SpecialDataTypeFormatInfo(1002, list, "%[M:1][C:2,17]", manager).GetFormattedValue(new byte[] { 3 }, ""));
        }

        [Fact]
        public void UndoManager_UndoesLatestEditFirst_RefusedWhileUndoRuns()
        {
            Drive drive = DriveModelFixture.NewDrive();
            Item first = DriveModelFixture.NewItem(drive, 1, 10, "Ramp up", 6, "10");
            Item second = DriveModelFixture.NewItem(drive, 2, 11, "Ramp down", 6, "20");
            UndoManager undo = new UndoManager();

            first.ItemEditableValue = "15";
            undo.AddUndoEvent(new UndoEvent(first, first.PreviousValue));
            second.ItemEditableValue = "25";
            undo.AddUndoEvent(new UndoEvent(second, second.PreviousValue));

            Assert.Same(second, undo.UndoEvent());
            Assert.Equal("20", second.ItemValue);
            Assert.Equal("15", first.ItemValue);
            undo.UndoInProgress = true;
            Assert.False(undo.CanUndoExecute);
            undo.UndoInProgress = false;
            Assert.Same(first, undo.UndoEvent());
            Assert.Equal("10", first.ItemValue);
            Assert.False(undo.CanUndoExecute);
        }

        [Fact]
        public void Item_EditableValueIsScaledByDecimals_UndoValueChangeRestores()
        {
            Drive drive = DriveModelFixture.NewDrive();
            Item item = DriveModelFixture.NewItem(drive, 1, 10, "Current", 6, "125");
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_DECIMALS, "1");
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_MIN, "0");
            DriveModelFixture.Add(item, Item.TABLE_COLUMN_NAME_MAX, "500");

            Assert.Equal(12.5.ToString("F1"), item.ItemEditableValue);
            Assert.Equal(50.0.ToString("F1"), item.ItemMax);
            item.ItemEditableValue = 30.2.ToString();
            Assert.Equal("302", item.ItemValue);
            Assert.Equal("125", item.PreviousValue);
            item.UndoValueChange();
            Assert.Equal("125", item.ItemValue);
            Assert.Null(item.PreviousValue);
        }

        [Fact]
        public void MCAMemoryHeader_17Bytes_CRC8OverFirst16()
        {
            MemoryHeader header = new MemoryHeader { ParameterSetType = 1, ControlType = 2, SystemID = 0x1234, AppVersion = 7, SystemParameterCount = 3, ApplicationParameterCount = 5 };

            byte[] bytes = header.AsByteArray;
            MemoryHeader read = new MemoryHeader(bytes);

            Assert.Equal(17, bytes.Length);
            Assert.Equal(new MCACRC8().CalculateChecksum(bytes, 0, 16), bytes[16]);
            Assert.False(read.IsDataInvalid);
            Assert.Equal(0x1234, read.SystemID);
            Assert.Equal(5, read.ApplicationParameterCount);
            bytes[3] ^= 0x01;
            Assert.True(new MemoryHeader(bytes).IsDataInvalid);
        }

        [Fact]
        public void MCAParameterData_8ByteRecords_CorruptRecordIsKeptAndMarked()
        {
            SystemData set = new SystemData(new List<ParameterData>());
            set.Parameters.Add(new ParameterData(0x0102, (byte)IECDataTypes.UINT16, "500", set));
            set.Parameters.Add(new ParameterData(0x0103, (byte)IECDataTypes.SINT8, "-3", set));

            byte[] bytes = set.AsByteArray;
            bytes[13] ^= 0xFF;
            SystemData read = new SystemData(bytes);

            Assert.Equal(16, bytes.Length);
            Assert.Equal(2, read.Parameters.Count);
            Assert.Equal(0x0102, read.Parameters[0].ValueID);
            Assert.Equal("500", read.Parameters[0].IEC_ValueString);
            Assert.True(read.Parameters[1].IsDataInvalid);
        }
    }
}
