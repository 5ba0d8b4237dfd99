// Stand-in for the maker's communication framework: namespace EMI, the external message
// interface that drive tools use over a channel (tool interface, variables, parameters, tables,
// faults, process data, memory image, data logger) and FileActions (files on the drive).
using System;
using System.Collections.Generic;
using CommInterfaces;
using CommUtils;

namespace EMI
{
    public partial class ExternalMessageInterface
    {
        public enum EMIErrorType
        {
            Info,
            Warning,
            Error
        }

        public delegate void EMIErrorEventHandler(object o, string message, EMIErrorType type);

        public event EMIErrorEventHandler ErrorReceivedEvent;

        /// <summary>Answer timeout used when none is given, in milliseconds.</summary>
        public const int DefaultTimeoutMs = 2000;

        protected readonly ICommunication m_comm;
        private readonly int m_timeoutMs;

        public ExternalMessageInterface(ICommunication comm) : this(comm, DefaultTimeoutMs)
        {
        }

        public ExternalMessageInterface(ICommunication comm, int timeoutMs)
        {
            m_comm = comm;
            m_timeoutMs = timeoutMs;
        }

        /// <summary>Answer timeout of one request, in milliseconds.</summary>
        public int TimeoutMs
        {
            get { return m_timeoutMs; }
        }

