using System;
using System.Data;
using System.IO;
using global::FileHandler;
using Xunit;

namespace DCT.Tests.FileHandler
{
    public class FaultBinaryFileTests
    {
        private const int HeaderSize = 36;
        private const int FaultSize = 136;

        // Header (9 x uint), one fault record, then the index vector.
        private static byte[] Logbook(uint rawDataBlockLength, params int[] index)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            uint indexOffset = HeaderSize + FaultSize;
            foreach (uint v in new uint[] { 0, FaultSize, indexOffset, HeaderSize, rawDataBlockLength, 4, (uint)(4 * index.Length), 4, 0 })
                w.Write(v);
            byte[] fault = new byte[FaultSize];
            BitConverter.GetBytes((short)1).CopyTo(fault, 6);   // message module
            BitConverter.GetBytes((short)2).CopyTo(fault, 8);   // message table
            BitConverter.GetBytes((short)3).CopyTo(fault, 10);  // message row
            BitConverter.GetBytes(86400u).CopyTo(fault, 44);    // datapool time
            BitConverter.GetBytes(77u).CopyTo(fault, 48);       // seconds since fault
            w.Write(fault);
            foreach (int i in index)
                w.Write(i);
            return ms.ToArray();
        }

        [Fact]
        public void GetAsDataTable_ReadsIndexedFaults_AndCsvHasOneLinePerRow()
        {
            var file = new FaultBinaryFile(Logbook(FaultSize, 0, 5));

            DataTable table = file.GetAsDataTable();

            Assert.Single(table.Rows);
            Assert.Equal("$set_1.2.3", table.Rows[0]["Message"]);
            Assert.Equal("02.01.1992 01:00:00", table.Rows[0]["Time"]);
            Assert.Equal("77", table.Rows[0]["Duration"].ToString());
            string[] lines = file.GetAsCSV().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("FLTID;Code;Message", lines[0]);
            Assert.Contains("$set_1.2.3", lines[1]);
        }

        [Fact]
        public void GetAsDataTable_AfternoonFault_ShowsTimeIn24HourFormat()
        {
            byte[] data = Logbook(FaultSize, 0);
            BitConverter.GetBytes(86400u + 12 * 3600).CopyTo(data, HeaderSize + 44);

            DataTable table = new FaultBinaryFile(data).GetAsDataTable();

            Assert.Equal("02.01.1992 13:00:00", table.Rows[0]["Time"]);
        }

        [Fact]
        public void GetAsDataTable_InvalidLayout_ThrowsInvalidDataException()
        {
            Assert.Throws<InvalidDataException>(() => new FaultBinaryFile(Logbook(0, 0)).GetAsDataTable());
            Assert.Throws<InvalidDataException>(() => new FaultBinaryFile(new byte[10]).GetAsDataTable());
        }
    }
}
