using CommUtils;
using Xunit;

namespace DCT.Tests.Comm
{
    /// <summary>The value conversions every drive value passes through.</summary>
    public class IECTypeConverterTests
    {
        private readonly IECTypeConverter m_converter = new IECTypeConverter();

        [Theory]
        [InlineData(IECDataTypes.SINT16, "-1234")]
        [InlineData(IECDataTypes.UINT32, "4000000000")]
        [InlineData(IECDataTypes.REAL, "3.5")]
        [InlineData(IECDataTypes.DATE_AND_TIME, "2026-01-02 08:15:00")]
        public void TextToBytesAndBack(IECDataTypes type, string text)
        {
            byte[] bytes = null;
            string back = null;

            Assert.True(m_converter.ConvertToType(text, (int)type, ref bytes));
            Assert.Equal(m_converter.GetIECSize((int)type), bytes.Length);
            Assert.True(m_converter.ConvertToType(bytes, (int)type, ref back));
            Assert.Equal(text, back);
        }

        [Fact]
        public void BytesAreLittleEndian()
        {
            string text = null;

            Assert.True(m_converter.ConvertToType(new byte[] { 0xAA, 0x05 }, (int)IECDataTypes.UINT16, ref text));
            Assert.Equal("1450", text);
        }

        [Fact]
        public void StringTypeCarriesItsLength()
        {
            int type = IECTypeConverter.ExplicitStringBase + 8;
            byte[] bytes = null;
            string back = null;

            Assert.Equal(8, m_converter.GetIECSize(type));
            Assert.True(m_converter.ConvertToType("Pump", type, ref bytes));
            Assert.Equal(new byte[] { 0x50, 0x75, 0x6D, 0x70, 0, 0, 0, 0 }, bytes);
            Assert.True(m_converter.ConvertToType(bytes, type, ref back));
            Assert.Equal("Pump", back);
            Assert.False(m_converter.ConvertToType("Too long text", type, ref bytes));
        }

        [Fact]
        public void ValueOutOfRangeIsRefusedWithReason()
        {
            object parsed = null;
            string error;

            Assert.False(m_converter.ValidateValue((int)IECDataTypes.UINT8, "256", ref parsed, out error));
            Assert.NotEqual(string.Empty, error);
            Assert.True(m_converter.ValidateValue((int)IECDataTypes.UINT8, "16#FF", ref parsed, out error));
            Assert.Equal((byte)255, parsed);
        }

        [Fact]
        public void SpecialTypesAreNeitherBaseNorString()
        {
            Assert.False(m_converter.IsSpecialType((int)IECDataTypes.LREAL));
            Assert.False(m_converter.IsSpecialType(IECTypeConverter.ExplicitStringBase + 20));
            Assert.True(m_converter.IsSpecialType(254));
            Assert.Equal((short)(IECTypeConverter.ExplicitStringBase + 20), m_converter.IecToShort(m_converter.IecToString(IECTypeConverter.ExplicitStringBase + 20)));
        }
    }
}