        /// <summary>Identification structure of a device: the device number, then the structure.</summary>
        public bool GetIdentification(byte device, out List<byte> data)
        {
            data = null;
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetIdentification, new WireWriter().Byte(device), out answer, out status))
            {
                return false;
            }
            data = new List<byte> { device };
            data.AddRange(answer.Rest());
            return true;
        }

        /// <summary>Sends one request and checks the answer's result code. A channel that does
        /// not answer within the timeout gives false and an error report.</summary>
        internal bool Request(EMIService service, WireWriter arguments, out WireReader answer, out byte status)
        {
            answer = null;
            status = 0;
            if (m_comm == null)
            {
                ReportError("No communication channel.", EMIErrorType.Error);
                return false;
            }
            byte[] body = arguments.ToArray();
            byte[] request = new byte[body.Length + 1];
            request[0] = (byte)service;
            Array.Copy(body, 0, request, 1, body.Length);
            global::HMI.HMIMessage outMessage = new global::HMI.HMIMessage { Object = EMIObject.Number, DataField = request };
            global::HMI.HMIMessage inMessage = new global::HMI.HMIMessage();
            int result;
            try
            {
                result = m_comm.SendReceive(EMIObject.Number, outMessage, inMessage, m_timeoutMs);
            }
            catch (Exception ex)
            {
                ReportError(service + ": " + ex.Message, EMIErrorType.Error);
                return false;
            }
            if (result < 0 || inMessage.DataField == null || inMessage.DataField.Length == 0)
            {
                status = EMIResult.Timeout;
                ReportError(service + ": no answer from the drive (" + result + ").", EMIErrorType.Error);
                return false;
            }
            status = inMessage.DataField[0];
            if (status != EMIResult.OK)
            {
                ReportError(service + ": the drive answered with code 0x" + status.ToString("X2") + ".", EMIErrorType.Warning);
                return false;
            }
            answer = new WireReader(inMessage.DataField, 1);
            return true;
        }

        private bool ReadList(EMIService service, WireWriter arguments, ref List<byte> data)
        {
            WireReader answer;
            byte status;
            if (!Request(service, arguments, out answer, out status))
            {
                return false;
            }
            data = new List<byte>(answer.Rest());
            return true;
        }

        public ICommunication Communication
        {
            get { return m_comm; }
        }

        #region tool interface

        public bool OpenTool(ref byte handle, ref byte status)
        {
            WireReader answer;
            if (!Request(EMIService.OpenTool, new WireWriter(), out answer, out status))
            {
                return false;
            }
            handle = answer.Byte();
            return true;
        }
        public bool CloseTool(byte handle, ref byte status)
        {
            WireReader answer;
            return Request(EMIService.CloseTool, new WireWriter().Byte(handle), out answer, out status);
        }

        #endregion

        #region variables

        /// <summary>Reads a variable by its ID; data comes big-endian, as the drive holds it.</summary>
        public bool ReadVariable(byte module, ushort index, byte row, ref byte IECType, ref byte[] data)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.ReadVariable, new WireWriter().Byte(module).UInt16(index).Byte(row), out answer, out status))
            {
                return false;
            }
            IECType = answer.Byte();
            data = answer.Block();
            return true;
        }
        /// <summary>Reads a system variable; data comes big-endian.</summary>
        public bool ReadSystemVariable(ushort index, ref byte IECType, ref byte[] data)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.ReadSystemVariable, new WireWriter().UInt16(index), out answer, out status))
            {
                return false;
            }
            IECType = answer.Byte();
            data = answer.Block();
            return true;
        }
        /// <summary>Writes a variable by its ID; data goes big-endian.</summary>
        public bool WriteVariable(byte writeCommand, ushort index, byte[] data)
        {
            WireReader answer;
            byte status;
            return Request(EMIService.WriteVariable, new WireWriter().Byte(writeCommand).UInt16(index).Block(data), out answer, out status);
        }
        public bool WriteVariableWithResponse(byte writeCommand, ushort index, byte[] data, ref byte status)
        {
            WireReader answer;
            return Request(EMIService.WriteVariableWithResponse, new WireWriter().Byte(writeCommand).UInt16(index).Block(data), out answer, out status);
        }

        #endregion

        #region faults, process data, speed

        /// <summary>Active fault record at index (1-based): the index of the record found, then the
        /// record; an index byte lower than the one asked for means there are no more.</summary>
        public bool GetActiveFault(byte index, ref List<byte> data)
        {
            return ReadList(EMIService.GetActiveFault, new WireWriter().Byte(index), ref data);
        }
        public bool GetHistoryFault(byte index, ref List<byte> data)
        {
            return ReadList(EMIService.GetHistoryFault, new WireWriter().Byte(index), ref data);
        }
        public bool ClearFaultHistory(byte handle, ref byte status)
        {
            WireReader answer;
            return Request(EMIService.ClearFaultHistory, new WireWriter().Byte(handle), out answer, out status);
        }
        /// <summary>Has the drive fill its fault history table with the faults the masks select and
        /// tells where the table is.</summary>
        public bool UpdateFaultHistory(byte handle, uint mask1, uint mask2, ref byte status, ref ushort module, ref ushort table)
        {
            WireReader answer;
            if (!Request(EMIService.UpdateFaultHistory, new WireWriter().Byte(handle).UInt32(mask1).UInt32(mask2), out answer, out status))
            {
                return false;
            }
            module = (ushort)answer.UInt16();
            table = (ushort)answer.UInt16();
            return true;
        }
        /// <summary>Reads count 32-bit process data words from word index on.</summary>
        public bool ReadPD(byte handle, byte index, byte count, ref byte[] data, ref byte status)
        {
            WireReader answer;
            if (!Request(EMIService.ReadPD, new WireWriter().Byte(handle).Byte(index).Byte(count), out answer, out status))
            {
                return false;
            }
            data = answer.Rest();
            return true;
        }
        public bool WritePD(byte handle, byte index, byte count, byte[] data, ref byte status)
        {
            WireReader answer;
            return Request(EMIService.WritePD, new WireWriter().Byte(handle).Byte(index).Byte(count).Block(data), out answer, out status);
        }
        public bool WriteFWCommand(byte command, IList<byte> data)
        {
            WireReader answer;
            byte status;
            byte[] bytes = data == null ? new byte[0] : new List<byte>(data).ToArray();
            return Request(EMIService.WriteFWCommand, new WireWriter().Byte(command).Block(bytes), out answer, out status);
        }
        public bool ReadSCActualSpeed(out ushort speed)
        {
            WireReader answer;
            byte status;
            speed = 0;
            if (!Request(EMIService.ReadSCActualSpeed, new WireWriter(), out answer, out status))
            {
                return false;
            }
            speed = (ushort)answer.UInt16();
            return true;
        }

        #endregion

        #region memory image

        public bool ReadMemoryImage(uint address, byte length, byte memoryType, out byte[] data)
        {
            WireReader answer;
            byte status;
            data = null;
            if (!Request(EMIService.ReadMemoryImage, new WireWriter().UInt32(address).Byte(length).Byte(memoryType), out answer, out status))
            {
                return false;
            }
            data = answer.Rest();
            return true;
        }
        public bool WriteMemoryImage(uint address, byte memoryType, byte[] data)
        {
            WireReader answer;
            byte status;
            return Request(EMIService.WriteMemoryImage, new WireWriter().UInt32(address).Byte(memoryType).Block(data), out answer, out status);
        }

        #endregion

        protected void ReportError(string message, EMIErrorType type)
        {
            EMIErrorEventHandler handler = ErrorReceivedEvent;
            if (handler != null)
            {
                handler(this, message, type);
            }
        }
    }

    public partial class ExternalMessageInterface2 : ExternalMessageInterface
    {
        private readonly IECTypeConverter m_converter = new IECTypeConverter();

        public ExternalMessageInterface2(ICommunication comm) : base(comm)
        {
        }

        public ExternalMessageInterface2(ICommunication comm, int timeoutMs) : base(comm, timeoutMs)
        {
        }

        #region variables by address and name

        private static WireWriter Address(WireWriter writer, clsMtr mtr)
        {
            return writer.UInt16(mtr.m_Module & 0xFFFF).UInt16(mtr.m_Table & 0xFFFF).UInt16(mtr.m_Row & 0xFFFF);
        }

        /// <summary>Values of variables and parameters by address, little-endian. An address the
        /// drive does not know comes back with type 0 and no bytes.</summary>
        public bool GetVariables(List<clsMtr> mtrs, ref List<IECDataTypes> types, ref List<byte[]> values)
        {
            WireWriter request = new WireWriter().UInt16(mtrs.Count);
            foreach (clsMtr mtr in mtrs)
            {
                Address(request, mtr);
            }
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetVariables, request, out answer, out status))
            {
                return false;
            }
            types = new List<IECDataTypes>();
            values = new List<byte[]>();
            for (int i = 0; i < mtrs.Count; i++)
            {
                types.Add((IECDataTypes)answer.UInt16());
                values.Add(answer.Block());
            }
            return true;
        }

        /// <summary>Writes values given as text, each converted to the type the drive reports.</summary>
        public bool SetVariablesAsString(List<clsMtr> mtrs, List<string> values)
        {
            List<IECDataTypes> types = null;
            List<byte[]> current = null;
            if (mtrs.Count != values.Count || !GetVariables(mtrs, ref types, ref current))
            {
                return false;
            }
            WireWriter request = new WireWriter().UInt16(mtrs.Count);
            for (int i = 0; i < mtrs.Count; i++)
            {
                byte[] data = null;
                if (types[i] == 0 || !m_converter.ConvertToType(values[i], (int)types[i], ref data))
                {
                    ReportError("Value '" + values[i] + "' does not fit variable " + mtrs[i] + ".", EMIErrorType.Warning);
                    return false;
                }
                Address(request, mtrs[i]).Block(data);
            }
            WireReader answer;
            byte status;
            return Request(EMIService.SetVariables, request, out answer, out status);
        }

        /// <summary>Adds the addresses of the named variables to mtrs; true when every name was found.</summary>
        public bool GetVariableMtrs(List<string> names, ref List<clsMtr> mtrs)
        {
            return GetVariableMtrs(names, null, null, ref mtrs);
        }

        /// <summary>As above, each name looked up in the module (and table) at its position, when given.</summary>
        public bool GetVariableMtrs(List<string> names, List<int> modules, List<int> tables, ref List<clsMtr> mtrs)
        {
            WireWriter request = new WireWriter().UInt16(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                int module = modules != null && i < modules.Count ? modules[i] : 0xFFFF;
                int table = tables != null && i < tables.Count ? tables[i] : 0xFFFF;
                request.Text(names[i]).UInt16(module).UInt16(table);
            }
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetVariableMtrs, request, out answer, out status))
            {
                return false;
            }
            if (mtrs == null)
            {
                mtrs = new List<clsMtr>();
            }
            bool all = true;
            for (int i = 0; i < names.Count; i++)
            {
                bool found = answer.Byte() != 0;
                clsMtr mtr = new clsMtr((short)answer.UInt16(), (short)answer.UInt16(), (short)answer.UInt16());
                if (found)
                {
                    mtrs.Add(mtr.m_Module == clsMtr.IDModule && mtr.m_Row == 0 ? new clsID(mtr.m_Table) : mtr);
                }
                all &= found;
            }
            return all;
        }

        #endregion

        #region parameters and tables

        private static WireWriter Cell(int userID, int module, int table, int row)
        {
            return new WireWriter().UInt16(userID).UInt16(module).UInt16(table).UInt16(row);
        }

        /// <summary>Value of a parameter, little-endian.</summary>
        public bool GetParameterValue(int userID, int module, int table, int row, int size, ref byte[] value)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetParameterValue, Cell(userID, module, table, row).UInt16(size), out answer, out status))
            {
                return false;
            }
            value = answer.Block();
            return true;
        }

        /// <summary>Writes a parameter value given little-endian; status is the drive's result code.</summary>
        public bool SetParameterValue(int userID, int module, int table, int row, int size, byte[] value, ref byte status)
        {
            byte[] data = new byte[size];
            Array.Copy(value, data, Math.Min(size, value.Length));
            WireReader answer;
            return Request(EMIService.SetParameterValue, Cell(userID, module, table, row).Block(data), out answer, out status);
        }

        public bool GetRowCount(int userID, int module, int table, ref int rowCount)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetRowCount, Cell(userID, module, table, 0), out answer, out status))
            {
                return false;
            }
            rowCount = answer.UInt16();
            return true;
        }

        /// <summary>A cell as text. Row 0 holds the column names: column "n" is the name of the
        /// n-th column and "1000+n" its type code.</summary>
        public bool GetCellAsString(int userID, int module, int table, int row, string column, ref string value)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetCellAsString, Cell(userID, module, table, row).Text(column), out answer, out status))
            {
                return false;
            }
            value = answer.Text();
            return true;
        }

        /// <summary>Column descriptions from firstColumn (1-based) on: number of columns in this
        /// answer and in the table (2 bytes each), then per column its name, a zero byte, type and
        /// size (2 bytes each). No bytes when the table has no columns.</summary>
        public bool GetColumnInfo(int userID, int module, int table, int firstColumn, int count, ref byte[] data)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetColumnInfo, Cell(userID, module, table, 0).UInt16(firstColumn).UInt16(count), out answer, out status))
            {
                return false;
            }
            data = answer.Rest();
            return true;
        }

        /// <summary>One row: its cells one after the other, each little-endian in its column's size.</summary>
        public bool GetRow(int userID, int module, int table, int row, ref byte[] data)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetRow, Cell(userID, module, table, row), out answer, out status))
            {
                return false;
            }
            data = answer.Rest();
            return true;
        }

        /// <summary>Columns of the rows from firstRow on: per column its byte size per row and
        /// the cells of the rows that fit in one answer.</summary>
        public bool ReadColumn(int userID, int module, int table, int firstRow, ushort extraBytes, List<int> columns, ref IList<int> byteSizes, ref IList<IList<byte>> values)
        {
            WireWriter request = Cell(userID, module, table, firstRow).UInt16(extraBytes).UInt16(columns.Count);
            foreach (int column in columns)
            {
                request.UInt16(column);
            }
            WireReader answer;
            byte status;
            if (!Request(EMIService.ReadColumn, request, out answer, out status))
            {
                return false;
            }
            byteSizes = new List<int>();
            values = new List<IList<byte>>();
            int count = answer.UInt16();
            for (int i = 0; i < count; i++)
            {
                byteSizes.Add(answer.UInt16());
                values.Add(new List<byte>(answer.Block()));
            }
            return true;
        }

        /// <summary>Version of a drive object; 0 when it cannot be read.</summary>
        public int GetObjectVersion(int objectNumber)
        {
            WireReader answer;
            byte status;
            if (!Request(EMIService.GetObjectVersion, new WireWriter().UInt16(objectNumber), out answer, out status))
            {
                return 0;
            }
            return answer.UInt16();
        }

        #endregion

        #region data logger

        public bool DataLogger_OpenConnection(byte number, ref byte status, ref byte handle)
        {
            WireReader answer;
            if (!Request(EMIService.DataLoggerOpen, new WireWriter().Byte(number), out answer, out status))
            {
                return false;
            }
            handle = answer.Byte();
            return true;
        }

        public bool DataLogger_CloseConnection(ref byte status, byte handle)
        {
            WireReader answer;
            return Request(EMIService.DataLoggerClose, new WireWriter().Byte(handle), out answer, out status);
        }

        public bool DataLogger_GetVersion(out byte version, out byte revision)
        {
            version = 0;
            revision = 0;
            WireReader answer;
            byte status;
            if (!Request(EMIService.DataLoggerGetVersion, new WireWriter(), out answer, out status))
            {
                return false;
            }
            version = answer.Byte();
            revision = answer.Byte();
            return true;
        }

        /// <summary>Path on the drive: 1 current settings, 2 user settings, 3 latest log file.</summary>
        public bool DataLogger_GetPath(byte handle, byte pathType, ref byte status, ref string path)
        {
            WireReader answer;
            if (!Request(EMIService.DataLoggerGetPath, new WireWriter().Byte(handle).Byte(pathType), out answer, out status))
            {
                return false;
            }
            path = answer.Text();
            return true;
        }

        /// <summary>Status of the logger, big-endian: 1 status word, 2 status word and signal
        /// values, 3 interval and multiple, 4 file counters, 5 buffer time.</summary>
        public bool DataLogger_GetStatusInfo(byte handle, byte infoType, byte parameter, out byte status, out byte[] data)
        {
            data = null;
            WireReader answer;
            if (!Request(EMIService.DataLoggerGetStatusInfo, new WireWriter().Byte(handle).Byte(infoType).Byte(parameter), out answer, out status))
            {
                return false;
            }
            data = answer.Rest();
            return true;
        }

        /// <summary>Control command: 1 default settings, 2 stop, 3 start, 4 delete files, 5 reset
        /// settings, 6 force trigger, 7 lock log file n, 8 release log file n.</summary>
        public bool DataLogger_SendControlCommand(byte handle, byte command, byte parameter, ref byte status)
        {
            WireReader answer;
            return Request(EMIService.DataLoggerControl, new WireWriter().Byte(handle).Byte(command).Byte(parameter), out answer, out status);
        }

        #endregion

        #region files

        /// <summary>Bytes of a file per request.</summary>
        internal int FileChunkSize
        {
            get { return (int)Math.Max(256u, Math.Min(4096u, m_comm == null ? 256u : m_comm.MaxMessageDataSize)); }
        }

        #endregion
    }

    /// <summary>Files on the drive, read and written through the message interface in chunks.</summary>
    public partial class FileActions
    {
        private readonly ExternalMessageInterface2 m_emi;

        public FileActions(ExternalMessageInterface2 emi)
        {
            m_emi = emi;
        }

        public bool GetFile(string path, out byte[] data)
        {
            data = null;
            List<byte> content = new List<byte>();
            uint total = 0;
            do
            {
                WireReader answer;
                byte status;
                if (!m_emi.Request(EMIService.FileRead, new WireWriter().Text(path).UInt32((uint)content.Count).UInt16(m_emi.FileChunkSize), out answer, out status))
                {
                    return false;
                }
                total = answer.UInt32();
                byte[] chunk = answer.Block();
                if (chunk.Length == 0 && content.Count < total)
                {
                    return false;
                }
                content.AddRange(chunk);
            }
            while (content.Count < total);
            data = content.ToArray();
            return true;
        }

        public bool SendFile(string path, byte[] data)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(m_emi.FileChunkSize, data.Length - offset);
                byte[] chunk = new byte[length];
                Array.Copy(data, offset, chunk, 0, length);
                WireReader answer;
                byte status;
                if (!m_emi.Request(EMIService.FileWrite, new WireWriter().Text(path).UInt32((uint)offset).UInt32((uint)data.Length).Block(chunk), out answer, out status))
                {
                    return false;
                }
                offset += length;
            }
            while (offset < data.Length);
            return true;
        }

        /// <summary>Names of the entries of a directory on the drive.</summary>
        public bool GetDirList(string path, ref List<string> entries)
        {
            WireReader answer;
            byte status;
            if (!m_emi.Request(EMIService.FileDirList, new WireWriter().Text(path), out answer, out status))
            {
                return false;
            }
            if (entries == null)
            {
                entries = new List<string>();
            }
            int count = answer.UInt16();
            for (int i = 0; i < count; i++)
            {
                entries.Add(answer.Text());
            }
            return true;
        }

        public bool DeleteFile(string path)
        {
            WireReader answer;
            byte status;
            return m_emi.Request(EMIService.FileDelete, new WireWriter().Text(path), out answer, out status);
        }
    }

    /// <summary>The calling forms that differ from the members above only in ref/out.</summary>
    public static partial class EMICallForms
    {
        public static bool GetFile(this FileActions files, string path, ref byte[] data)
        {
            return files.GetFile(path, out data);
        }

        public static bool GetVariables(this ExternalMessageInterface2 emi, List<clsMtr> mtrs, out List<IECDataTypes> types, out List<byte[]> values)
        {
            types = null;
            values = null;
            return emi.GetVariables(mtrs, ref types, ref values);
        }

        public static bool GetVariableMtrs(this ExternalMessageInterface2 emi, List<string> names, out List<clsMtr> mtrs)
        {
            mtrs = new List<clsMtr>();
            return emi.GetVariableMtrs(names, ref mtrs);
        }
    }
}

namespace PELDEBEX.EMI
{
    /// <summary>The message interface under its other namespace name: it converts both ways to
    /// EMI.ExternalMessageInterface2 and stands for the same object.</summary>
    public partial class ExternalMessageInterface2
    {
        private readonly global::EMI.ExternalMessageInterface2 m_inner;

        public ExternalMessageInterface2(global::EMI.ExternalMessageInterface2 inner)
        {
            m_inner = inner;
        }

        public global::EMI.ExternalMessageInterface2 Inner
        {
            get { return m_inner; }
        }

        public static implicit operator global::EMI.ExternalMessageInterface2(ExternalMessageInterface2 emi)
        {
            return emi == null ? null : emi.m_inner;
        }

        public static implicit operator ExternalMessageInterface2(global::EMI.ExternalMessageInterface2 emi)
        {
            return emi == null ? null : new ExternalMessageInterface2(emi);
        }
    }
}
