using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using global::FileHandler;
using Xunit;

namespace DCT.Tests.FileHandler
{
    public class TableFileTests
    {
        private const string Text =
            "\\$TABLE\tinfos\t0\r\nname\tvalue\r\nUUID\tabc\r\nSALT\t0011\r\n" +
            "\\$TABLE\tLanguageLink\t3\r\nNumber\tPathFile\r\n1\ttexts.vdb";

        [Fact]
        public void VdbFile_FromBytesReaderAndDataSet_RoundTripsThroughGetAsBinary()
        {
            var file = new VDBFile(Encoding.UTF8.GetBytes(Text), "info.vdb");
            Assert.Equal("info.vdb", file.Name);
            Assert.Equal(2, file.FileContent.Tables.Count);
            Assert.Equal("abc", file.FileContent.Tables["infos"].Rows[0]["value"]);
            Assert.Equal(3, ((VDBTable)file.FileContent.Tables["LanguageLink"]).Attribute);
            Assert.Equal("texts.vdb", file.FileContent.Tables["LanguageLink"].Rows[0]["PathFile"]);

            var copy = new VDBFile(new VDBFile(file.FileContent).GetAsBinary());
            Assert.Equal("0011", copy.FileContent.Tables["infos"].Rows[1]["value"]);
            Assert.Single(copy.FileContent.Tables["LanguageLink"].Rows);

            Assert.Throws<Exception>(() => new VDBFile(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("\\$TABLE\tt\tx\r\na"))), "bad.vdb"));
        }

        [Fact]
        public void VdbFile_CellWithLineBreak_StaysOneRowThroughGetAsBinary()
        {
            var table = new DataTable("texts");
            table.Columns.Add("Text");
            table.Columns.Add("Row");
            table.Rows.Add("Speed\nlimit", "1");
            table.Rows.Add("Torque", "2");
            var set = new DataSet();
            set.Tables.Add(table);

            var copy = new VDBFile(new VDBFile(set).GetAsBinary());

            Assert.Equal(2, copy.FileContent.Tables["texts"].Rows.Count);
            Assert.Equal("Speed\nlimit", copy.FileContent.Tables["texts"].Rows[0]["Text"]);
            Assert.Equal("2", copy.FileContent.Tables["texts"].Rows[1]["Row"]);
        }

        [Fact]
        public void VdbAesFile_DecryptsWithKeyDerivedFromSalt()
        {
            // A table file as a drive package holds it: the 16-byte IV, then the text of a table
            // "infos" (UUID abc) encrypted with AES-CBC under the key that the SALT below gives.
            byte[] file =
            {
                0x00, 0x07, 0x0E, 0x15, 0x1C, 0x23, 0x2A, 0x31, 0x38, 0x3F, 0x46, 0x4D, 0x54, 0x5B, 0x62, 0x69,
                0x64, 0xC4, 0x24, 0x68, 0xF0, 0x27, 0xDF, 0x40, 0x57, 0xF2, 0x10, 0xA5, 0xEE, 0xDB, 0x45, 0x56,
                0xB7, 0x3D, 0x29, 0xF9, 0xA0, 0x79, 0x87, 0x94, 0x36, 0xB4, 0xB1, 0x38, 0x50, 0x41, 0xAF, 0x28,
                0x78, 0x4C, 0xF5, 0x89, 0x5D, 0xA2, 0x85, 0x71, 0x97, 0x1E, 0x4D, 0x64, 0x59, 0x99, 0x79, 0x50
            };

            var vdb = new VDBAESFile(new MemoryStream(file), "00112233445566778899AABBCCDDEEFF", "gvariables.vdb");

            Assert.Equal("abc", vdb.FileContent.Tables["infos"].Rows[0]["value"]);
            Assert.Equal("gvariables.vdb", vdb.Name);
        }

        [Fact]
        public void VbnFile_AsDataTable_ReadsRowsFromHeaderAndFromWrittenFile()
        {
            var columns = new List<TableColumn>
            {
                new TableColumn { IECType = (ushort)CommUtils.IECDataTypes.SINT16, Size = 2, Name = "Speed" },
                new TableColumn { IECType = (ushort)CommUtils.IECDataTypes.UINT32, Size = 4, Name = "Count" },
            };
            var header = new VBNHeader(0, 6, columns, 2, 2);
            byte[] rows = { 0xFE, 0xFF, 1, 0, 0, 0, 10, 0, 0, 0, 1, 0 };
            var file = new VBNFile(7, header, rows);

            var reread = new VBNFile(7, file.GetAsBinary());

            foreach (DataTable table in new[] { file.AsDataTable, reread.AsDataTable })
            {
                Assert.Equal(new[] { "Speed", "Count" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("-2", table.Rows[0]["Speed"]);
                Assert.Equal("1", table.Rows[0]["Count"]);
                Assert.Equal("10", table.Rows[1]["Speed"]);
                Assert.Equal("65536", table.Rows[1]["Count"]);
            }
            Assert.Equal(30, reread.Header.TotalHeaderSize);
        }
    }
}
