/*
 * Decodes fault-log timing data from byte lists. FaultTime reads five little-endian 16-bit
 * counters. FaultDate reads a packed calendar date with milliseconds and a trailing reserved byte.
 * FType exposes two flag bits of a single type byte. Each reader takes its bytes from index 0 in
 * field order.
 */
using CommUtils;
using System;
using System.Collections.Generic;

namespace GalbeVan
{
    public class FaultTime
    {
        public FaultTime(List<byte> data)
        {
            // Consumes 10 bytes; a shorter list makes the indexer throw.
            int i = 0;
            Year = data[i++];
            Year = (ushort)(Year + ((ushort)(data[i++] << 8)));

            Day = data[i++];
            Day = (ushort)(Day + ((ushort)(data[i++] << 8)));

            Hour = data[i++];
            Hour = (ushort)(Hour + ((ushort)(data[i++] << 8)));

            Minute = data[i++];
            Minute = (ushort)(Minute + ((ushort)(data[i++] << 8)));

            Second = data[i++];
            Second = (ushort)(Second + ((ushort)(data[i++] << 8)));
        }

        public ushort Year { get; set; }

        public ushort Day { get; set; }

        public ushort Hour { get; set; }

        public ushort Minute { get; set; }

        public ushort Second { get; set; }

        public override string ToString()
        {
            return "Y " + Year + " D " + Day + " H " + Hour + " M " + Minute + " S " + Second;
        }
    }

	public class FType
	{
		public FType(byte value)
		{
			Value = value;
		}
		
		public byte Value { get; private set; }

		public bool RealDate
		{
			get
			{
				// Tests bit 3. For example, a value of 0x18 sets both RealDate and SubCode.
				return (Value & (byte)0x08) != 0;
			}
		}
		
		public bool SubCode
		{
			get
			{
				return (Value & (byte)0x10) != 0;
			}
		}
	}

	public struct FaultDate
    {
        public FaultDate(List<byte> data)
        {
            // Consumes 10 bytes: a two-byte year, five single bytes, a two-byte millisecond and
            // one reserved byte.
            int i = 0;
            Year = data[i++];
            Year += (ushort)(data[i++] << 8); ;
            Month = data[i++];
            Day = data[i++];
            Hour = data[i++];
            Minute = data[i++];
            Second = data[i++];
            Millisecond = data[i++];
            Millisecond += (ushort)(data[i++] << 8);
            Reserved = data[i++];
        }
        public ushort Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public ushort Millisecond;
        public byte Reserved;

        public override string ToString()
        {
            string val;

            try
            {
                // DateTime rejects out-of-range parts, such as month 0 or a millisecond above 999,
                // with ArgumentOutOfRangeException, and the catch turns that into "N/A". The text
                // uses the current culture's date format.
                val = new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond).ToString();
            }
            catch
            {
                val =  "N/A";
            }

            return val;
        }
    }   
}
