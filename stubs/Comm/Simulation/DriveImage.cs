// Stand-in for a drive: the contents of the simulated drive (identification, variables and
// parameters by address, tables, faults, process data, memory image, data logger and files),
// loaded from a small XML data file (SimulatedDrive.xml) and changed by what is written to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using CommUtils;

namespace DriveSimulation
{
    /// <summary>A value at a module/table/row address. Values are kept little-endian.</summary>
    public class SimVariable
    {
        public int Module;
        public int Table;
        public int Row;
        public string Name = string.Empty;
        public int Type;
        public byte[] Value = new byte[0];
        public bool ReadOnly;
    }

    public class SimColumn
    {
        public string Name;
        public int Type;
        public int Size;
    }

    /// <summary>A drive table: typed columns and rows of cells held as text.</summary>
    public class SimTable
    {
        public int Module;
        public int Table;
        public List<SimColumn> Columns = new List<SimColumn>();
        public List<string[]> Rows = new List<string[]>();

        public int ColumnIndex(string name)
        {
            return Columns.FindIndex(c => c.Name == name);
        }
    }

    /// <summary>A fault entry; ToRecord gives the 119-byte record of the fault services.</summary>
    public class SimFault
    {
        public byte Code;
        public byte Class;
        public byte TypeFlags;
        public byte Counter;
        public string Text = string.Empty;
        public DateTime Time;
        public ushort SpecialDataType;
        public byte DeviceNumber;
        public ushort SpecialCode;
        public ushort Subcode;

        public const int RecordLength = 119;

        /// <summary>Bytes 0-3 code, class, type flags, counter; 4-63 text (UTF-16LE); 64-71 the
        /// fault's time as the fault reader takes it (year, day of the year and hour 16-bit LE,
        /// minute, second); 72-103 drive values at the fault (zero here); 104-111 date and time
        /// (year LE, month, day, hour, minute, second, 0); 112-113 special
        /// data type, 114 device number, 115-116 special code, 117-118 subcode (little-endian).</summary>
        public byte[] ToRecord()
        {
            byte[] record = new byte[RecordLength];
            record[0] = Code;
            record[1] = Class;
            record[2] = TypeFlags;
            record[3] = Counter;
            byte[] text = Encoding.Unicode.GetBytes(Text ?? string.Empty);
            Array.Copy(text, 0, record, 4, Math.Min(60, text.Length));
            Array.Copy(BitConverter.GetBytes((ushort)Time.Year), 0, record, 64, 2);
            Array.Copy(BitConverter.GetBytes((ushort)Time.DayOfYear), 0, record, 66, 2);
            Array.Copy(BitConverter.GetBytes((ushort)Time.Hour), 0, record, 68, 2);
            record[70] = (byte)Time.Minute;
            record[71] = (byte)Time.Second;
            record[104] = (byte)Time.Year;
            record[105] = (byte)(Time.Year >> 8);
            record[106] = (byte)Time.Month;
            record[107] = (byte)Time.Day;
            record[108] = (byte)Time.Hour;
            record[109] = (byte)Time.Minute;
            record[110] = (byte)Time.Second;
            Array.Copy(BitConverter.GetBytes(SpecialDataType), 0, record, 112, 2);
            record[114] = DeviceNumber;
            Array.Copy(BitConverter.GetBytes(SpecialCode), 0, record, 115, 2);
            Array.Copy(BitConverter.GetBytes(Subcode), 0, record, 117, 2);
            return record;
        }

        public SimFault Clone()
        {
            return (SimFault)MemberwiseClone();
        }
    }

    public class SimIdentification
    {
        public ushort PropertiesType;
        public ushort DeviceType;
        public string SerialNumber = string.Empty;
        public string TestDate = string.Empty;
        public string Code = string.Empty;
        public ushort CCId;
        public ushort VBId;
        public ushort VSId;
        public byte VBRev;
        public byte VSRev;
        public ushort ExtraDataRev;
        public byte[] ExtraData = new byte[64];

