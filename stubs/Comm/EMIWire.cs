// Stand-in for the maker's communication framework: the EMI message format carried in the data
// field of an HMI message. A request is [service code, arguments]; an answer is [result code,
// payload]. Multi-byte numbers are big-endian; values are in the byte order each service names.
using System;
using System.Collections.Generic;
using System.Text;

namespace EMI
{
    /// <summary>Object number of the EMI service on the HMI link.</summary>
    internal static class EMIObject
    {
        public const int Number = 0x31;
    }

    internal enum EMIService : byte
    {
        OpenTool = 0x01,
        CloseTool = 0x02,
        ReadVariable = 0x03,
        ReadSystemVariable = 0x04,
        WriteVariable = 0x05,
        WriteVariableWithResponse = 0x06,
        GetVariables = 0x07,
        SetVariables = 0x08,
        GetVariableMtrs = 0x09,
        GetParameterValue = 0x0A,
        SetParameterValue = 0x0B,
        GetRowCount = 0x0C,
        GetCellAsString = 0x0D,
        GetColumnInfo = 0x0E,
        GetRow = 0x0F,
        ReadColumn = 0x10,
        GetObjectVersion = 0x11,
        GetActiveFault = 0x12,
        GetHistoryFault = 0x13,
        ClearFaultHistory = 0x14,
        UpdateFaultHistory = 0x15,
        ReadPD = 0x16,
        WritePD = 0x17,
        WriteFWCommand = 0x18,
        ReadSCActualSpeed = 0x19,
        ReadMemoryImage = 0x1A,
        WriteMemoryImage = 0x1B,
        GetIdentification = 0x1C,
        DataLoggerOpen = 0x20,
        DataLoggerClose = 0x21,
        DataLoggerGetVersion = 0x22,
        DataLoggerGetPath = 0x23,
        DataLoggerGetStatusInfo = 0x24,
        DataLoggerControl = 0x25,
        FileRead = 0x30,
        FileWrite = 0x31,
        FileDirList = 0x32,
        FileDelete = 0x33
    }

    /// <summary>Result codes of an answer.</summary>
    internal static class EMIResult
    {
        public const byte OK = 0x00;
        public const byte UnknownService = 0x01;
        public const byte BadRequest = 0x02;
        public const byte NotFound = 0x03;
        public const byte ReadOnly = 0x04;
        public const byte OutOfLimits = 0x05;
        public const byte HandleNotFound = 0x07;
        public const byte Busy = 0x08;
        /// <summary>Set by the client when no answer came.</summary>
        public const byte Timeout = 0xFF;
    }

    internal class WireWriter
    {
        private readonly List<byte> m_bytes = new List<byte>();

        public WireWriter Byte(int value) { m_bytes.Add((byte)value); return this; }
        public WireWriter UInt16(int value) { m_bytes.Add((byte)(value >> 8)); m_bytes.Add((byte)value); return this; }
        public WireWriter UInt32(uint value) { UInt16((int)(value >> 16)); UInt16((int)(value & 0xFFFF)); return this; }
        public WireWriter Bytes(byte[] data) { if (data != null) m_bytes.AddRange(data); return this; }
        public WireWriter Block(byte[] data) { UInt16(data == null ? 0 : data.Length); return Bytes(data); }
        public WireWriter Text(string text) { m_bytes.AddRange(Encoding.UTF8.GetBytes(text ?? string.Empty)); m_bytes.Add(0); return this; }
        public int Length { get { return m_bytes.Count; } }
        public byte[] ToArray() { return m_bytes.ToArray(); }
    }

    internal class WireReader
    {
        private readonly byte[] m_data;
        private int m_pos;

        public WireReader(byte[] data, int start = 0)
        {
            m_data = data ?? new byte[0];
            m_pos = start;
        }

        public bool AtEnd { get { return m_pos >= m_data.Length; } }
        public int Remaining { get { return m_data.Length - m_pos; } }

        private void Need(int count)
        {
            if (m_pos + count > m_data.Length)
            {
                throw new FormatException("Message too short.");
            }
        }

        public byte Byte() { Need(1); return m_data[m_pos++]; }
        public int UInt16() { Need(2); int v = (m_data[m_pos] << 8) | m_data[m_pos + 1]; m_pos += 2; return v; }
        public uint UInt32() { uint high = (uint)UInt16(); return (high << 16) | (uint)UInt16(); }
        public byte[] Bytes(int count) { Need(count); byte[] b = new byte[count]; Array.Copy(m_data, m_pos, b, 0, count); m_pos += count; return b; }
        public byte[] Block() { return Bytes(UInt16()); }
        public byte[] Rest() { return Bytes(Remaining); }

        public string Text()
        {
            int end = Array.IndexOf(m_data, (byte)0, m_pos);
            if (end < 0)
            {
                throw new FormatException("Unterminated text.");
            }
            string text = Encoding.UTF8.GetString(m_data, m_pos, end - m_pos);
            m_pos = end + 1;
            return text;
        }
    }
}
