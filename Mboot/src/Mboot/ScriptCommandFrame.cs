using System;
using System.Collections.Generic;

namespace Mboot
{
    /// <summary>
    /// A bootloader command or response: its name and code from the command definition file and
    /// its parameters. On the wire it is the command packet type byte, the code (big-endian) and
    /// the parameter area.
    /// </summary>
    [Serializable]
    public class ScriptCommandFrame
    {
        private string m_name;
        private ushort m_value;
        private List<CommandParameter> m_parameters = new List<CommandParameter>();

        public ScriptCommandFrame(string name, ushort value)
        {
            m_name = name;
            m_value = value;
        }

        public string Name
        {
            get { return m_name; }
        }

        public ushort Value
        {
            get { return m_value; }
        }

        public List<CommandParameter> Parameters
        {
            get { return m_parameters; }
        }

        public void AddParam(CommandParameter param)
        {
            m_parameters.Add(param);
        }

        private CommandParameter Find(string name)
        {
            foreach (CommandParameter param in m_parameters)
            {
                if (param.Name == name)
                {
                    return param;
                }
            }
            throw new Exception("Frame " + m_name + " has no parameter '" + name + "'.");
        }

        public void EditParameter(string name, string value)
        {
            Find(name).SetFromString(value);
        }

        public void SetParameter(string name, object value)
        {
            CommandParameter param = Find(name);
            if (value is byte[])
            {
                param.Value = value;
            }
            else
            {
                param.SetFromString(Convert.ToString(value));
            }
        }

        public string GetParameterAsString(string name)
        {
            return Find(name).ToString();
        }

        public byte[] GetParameterAsByteArray(string name)
        {
            object value = Find(name).Value;
            byte[] bytes = value as byte[];
            if (bytes != null)
            {
                return bytes;
            }
            CommandParameter param = Find(name);
            byte[] area = new byte[param.End];
            param.WriteTo(area);
            byte[] field = new byte[area.Length - param.ByteOffset];
            Array.Copy(area, param.ByteOffset, field, 0, field.Length);
            return field;
        }

        /// <summary>
        /// The parameter area: every parameter at its offset.
        /// </summary>
        public byte[] Serialize()
        {
            int length = 0;
            foreach (CommandParameter param in m_parameters)
            {
                length = Math.Max(length, param.End);
            }
            byte[] area = new byte[length];
            foreach (CommandParameter param in m_parameters)
            {
                param.WriteTo(area);
            }
            return area;
        }

        /// <summary>
        /// Fills the parameters from a received parameter area.
        /// </summary>
        public void Deserialize(byte[] area)
        {
            foreach (CommandParameter param in m_parameters)
            {
                param.ReadFrom(area);
            }
        }

        /// <summary>
        /// The payload of a transport frame carrying this command.
        /// </summary>
        public byte[] GetFrameAsByteArray()
        {
            byte[] area = Serialize();
            byte[] frame = new byte[3 + area.Length];
            frame[0] = ProtocolEngine.CommandPacketType;
            frame[1] = (byte)(m_value >> 8);
            frame[2] = (byte)m_value;
            Array.Copy(area, 0, frame, 3, area.Length);
            return frame;
        }
    }
}