        /// <summary>The 128-byte identification structure; 16-bit fields big-endian, texts ASCII
        /// padded with zeros, the checksum a CRC-16 over the 60 bytes before it.</summary>
        public byte[] ToBytes()
        {
            List<byte> bytes = new List<byte>();
            Action<ushort> u16 = v => { bytes.Add((byte)(v >> 8)); bytes.Add((byte)v); };
            Action<string, int> text = (s, n) =>
            {
                byte[] b = Encoding.ASCII.GetBytes(s ?? string.Empty);
                for (int i = 0; i < n; i++) bytes.Add(i < b.Length ? b[i] : (byte)0);
            };
            u16(PropertiesType);
            u16(DeviceType);
            text(SerialNumber, 20);
            text(TestDate, 8);
            text(Code, 20);
            u16(CCId);
            u16(VBId);
            u16(VSId);
            bytes.Add(VBRev);
            bytes.Add(VSRev);
            u16(ExtraDataRev);
            u16(new Crc16().ComputeChecksum(bytes.ToArray()));
            for (int i = 0; i < 64; i++) bytes.Add(i < ExtraData.Length ? ExtraData[i] : (byte)0);
            return bytes.ToArray();
        }
    }

    public class SimDataLoggerSignal
    {
        public byte Index;
        public int Module;
        public int Table;
        public int Row;
    }

    /// <summary>The drive's data logger: settings files, state and the log files it records.</summary>
    public class SimDataLogger
    {
        public byte Version = 1;
        public byte Revision = 0;
        public string Directory = "/log/";
        public string CurrentSettingsPath = "/dl/current.vdb";
        public string UserSettingsPath = "/dl/user.vdb";
        public string DefaultSettingsPath = "/dl/default.vdb";
        /// <summary>Files a recording is made of: the log data and its metadata are copies of
        /// these (the data file or a test puts them there).</summary>
        public string LogTemplatePath = string.Empty;
        public string MetadataTemplatePath = string.Empty;
        public byte MaxFiles = 4;
        public uint Interval = 1000;
        public uint Multiple = 1;
        public bool Running;
        public bool Triggered;
        /// <summary>The trigger signal's value at the last check (for rising and falling edges).</summary>
        public double? TriggerValue;
        public byte SavedFiles;
        public byte LatestFile;
        public List<SimDataLoggerSignal> Signals = new List<SimDataLoggerSignal>();
        public HashSet<byte> OpenHandles = new HashSet<byte>();
        public HashSet<int> LockedFiles = new HashSet<int>();
    }

    public partial class DriveImage
    {
        public const int IDModule = clsMtr.IDModule;
        /// <summary>Module by which the parameter services address a value by its ID (-2,0,ID).</summary>
        public const int ParameterIDModule = -2;
        public const int SystemModule = 998;

        /// <summary>Variable IDs with a meaning of their own.</summary>
        public const int VarActiveFault = 21;
        public const int VarResetActiveFaults = 23;
        public const int VarResetFaultHistory = 24;

        /// <summary>Process data words: status, control, speed reference, actual speed.</summary>
        public const int PDStatus = 0;
        public const int PDControl = 1;
        public const int PDSpeedReference = 2;
        public const int PDActualSpeed = 3;

        public readonly object Sync = new object();
        public string Name = "Simulated drive";
        public SimIdentification Identification = new SimIdentification();
        public Dictionary<Tuple<int, int, int>, SimVariable> Variables = new Dictionary<Tuple<int, int, int>, SimVariable>();
        public Dictionary<Tuple<int, int>, SimTable> Tables = new Dictionary<Tuple<int, int>, SimTable>();
        public Dictionary<int, int> ObjectVersions = new Dictionary<int, int>();
        public List<SimFault> ActiveFaults = new List<SimFault>();
        public List<SimFault> FaultHistory = new List<SimFault>();
        public int FaultHistoryModule = 9;
        public int FaultHistoryTable = 30;
        public uint[] ProcessData = new uint[16];
        public Dictionary<byte, byte[]> Memory = new Dictionary<byte, byte[]>();
        /// <summary>Layout of the Micro memory image, when the data file has one.</summary>
        public MicroImageLayout MicroLayout;
        public SimDataLogger DataLogger = new SimDataLogger();
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Open tool interface handles and when each was last used.</summary>
        public Dictionary<byte, DateTime> ToolHandles = new Dictionary<byte, DateTime>();

        /// <summary>A tool interface handle unused for this long is closed by the drive.</summary>
        public int ToolTimeoutMs = 5000;

