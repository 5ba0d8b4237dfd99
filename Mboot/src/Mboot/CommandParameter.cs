using System;
using System.Text;

namespace Mboot
{
    /// <summary>
    /// One parameter of a script command, as defined in the command definition file. The offset
    /// is written "byte.bit": an integral offset is a field of Length bytes (big-endian numbers),
    /// a fractional one a single bit (3.2 is bit 2 of byte 3). Length 0 marks a field that runs to
    /// the end of the frame (file names, data).
    /// </summary>
    [Serializable]
    public class CommandParameter
    {
        private string m_name;
        private double m_offset;
        private byte m_length;
        private ushort m_typeBits;
        private object m_value;

        public CommandParameter(string name, double offset, byte length, ushort typeBits)
        {
            m_name = name;
            m_offset = offset;
            m_length = length;
            m_typeBits = typeBits;
            if (IsVariable)
            {
                m_value = new byte[0];
            }
            else if (IsBit || m_length <= 8)
            {
                m_value = (ulong)0;
            }
            else
            {
                m_value = new byte[m_length];
            }
        }

        public string Name
        {
            get { return m_name; }
        }

        public double Offset
        {
            get { return m_offset; }
        }

        public byte Length
        {
            get { return m_length; }
        }

        public ushort TypeBits
        {
            get { return m_typeBits; }
        }

        /// <summary>
        /// A number (ulong) for bits and fields up to 8 bytes, else the bytes of the field.
        /// </summary>
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public int ByteOffset
        {
            get { return (int)Math.Floor(m_offset); }
        }

        public bool IsBit
        {
            get { return m_offset != Math.Floor(m_offset); }
        }

        public int BitIndex
        {
            get { return (int)Math.Round((m_offset - Math.Floor(m_offset)) * 10); }
        }

        public bool IsVariable
        {
            get { return !IsBit && m_length == 0; }
        }

        /// <summary>
        /// Sets the value from text: a number for numeric fields, the characters (one byte each)
        /// for byte fields.
        /// </summary>
        public void SetFromString(string text)
        {
            if (m_value is byte[])
            {
                byte[] bytes = Encoding.GetEncoding(28591).GetBytes(text);
                if (!IsVariable)
                {
                    Array.Resize(ref bytes, m_length);
                }
                m_value = bytes;
            }
            else
            {
                ulong number = Convert.ToUInt64(text);
                if (IsBit && number > 1)
                {
                    throw new Exception("Value of bit parameter '" + m_name + "' must be 0 or 1.");
                }
                if (!IsBit && m_length < 8 && number >> (8 * m_length) != 0)
                {
                    throw new Exception("Value of parameter '" + m_name + "' does not fit " + m_length + " bytes.");
                }
                m_value = number;
            }
        }

        public override string ToString()
        {
            byte[] bytes = m_value as byte[];
            if (bytes != null)
            {
                return Encoding.GetEncoding(28591).GetString(bytes).TrimEnd('\0');
            }
            return Convert.ToString(m_value);
        }

        /// <summary>
        /// Number of bytes of the parameter area this field needs.
        /// </summary>
        public int End
        {
            get
            {
                if (IsBit)
                {
                    return ByteOffset + 1;
                }
                if (IsVariable)
                {
                    return ByteOffset + ((byte[])m_value).Length;
                }
                return ByteOffset + m_length;
            }
        }

        public void WriteTo(byte[] area)
        {
            if (IsBit)
            {
                if ((ulong)m_value != 0)
                {
                    area[ByteOffset] |= (byte)(1 << BitIndex);
                }
                return;
            }
            byte[] bytes = m_value as byte[];
            if (bytes != null)
            {
                Array.Copy(bytes, 0, area, ByteOffset, bytes.Length);
                return;
            }
            ulong number = (ulong)m_value;
            for (int i = m_length - 1; i >= 0; i--)
            {
                area[ByteOffset + i] = (byte)number;
                number >>= 8;
            }
        }

        public void ReadFrom(byte[] area)
        {
            if (IsBit)
            {
                m_value = (ulong)((area[ByteOffset] >> BitIndex) & 1);
                return;
            }
            if (IsVariable)
            {
                int count = Math.Max(0, area.Length - ByteOffset);
                byte[] tail = new byte[count];
                Array.Copy(area, ByteOffset, tail, 0, count);
                m_value = tail;
                return;
            }
            if (ByteOffset + m_length > area.Length)
            {
                throw new Exception("Frame too short for parameter '" + m_name + "'.");
            }
            if (m_value is byte[])
            {
                byte[] field = new byte[m_length];
                Array.Copy(area, ByteOffset, field, 0, m_length);
                m_value = field;
                return;
            }
            ulong value = 0;
            for (int i = 0; i < m_length; i++)
            {
                value = (value << 8) | area[ByteOffset + i];
            }
            m_value = value;
        }
    }
}
