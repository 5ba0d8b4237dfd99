// Stand-in for the boot board behind the serial port: a chain of bootloader modules reached
// through relays, answering the frames of the Mboot protocol (see Mboot's TransportFrame,
// ScriptCommandFrame, DataFrame and ProtocolEngine). It reads the command definition file the
// host uses for the codes and parameter layout, keeps its memory areas in memory and answers
// every frame at once through DataReceived.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Mboot
{
    public class BootBoard : ISerialPort
    {
        private class Definition
        {
            public string Name;
            public ushort Code;
            public List<KeyValuePair<string, double>> Offsets = new List<KeyValuePair<string, double>>();
            public Dictionary<string, int> Lengths = new Dictionary<string, int>();
        }

        private const byte Stx = 0x02;
        private const byte Ack = 0x06;
        private const byte CommandType = 0x10;
        private const byte DataType = 0x11;

        private readonly Dictionary<string, Definition> m_byName = new Dictionary<string, Definition>();
        private readonly Dictionary<ushort, Definition> m_byCode = new Dictionary<ushort, Definition>();
        private readonly Dictionary<byte, byte[]> m_areas = new Dictionary<byte, byte[]>();
        private readonly Dictionary<string, uint> m_testValues = new Dictionary<string, uint>();
        private readonly List<byte> m_output = new List<byte>();
        private readonly List<byte> m_pending = new List<byte>();
        private PortSettings m_settings = new PortSettings();
        private int m_modules;
        private int m_openLevel;
        private byte m_area;
        private List<byte> m_loaded = new List<byte>();
        private bool m_open;

        public event EventHandler DataReceived;
        public event EventHandler ErrorOccurred;

        /// <summary>
        /// A board of the given number of modules (level 0 is the one on the port), using the
        /// command definition file at definitionPath.
        /// </summary>
        public BootBoard(string definitionPath, int modules)
        {
            m_modules = modules;
            XmlDocument document = new XmlDocument();
            document.Load(definitionPath);
            foreach (XmlElement command in document.GetElementsByTagName("Command"))
            {
                Definition definition = new Definition();
                definition.Name = command.GetAttribute("Name");
                definition.Code = ushort.Parse(command.GetAttribute("Value"), CultureInfo.InvariantCulture);
                foreach (XmlElement parameter in command.GetElementsByTagName("Parameter"))
                {
                    string name = parameter.GetAttribute("Name");
                    definition.Offsets.Add(new KeyValuePair<string, double>(name, double.Parse(parameter.GetAttribute("Offset"), CultureInfo.InvariantCulture)));
                    string length = parameter.GetAttribute("Length");
                    definition.Lengths[name] = length == string.Empty ? 0 : int.Parse(length, CultureInfo.InvariantCulture);
                }
                m_byName[definition.Name] = definition;
                m_byCode[definition.Code] = definition;
            }
        }

        /// <summary>Commands the board received, by name, in order.</summary>
        public List<string> Received { get; } = new List<string>();

        /// <summary>The level up to which relays are open.</summary>
        public int OpenLevel
        {
            get { return m_openLevel; }
        }

        public byte[] GetArea(byte area)
        {
            byte[] data;
            return m_areas.TryGetValue(area, out data) ? data : null;
        }

        public void SetArea(byte area, byte[] data)
        {
            m_areas[area] = data;
        }

        public void Open()
        {
            m_open = true;
        }

        public void Close()
        {
            m_open = false;
        }

        public PortKind GetPortKind()
        {
            return PortKind.Memory;
        }

        public object GetSettings()
        {
            return m_settings.Clone();
        }

        public void ApplySettings(object settings)
        {
            m_settings = ((PortSettings)settings).Clone();
        }

        public byte[] ReadAll()
        {
            lock (m_output)
            {
                byte[] data = m_output.ToArray();
                m_output.Clear();
                return data;
            }
        }

        public void SendFrame(IFrame frame)
        {
            if (!m_open)
            {
                if (ErrorOccurred != null)
                {
                    ErrorOccurred(this, EventArgs.Empty);
                }
                return;
            }
            m_pending.AddRange(frame.Data);
            if (m_pending[0] != Stx)
            {
                // Reset and handshake bytes: the module on the port answers each write.
                m_pending.Clear();
                m_openLevel = 0;
                Reply(new byte[] { Ack });
                return;
            }
            while (m_pending.Count >= 5)
            {
                int length = (m_pending[3] << 8) | m_pending[4];
                if (m_pending.Count < 5 + length)
                {
                    return;
                }
                byte level = m_pending[2];
                byte[] payload = m_pending.GetRange(5, length).ToArray();
                m_pending.RemoveRange(0, 5 + length);
                // A frame for a module behind a closed relay gets no answer.
                if (level <= m_openLevel && level < m_modules)
                {
                    byte[] answer = Answer(level, payload);
                    byte[] reply = new byte[5 + answer.Length];
                    reply[0] = Stx;
                    reply[2] = level;
                    reply[3] = (byte)(answer.Length >> 8);
                    reply[4] = (byte)answer.Length;
                    Array.Copy(answer, 0, reply, 5, answer.Length);
                    Reply(reply);
                }
            }
        }

        private void Reply(byte[] bytes)
        {
            lock (m_output)
            {
                m_output.AddRange(bytes);
            }
            if (DataReceived != null)
            {
                DataReceived(this, EventArgs.Empty);
            }
        }

        private byte[] Answer(byte level, byte[] payload)
        {
            Definition command;
            if (payload.Length >= 3 && payload[0] == CommandType && m_byCode.TryGetValue((ushort)((payload[1] << 8) | payload[2]), out command))
            {
                byte[] area = new byte[payload.Length - 3];
                Array.Copy(payload, 3, area, 0, area.Length);
                Received.Add(command.Name);
                return Execute(level, command, area);
            }
            // Anything else is a block of data for the current memory area.
            if (payload.Length >= 6 && payload[0] == DataType)
            {
                byte[] data = new byte[payload.Length - 6];
                Array.Copy(payload, 6, data, 0, data.Length);
                m_loaded.AddRange(data);
            }
            else
            {
                m_loaded.AddRange(payload);
            }
            Received.Add("DATA");
            return Response("BL_RESPONSE_BLOCK_OK");
        }

        private byte[] Execute(byte level, Definition command, byte[] area)
        {
            switch (command.Name)
            {
                case "BL_COMMAND_GET_BOOT_INFO":
                    return Response("BL_RESPONSE_BOOT_INFO",
                        "ID", 0x100 + level, "Version", 1, "Channels", 2, "Communication buffer size", 256,
                        "Relaying", level + 1 < m_modules ? 1 : 0, "Minimum version", 1, "M-boot generic version", 1);
                case "BL_COMMAND_OPEN_RELAY":
                    if (level + 1 >= m_modules)
                    {
                        return Response("BL_RESPONSE_ERROR", "Error code", 52);
                    }
                    m_openLevel = level + 1;
                    return Response("BL_RESPONSE_OK");
                case "BL_COMMAND_CLOSE_RELAY":
                    m_openLevel = level;
                    return Response("BL_RESPONSE_OK");
                case "BL_COMMAND_SET_MEMORY_AREA":
                    m_area = (byte)Read(command, area, "Memory area");
                    return Response("BL_RESPONSE_OK");
                case "BL_COMMAND_RESET_BLOCK_NUMBER":
                    m_loaded = new List<byte>();
                    return Response("BL_RESPONSE_OK");
                case "BL_COMMAND_WRITE":
                    m_areas[m_area] = m_loaded.ToArray();
                    return Response("BL_RESPONSE_OK");
                case "BL_COMMAND_ERASE":
                    m_areas.Remove(m_area);
                    return Response("BL_RESPONSE_OK");
                case "BL_COMMAND_READ":
                    {
                        uint address = (uint)Read(command, area, "Address");
                        uint count = (uint)Read(command, area, "Count");
                        byte[] memory = GetArea(m_area) ?? new byte[0];
                        int available = (int)Math.Max(0, Math.Min(count, memory.Length - (long)address));
                        byte[] data = new byte[available];
                        Array.Copy(memory, address, data, 0, available);
                        return Response("BL_RESPONSE_READ", "Data", data);
                    }
                case "BL_COMMAND_BOARD_TEST_READ":
                    {
                        uint value;
                        m_testValues.TryGetValue(Read(command, area, "Type") + ":" + Read(command, area, "Index"), out value);
                        return Response("BL_RESPONSE_BOARD_TEST_READ", "Value", value);
                    }
                case "BL_COMMAND_BOARD_TEST_WRITE":
                    m_testValues[Read(command, area, "Type") + ":" + Read(command, area, "Index")] = (uint)Read(command, area, "Value");
                    return Response("BL_RESPONSE_OK");
                case "BL_COMMAND_IS_VALID_BAUD_RATE":
                    return Response("BL_RESPONSE_ERROR", "Error code", 58);
                case "BL_COMMAND_SET_FILENAME":
                case "BL_COMMAND_SET_KEY":
                case "BL_COMMAND_SET_INACTIVITY_TIMEOUT":
                case "BL_COMMAND_START_LOADER":
                case "BL_COMMAND_SET_BAUD_RATE":
                case "BL_COMMAND_SIGN":
                case "BL_COMMAND_EXIT_BOOTLOADER":
                    return Response("BL_RESPONSE_OK");
                default:
                    return Response("BL_RESPONSE_ERROR", "Error code", 52);
            }
        }

        private ulong Read(Definition command, byte[] area, string name)
        {
            foreach (KeyValuePair<string, double> offset in command.Offsets)
            {
                if (offset.Key == name)
                {
                    int start = (int)Math.Floor(offset.Value);
                    ulong value = 0;
                    for (int i = 0; i < command.Lengths[name] && start + i < area.Length; i++)
                    {
                        value = (value << 8) | area[start + i];
                    }
                    return value;
                }
            }
            throw new Exception(command.Name + " has no parameter " + name + ".");
        }

        /// <summary>
        /// A response payload: name and value pairs placed at their offsets ("byte.bit" offsets
        /// are single bits, length 0 runs to the end).
        /// </summary>
        private byte[] Response(string name, params object[] values)
        {
            Definition response = m_byName[name];
            List<byte> area = new List<byte>();
            for (int i = 0; i < values.Length; i += 2)
            {
                string parameter = (string)values[i];
                double offset = 0;
                foreach (KeyValuePair<string, double> entry in response.Offsets)
                {
                    if (entry.Key == parameter)
                    {
                        offset = entry.Value;
                    }
                }
                int start = (int)Math.Floor(offset);
                byte[] data = values[i + 1] as byte[];
                int length = data != null ? data.Length : Math.Max(1, response.Lengths[parameter]);
                while (area.Count < start + length)
                {
                    area.Add(0);
                }
                if (data != null)
                {
                    for (int j = 0; j < data.Length; j++)
                    {
                        area[start + j] = data[j];
                    }
                }
                else if (offset != start)
                {
                    int bit = (int)Math.Round((offset - start) * 10);
                    if (Convert.ToUInt64(values[i + 1]) != 0)
                    {
                        area[start] |= (byte)(1 << bit);
                    }
                }
                else
                {
                    ulong number = Convert.ToUInt64(values[i + 1]);
                    for (int j = length - 1; j >= 0; j--)
                    {
                        area[start + j] = (byte)number;
                        number >>= 8;
                    }
                }
            }
            int end = 0;
            foreach (KeyValuePair<string, double> entry in response.Offsets)
            {
                if (response.Lengths[entry.Key] > 0)
                {
                    end = Math.Max(end, (int)Math.Floor(entry.Value) + response.Lengths[entry.Key]);
                }
            }
            while (area.Count < end)
            {
                area.Add(0);
            }
            byte[] payload = new byte[3 + area.Count];
            payload[0] = CommandType;
            payload[1] = (byte)(response.Code >> 8);
            payload[2] = (byte)response.Code;
            area.CopyTo(payload, 3);
            return payload;
        }
    }
}