        /// <summary>True (and the handle's time renewed) while the handle is open and in time.</summary>
        public bool UseToolHandle(byte handle)
        {
            DateTime last;
            if (!ToolHandles.TryGetValue(handle, out last))
            {
                return false;
            }
            if ((DateTime.UtcNow - last).TotalMilliseconds > ToolTimeoutMs)
            {
                ToolHandles.Remove(handle);
                return false;
            }
            ToolHandles[handle] = DateTime.UtcNow;
            return true;
        }

        private static readonly IECTypeConverter s_converter = new IECTypeConverter();

        public static Tuple<int, int, int> Key(int module, int table, int row)
        {
            return Tuple.Create(module, table, row);
        }

        public SimVariable FindVariable(int module, int table, int row)
        {
            SimVariable variable;
            Variables.TryGetValue(Key(module, table, row), out variable);
            return variable;
        }

        public SimTable FindTable(int module, int table)
        {
            SimTable result;
            Tables.TryGetValue(Tuple.Create(module, table), out result);
            return result;
        }

        /// <summary>A parameter or variable: the stored value, else the row of its table with a
        /// Type and a Value column (a constant).</summary>
        public bool TryGetValue(int module, int table, int row, out int type, out byte[] value)
        {
            SimVariable variable = FindVariable(module, table, row);
            if (variable != null)
            {
                type = variable.Type;
                value = variable.Value;
                return true;
            }
            type = 0;
            value = null;
            SimTable simTable = FindTable(module, table);
            if (simTable == null || row < 1 || row > simTable.Rows.Count)
            {
                return false;
            }
            int typeColumn = simTable.ColumnIndex("Type");
            int valueColumn = simTable.ColumnIndex("Value");
            if (typeColumn < 0 || valueColumn < 0)
            {
                return false;
            }
            string[] cells = simTable.Rows[row - 1];
            if (!int.TryParse(cells[typeColumn], out type) || !s_converter.ConvertToType(cells[valueColumn], type, ref value))
            {
                return false;
            }
            return true;
        }

        /// <summary>Stores a value written to an address (little-endian) and applies what writing
        /// it does. False if the address is unknown or read-only.</summary>
        internal byte SetValue(int module, int table, int row, byte[] value)
        {
            SimVariable variable = FindVariable(module, table, row);
            if (variable == null)
            {
                int type;
                byte[] current;
                if (!TryGetValue(module, table, row, out type, out current))
                {
                    return EMI.EMIResult.NotFound;
                }
                variable = new SimVariable { Module = module, Table = table, Row = row, Type = type, Value = current };
                Variables[Key(module, table, row)] = variable;
            }
            if (variable.ReadOnly)
            {
                return EMI.EMIResult.ReadOnly;
            }
            int size = s_converter.GetIECSize(variable.Type);
            byte[] stored = new byte[size > 0 ? size : value.Length];
            Array.Copy(value, stored, Math.Min(stored.Length, value.Length));
            string check = null;
            if (size > 0 && !s_converter.IsStringType(variable.Type) && !s_converter.ConvertToType(stored, variable.Type, ref check))
            {
                return EMI.EMIResult.OutOfLimits;
            }
            variable.Value = stored;
            UpdateTableValue(module, table, row, stored, variable.Type);
            if (module == IDModule)
            {
                OnVariableWritten(table, stored);
            }
            return EMI.EMIResult.OK;
        }

        private void UpdateTableValue(int module, int table, int row, byte[] value, int type)
        {
            SimTable simTable = FindTable(module, table);
            if (simTable == null || row < 1 || row > simTable.Rows.Count)
            {
                return;
            }
            int valueColumn = simTable.ColumnIndex("Value");
            string text = null;
            if (valueColumn >= 0 && s_converter.ConvertToType(value, type, ref text))
            {
                simTable.Rows[row - 1][valueColumn] = text;
            }
        }

        /// <summary>Writing 1 to the reset variables clears the active faults or the history.</summary>
        private void OnVariableWritten(int id, byte[] value)
        {
            bool set = value.Any(b => b != 0);
            if (id == VarResetActiveFaults && set)
            {
                ActiveFaults.Clear();
            }
            else if (id == VarResetFaultHistory && set)
            {
                FaultHistory.Clear();
            }
        }

