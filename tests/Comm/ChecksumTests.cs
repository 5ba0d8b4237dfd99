using System.Text;
using CommUtils;
using Xunit;

namespace DCT.Tests.Comm
{
    /// <summary>The checksums of the HMI frames and the MCA EEPROM records.</summary>
    public class ChecksumTests
    {
        private static readonly byte[] s_check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void Crc16IsCcittFalse()
        {
            Assert.Equal(0x29B1, new Crc16().ComputeChecksum(s_check));
        }

        [Fact]
        public void McaCrc8ClosesARecord()
        {
            MCACRC8 crc = new MCACRC8();
            byte[] record = new byte[10];
            s_check.CopyTo(record, 0);

            record[9] = crc.CalculateChecksum(record, 0, 9);

            Assert.Equal(0xF4, record[9]);
            Assert.True(crc.TestChecksum(record));
            record[3] ^= 0x01;
            Assert.False(crc.TestChecksum(record));
        }
    }
}
