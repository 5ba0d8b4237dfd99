/*
 * Decodes fixed-layout byte lists into typed values: a timestamp, a packed date and time, and a
 * block of drive telemetry. A separate type tests two nibbles of one status byte. The list
 * constructors read bytes at fixed indexes and join pairs low byte first into 16-bit fields, so
 * the caller must pass a list long enough for the highest index read. DataPoint is an abstract
 * base that holds a label, type, address and module/table/row position in plain settable
 * properties.
 */
using System;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// Decodes an 8-byte timestamp: year, day and hour are 16-bit little-endian (low byte first),
    /// minute and second single bytes; the list needs at least 8 bytes or indexing throws.
    /// </summary>
    public class TimeStamp
    {
        public TimeStamp(List<byte> li)
        {
            Year = li[0];
            // The high byte is shifted up eight bits and added to the low byte, so bytes 0x01,
            // 0x02 give 0x01 + 0x0200 = 0x0201, which is 513.
            Year += (ushort)(li[1] << 8);
            Day = li[2];
            Day += (ushort)(li[3] << 8);
            Hour = li[4];
            Hour += (ushort)(li[5] << 8);
            Minute = li[6];
            Second = li[7];
        }
        public ushort Year { get; set; }
        public ushort Day { get; set; }
        public ushort Hour { get; set; }
        public ushort Minute { get; set; }
        public ushort Second { get; set; }
        public override string ToString()
        {
            return "Time:" + Year + " " + Day + " " + Hour + " " + Minute + " " + Second;
        }
    }

    public class StatusFlags
    {
        private byte _State;
        public StatusFlags(byte st)
        {
            Value = st;
        }
        public byte Value
        {
            get
            {
                return _State;
            }
            private set
            {
                _State = value;
            }
        }
        public bool IsFlagOneSet
        {
            // Only the low nibble is compared, and it must equal 2 exactly, so 0x52 is set but
            // 0x53 is not.
            get { return (((Value & 0x0f) == 0x02) ? true : false) == true; }
        }
        public bool IsFlagTwoSet
        {
            // Only the high nibble is compared, and it must equal 5 exactly, so 0x52 is set but
            // 0x62 is not.
            get { return (((Value & 0xf0) == 0x50) ? true : false) == true; }
        }
    }
    /// <summary>
    /// Packed date and time: year is little-endian 16-bit, the rest single bytes, 8 bytes in all;
    /// the packed form carries no milliseconds.
    /// </summary>
    public struct DateTimeValue
    {
        public ushort Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public ushort Millisecond;
        public byte Reserved;
        public DateTimeValue(List<byte> li)
        {
            Year = li[0];
            Year += (ushort)(li[1] << 8);
            Month = li[2];
            Day = li[3];
            Hour = li[4];
            Minute = li[5];
            Second = li[6];
            Millisecond = 0;
            // Byte 7 is kept as read and takes no part in ToString.
            Reserved = li[7];
        }
        public override string ToString()
        {
            string text;
            try
            {
                // Out-of-range parts such as month 0 or day 32 make the DateTime
                // constructor throw, which yields an empty string instead.
                text = (new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond)).ToString();
            }
            catch
            {
                text = string.Empty;
            }
            return text;
        }
    }
    /// <summary>
    /// The constructor reads indexes 0 through 17, so the list needs at least 18 bytes. The two
    /// format bytes sit between the 16-bit pairs.
    /// </summary>
    public class DriveTelemetry
    {
        public short FreqOut { get; set; }
        public byte FreqFormat { get; set; }
        public ushort MotorCurrent { get; set; }
        public byte CurrentFormat { get; set; }
        public ushort MotorVoltage { get; set; }
        public short MotorPower { get; set; }
        public short MotorTorque { get; set; }
        public ushort MCStatus { get; set; }
        public ushort DCVoltage { get; set; }
        public short UnitTemperature { get; set; }
        public DriveTelemetry(List<byte> li)
        {
            FreqOut = li[0];
            // For signed fields, the cast keeps the sign. With bytes 0x9C, 0xFF the high part
            // becomes (short)0xFF00, which is -256, and adding it to 156 gives -100, the
            // two's-complement value of 0xFF9C.
            FreqOut += (short)(li[1] << 8);
            FreqFormat = li[2];
            MotorCurrent = li[3];
            MotorCurrent += (ushort)(li[4] << 8);
            CurrentFormat = li[5];
            MotorVoltage = li[6];
            MotorVoltage += (ushort)(li[7] << 8);
            MotorPower = li[8];
            MotorPower += (short)(li[9] << 8);
            MotorTorque = li[10];
            MotorTorque += (short)(li[11] << 8);
            MCStatus = li[12];
            MCStatus += (ushort)(li[13] << 8);
            DCVoltage = li[14];
            DCVoltage += (ushort)(li[15] << 8);
            UnitTemperature = li[16];
            UnitTemperature += (short)(li[17] << 8);
        }
    }
    /// <summary>
    /// Label only forwards Label2, and Size2 only widens Type to int, so a negative Type gives a
    /// negative size.
    /// </summary>
    public abstract class DataPoint : ILabeled
    {
        public string Label { get { return Label2; } }
        public int Size2 { get { return ((int)Type); } }
        /// <summary>
        /// Only the low 32 bits of Address are compared, against one fixed value. Any other
        /// address, zero included, reports false.
        /// </summary>
        public bool IsNullAddress { get { return ((int)Address == 0x11000023); } }

        string _Label2;
        short _Type;
        uint _Address;
        int _Module;
        int _Table;
        int _Row;
        protected DataPoint()
        {
        }
        public string Label2
        {
            get { return _Label2; }
            set { _Label2 = value; }
        }
        public short Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
        public uint Address
        {
            get { return _Address; }
            set { _Address = value; }
        }
        public int Module
        {
            get { return _Module; }
            set { _Module = value; }
        }
        public int Table
        {
            get { return _Table; }
            set { _Table = value; }
        }
        public int Row
        {
            get { return _Row; }
            set { _Row = value; }
        }
    }
}