        /// <summary>Variable by ID, with the ones the drive computes.</summary>
        public bool TryGetVariableByID(int id, out int type, out byte[] value)
        {
            if (id == VarActiveFault)
            {
                type = (int)IECDataTypes.UINT16;
                value = BitConverter.GetBytes((ushort)(ActiveFaults.Count > 0 ? ActiveFaults[0].Code : 0));
                return true;
            }
            return TryGetValue(IDModule, id, 0, out type, out value);
        }

        /// <summary>Writing process data: the control word's bit 0 runs the motor at the speed
        /// reference (percent × 10000, as the operating bar writes it; the actual speed is given
        /// in percent × 100 to fit its 16 bits); status bit 0 tells it runs, bit 3 that a fault is active.</summary>
        public void WriteProcessData(int index, byte[] data)
        {
            for (int i = 0; i + 3 < data.Length && index + i / 4 < ProcessData.Length; i += 4)
            {
                ProcessData[index + i / 4] = (uint)((data[i] << 24) | (data[i + 1] << 16) | (data[i + 2] << 8) | data[i + 3]);
            }
            UpdateProcess();
        }

        public void UpdateProcess()
        {
            bool run = (ProcessData[PDControl] & 0x1) != 0 && ActiveFaults.Count == 0;
            ProcessData[PDActualSpeed] = run ? ProcessData[PDSpeedReference] / 100 & 0xFFFF : 0;
            uint status = ProcessData[PDStatus] & ~0x9u;
            if (run) status |= 0x1;
            if (ActiveFaults.Count > 0) status |= 0x8;
            ProcessData[PDStatus] = status;
        }

        public byte[] ReadProcessData(int index, int count)
        {
            UpdateProcess();
            byte[] data = new byte[count * 4];
            for (int i = 0; i < count && index + i < ProcessData.Length; i++)
            {
                uint word = ProcessData[index + i];
                data[i * 4] = (byte)(word >> 24);
                data[i * 4 + 1] = (byte)(word >> 16);
                data[i * 4 + 2] = (byte)(word >> 8);
                data[i * 4 + 3] = (byte)word;
            }
            return data;
        }

        /// <summary>The fault history as a table at FaultHistoryModule/FaultHistoryTable, of the
        /// faults whose code bit is set in the masks (bit n of mask1 for codes 0-31, of mask2 for 32-63;
        /// higher codes always pass).</summary>
        public void BuildFaultHistoryTable(uint mask1, uint mask2)
        {
            SimTable table = new SimTable { Module = FaultHistoryModule, Table = FaultHistoryTable };
            table.Columns.Add(new SimColumn { Name = "Code", Type = (int)IECDataTypes.UINT8, Size = 1 });
            table.Columns.Add(new SimColumn { Name = "SubCode", Type = (int)IECDataTypes.UINT16, Size = 2 });
            table.Columns.Add(new SimColumn { Name = "Counter", Type = (int)IECDataTypes.UINT8, Size = 1 });
            table.Columns.Add(new SimColumn { Name = "Time", Type = (int)IECDataTypes.DATE_AND_TIME, Size = 4 });
            table.Columns.Add(new SimColumn { Name = "Text", Type = IECTypeConverter.ExplicitStringBase + 30, Size = 30 });
            foreach (SimFault fault in FaultHistory)
            {
                bool selected = fault.Code < 32 ? (mask1 & (1u << fault.Code)) != 0
                    : fault.Code < 64 ? (mask2 & (1u << (fault.Code - 32))) != 0 : true;
                if (selected)
                {
                    table.Rows.Add(new[]
                    {
                        fault.Code.ToString(CultureInfo.InvariantCulture),
                        fault.Subcode.ToString(CultureInfo.InvariantCulture),
                        fault.Counter.ToString(CultureInfo.InvariantCulture),
                        fault.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        fault.Text
                    });
                }
            }
            Tables[Tuple.Create(table.Module, table.Table)] = table;
        }

        public byte[] MemoryOf(byte memoryType)
        {
            byte[] memory;
            if (!Memory.TryGetValue(memoryType, out memory))
            {
                memory = new byte[0x10000];
                Memory[memoryType] = memory;
            }
            return memory;
        }

        /// <summary>Raises a fault: it becomes active and enters the history.</summary>
        public void RaiseFault(SimFault fault)
        {
            ActiveFaults.Add(fault);
            FaultHistory.Insert(0, fault.Clone());
            UpdateProcess();
        }
    }
}
