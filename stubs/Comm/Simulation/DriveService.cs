// Stand-in for a drive: answers the EMI requests that reach the simulated drive, from and into its
// DriveImage.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CommUtils;
using EMI;

namespace DriveSimulation
{
    public partial class DriveService
    {
        private readonly DriveImage m_image;
        private readonly IECTypeConverter m_converter = new IECTypeConverter();
        private byte m_nextHandle = 1;

        public DriveService(DriveImage image)
        {
            m_image = image;
        }

        public DriveImage Image
        {
            get { return m_image; }
        }

        /// <summary>The answer to one request: a result code, then the payload.</summary>
        public byte[] Handle(byte[] request)
        {
            lock (m_image.Sync)
            {
                WireWriter answer = new WireWriter();
                byte result;
                try
                {
                    if (request == null || request.Length == 0)
                    {
                        return new[] { EMIResult.BadRequest };
                    }
                    WireReader args = new WireReader(request, 1);
                    WireWriter payload = new WireWriter();
                    result = Dispatch((EMIService)request[0], args, payload);
                    answer.Byte(result);
                    if (result == EMIResult.OK)
                    {
                        answer.Bytes(payload.ToArray());
                    }
                }
                catch (FormatException)
                {
                    return new[] { EMIResult.BadRequest };
                }
                return answer.ToArray();
            }
        }

        private byte Dispatch(EMIService service, WireReader a, WireWriter p)
        {
            switch (service)
            {
                case EMIService.OpenTool:
                    {
                        byte handle = m_nextHandle++;
                        if (m_nextHandle == 0)
                        {
                            m_nextHandle = 1;
                        }
                        m_image.ToolHandles[handle] = DateTime.UtcNow;
                        p.Byte(handle);
                        return EMIResult.OK;
                    }
                case EMIService.CloseTool:
                    {
                        byte handle = a.Byte();
                        bool open = m_image.UseToolHandle(handle);
                        m_image.ToolHandles.Remove(handle);
                        return open ? EMIResult.OK : EMIResult.HandleNotFound;
                    }
                case EMIService.ReadVariable:
                    {
                        a.Byte();
                        int id = a.UInt16();
                        int type;
                        byte[] value;
                        if (!m_image.TryGetVariableByID(id, out type, out value))
                        {
                            return EMIResult.NotFound;
                        }
                        p.Byte(ByteType(type)).Block(BigEndian(value, type));
                        return EMIResult.OK;
                    }
                case EMIService.ReadSystemVariable:
                    {
                        int type;
                        byte[] value;
                        if (!m_image.TryGetValue(DriveImage.SystemModule, a.UInt16(), 0, out type, out value))
                        {
                            return EMIResult.NotFound;
                        }
                        p.Byte(ByteType(type)).Block(BigEndian(value, type));
                        return EMIResult.OK;
                    }
                case EMIService.WriteVariable:
                case EMIService.WriteVariableWithResponse:
                    {
                        a.Byte();
                        int id = a.UInt16();
                        byte[] data = a.Block();
                        SimVariable variable = m_image.FindVariable(DriveImage.IDModule, id, 0);
                        int type = variable != null ? variable.Type : 0;
                        return m_image.SetValue(DriveImage.IDModule, id, 0, BigEndian(data, type));
                    }
                case EMIService.GetVariables:
                    {
                        int count = a.UInt16();
                        for (int i = 0; i < count; i++)
                        {
                            int module = (short)a.UInt16(), table = (short)a.UInt16(), row = (short)a.UInt16();
                            int type;
                            byte[] value;
                            bool found = module == DriveImage.IDModule && row == 0
                                ? m_image.TryGetVariableByID(table, out type, out value)
                                : m_image.TryGetValue(module, table, row, out type, out value);
                            if (found)
                            {
                                p.UInt16(type).Block(value);
                            }
                            else
                            {
                                p.UInt16(0).Block(new byte[0]);
                            }
                        }
                        return EMIResult.OK;
                    }
                case EMIService.SetVariables:
                    {
                        int count = a.UInt16();
                        byte result = EMIResult.OK;
                        for (int i = 0; i < count; i++)
                        {
                            int module = (short)a.UInt16(), table = (short)a.UInt16(), row = (short)a.UInt16();
                            byte one = m_image.SetValue(module, table, row, a.Block());
                            if (one != EMIResult.OK)
                            {
                                result = one;
                            }
                        }
                        return result;
                    }
                case EMIService.GetVariableMtrs:
                    {
                        int count = a.UInt16();
                        for (int i = 0; i < count; i++)
                        {
                            string name = a.Text();
                            int module = a.UInt16(), table = a.UInt16();
                            SimVariable variable = m_image.Variables.Values.FirstOrDefault(v =>
                                string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)
                                && (module == 0xFFFF || v.Module == module) && (table == 0xFFFF || v.Table == table));
                            p.Byte(variable != null ? 1 : 0);
                            p.UInt16(variable != null ? variable.Module : 0).UInt16(variable != null ? variable.Table : 0).UInt16(variable != null ? variable.Row : 0);
                        }
                        return EMIResult.OK;
                    }
                case EMIService.GetParameterValue:
                    {
                        a.UInt16();
                        int module = (short)a.UInt16(), table = a.UInt16(), row = a.UInt16();
                        ParameterByID(ref module, ref table, ref row);
                        int type;
                        byte[] value;
                        if (!m_image.TryGetValue(module, table, row, out type, out value))
                        {
                            return EMIResult.NotFound;
                        }
                        p.Block(value);
                        return EMIResult.OK;
                    }
                case EMIService.SetParameterValue:
                    {
                        a.UInt16();
                        int module = (short)a.UInt16(), table = a.UInt16(), row = a.UInt16();
                        ParameterByID(ref module, ref table, ref row);
                        return m_image.SetValue(module, table, row, a.Block());
                    }
                case EMIService.GetRowCount:
                    {
                        int unusedRow;
                        SimTable table = TableOf(a, out unusedRow);
                        p.UInt16(table == null ? 0 : table.Rows.Count);
                        return EMIResult.OK;
                    }
                case EMIService.GetCellAsString:
                    return GetCell(a, p);
                case EMIService.GetColumnInfo:
                    {
                        int unusedRow;
                        SimTable table = TableOf(a, out unusedRow);
                        int first = a.UInt16(), count = a.UInt16();
                        if (table == null || table.Columns.Count == 0)
                        {
                            return EMIResult.OK;
                        }
                        List<SimColumn> columns = table.Columns.Skip(Math.Max(0, first - 1)).Take(count).ToList();
                        p.UInt16(columns.Count).UInt16(table.Columns.Count);
                        foreach (SimColumn column in columns)
                        {
                            p.Bytes(Encoding.ASCII.GetBytes(column.Name)).Byte(0).UInt16(column.Type).UInt16(column.Size);
                        }
                        return EMIResult.OK;
                    }
                case EMIService.GetRow:
                    {
                        int row;
                        SimTable table = TableOf(a, out row);
                        if (table == null || row < 1 || row > table.Rows.Count)
                        {
                            return EMIResult.NotFound;
                        }
                        for (int c = 0; c < table.Columns.Count; c++)
                        {
                            p.Bytes(CellBytes(table, row, c));
                        }
                        return EMIResult.OK;
                    }
                case EMIService.ReadColumn:
                    {
                        int firstRow;
                        SimTable table = TableOf(a, out firstRow);
                        a.UInt16();
                        int count = a.UInt16();
                        if (table == null)
                        {
                            return EMIResult.NotFound;
                        }
                        p.UInt16(count);
                        for (int i = 0; i < count; i++)
                        {
                            int column = a.UInt16() - 1;
                            if (column < 0 || column >= table.Columns.Count)
                            {
                                return EMIResult.NotFound;
                            }
                            WireWriter cells = new WireWriter();
                            for (int row = Math.Max(1, firstRow); row <= table.Rows.Count; row++)
                            {
                                cells.Bytes(CellBytes(table, row, column));
                            }
                            p.UInt16(table.Columns[column].Size).Block(cells.ToArray());
                        }
                        return EMIResult.OK;
                    }
                case EMIService.GetObjectVersion:
                    {
                        int version;
                        p.UInt16(m_image.ObjectVersions.TryGetValue(a.UInt16(), out version) ? version : 1);
                        return EMIResult.OK;
                    }
                case EMIService.GetActiveFault:
                    return FaultEntry(m_image.ActiveFaults, a.Byte(), p);
                case EMIService.GetHistoryFault:
                    return FaultEntry(m_image.FaultHistory, a.Byte(), p);
                case EMIService.ClearFaultHistory:
                    if (!m_image.UseToolHandle(a.Byte()))
                    {
                        return EMIResult.HandleNotFound;
                    }
                    m_image.FaultHistory.Clear();
                    return EMIResult.OK;
                case EMIService.UpdateFaultHistory:
                    {
                        if (!m_image.UseToolHandle(a.Byte()))
                        {
                            return EMIResult.HandleNotFound;
                        }
                        m_image.BuildFaultHistoryTable(a.UInt32(), a.UInt32());
                        p.UInt16(m_image.FaultHistoryModule).UInt16(m_image.FaultHistoryTable);
                        return EMIResult.OK;
                    }
                case EMIService.ReadPD:
                    {
                        if (!m_image.UseToolHandle(a.Byte()))
                        {
                            return EMIResult.HandleNotFound;
                        }
                        int index = a.Byte(), count = a.Byte();
                        if (index + count > m_image.ProcessData.Length)
                        {
                            return EMIResult.OutOfLimits;
                        }
                        p.Bytes(m_image.ReadProcessData(index, count));
                        return EMIResult.OK;
                    }
                case EMIService.WritePD:
                    {
                        if (!m_image.UseToolHandle(a.Byte()))
                        {
                            return EMIResult.HandleNotFound;
                        }
                        int index = a.Byte(), count = a.Byte();
                        byte[] data = a.Block();
                        if (index + count > m_image.ProcessData.Length || data.Length < count * 4)
                        {
                            return EMIResult.OutOfLimits;
                        }
                        m_image.WriteProcessData(index, data.Take(count * 4).ToArray());
                        return EMIResult.OK;
                    }
                case EMIService.WriteFWCommand:
                    {
                        int command = a.Byte();
                        byte[] data = a.Block();
                        // A firmware command writes process data words from word `command` on.
                        if (command + data.Length / 4 > m_image.ProcessData.Length)
                        {
                            return EMIResult.OutOfLimits;
                        }
                        m_image.WriteProcessData(command, data);
                        return EMIResult.OK;
                    }
                case EMIService.ReadSCActualSpeed:
                    m_image.UpdateProcess();
                    p.UInt16((int)(m_image.ProcessData[DriveImage.PDActualSpeed] & 0xFFFF));
                    return EMIResult.OK;
                case EMIService.ReadMemoryImage:
                    {
                        uint address = a.UInt32();
                        int length = a.Byte();
                        byte[] memory = m_image.MemoryOf(a.Byte());
                        if (address + length > memory.Length)
                        {
                            return EMIResult.OutOfLimits;
                        }
                        p.Bytes(memory.Skip((int)address).Take(length).ToArray());
                        return EMIResult.OK;
                    }
                case EMIService.WriteMemoryImage:
                    {
                        uint address = a.UInt32();
                        byte[] memory = m_image.MemoryOf(a.Byte());
                        byte[] data = a.Block();
                        if (address + data.Length > memory.Length)
                        {
                            return EMIResult.OutOfLimits;
                        }
                        Array.Copy(data, 0, memory, address, data.Length);
                        return EMIResult.OK;
                    }
                case EMIService.GetIdentification:
                    a.Byte();
                    p.Bytes(m_image.Identification.ToBytes());
                    return EMIResult.OK;
                case EMIService.DataLoggerOpen:
                case EMIService.DataLoggerClose:
                case EMIService.DataLoggerGetVersion:
                case EMIService.DataLoggerGetPath:
                case EMIService.DataLoggerGetStatusInfo:
                case EMIService.DataLoggerControl:
                    return DataLogger(service, a, p);
                case EMIService.FileRead:
                case EMIService.FileWrite:
                case EMIService.FileDirList:
                case EMIService.FileDelete:
                    return FileService(service, a, p);
            }
            return EMIResult.UnknownService;
        }

        /// <summary>The parameter services address a value by its ID as -2,0,ID: the variable of
        /// that ID (999,ID,0).</summary>
        private static void ParameterByID(ref int module, ref int table, ref int row)
        {
            if (module == DriveImage.ParameterIDModule && table == 0)
            {
                module = DriveImage.IDModule;
                table = row;
                row = 0;
            }
        }

        /// <summary>Reads the user, module, table and row of a table request.</summary>
        private SimTable TableOf(WireReader a, out int row)
        {
            a.UInt16();
            int module = a.UInt16(), table = a.UInt16();
            row = a.UInt16();
            return m_image.FindTable(module, table);
        }

        private byte GetCell(WireReader a, WireWriter p)
        {
            a.UInt16();
            int module = a.UInt16(), tableID = a.UInt16(), row = a.UInt16();
            string column = a.Text();
            SimTable table = m_image.FindTable(module, tableID);
            if (table == null)
            {
                return EMIResult.NotFound;
            }
            int number;
            bool byNumber = int.TryParse(column, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
            if (row == 0)
            {
                // Row 0 describes the columns: "n" is the name of column n, "1000+n" its type.
                if (!byNumber)
                {
                    return EMIResult.BadRequest;
                }
                bool type = number > 1000;
                int index = (type ? number - 1000 : number) - 1;
                if (index < 0 || index >= table.Columns.Count)
                {
                    p.Text(string.Empty);
                }
                else
                {
                    p.Text(type ? table.Columns[index].Type.ToString(CultureInfo.InvariantCulture) : table.Columns[index].Name);
                }
                return EMIResult.OK;
            }
            int c = byNumber ? number - 1 : table.ColumnIndex(column);
            if (row > table.Rows.Count || c < 0 || c >= table.Columns.Count)
            {
                return EMIResult.NotFound;
            }
            p.Text(table.Rows[row - 1][c]);
            return EMIResult.OK;
        }

        private byte[] CellBytes(SimTable table, int row, int column)
        {
            SimColumn col = table.Columns[column];
            byte[] bytes = null;
            if (!m_converter.ConvertToType(table.Rows[row - 1][column], col.Type, ref bytes))
            {
                bytes = new byte[col.Size];
            }
            if (bytes.Length != col.Size)
            {
                Array.Resize(ref bytes, col.Size);
            }
            return bytes;
        }

        /// <summary>Entry index (1-based) of a fault list: the index found and the record, or a
        /// single 0 when the list has no entry there.</summary>
        private byte FaultEntry(List<SimFault> faults, int index, WireWriter p)
        {
            if (index >= 1 && index <= faults.Count)
            {
                p.Byte(index).Bytes(faults[index - 1].ToRecord());
            }
            else
            {
                p.Byte(0);
            }
            return EMIResult.OK;
        }

        /// <summary>The type as the one byte the variable services carry: an explicit string
        /// goes as STRING (its length is the length of the value).</summary>
        private byte ByteType(int type)
        {
            return type > 0xFF && m_converter.IsStringType(type) ? (byte)IECDataTypes.STRING : (byte)type;
        }

        /// <summary>The value in the byte order of the variable and data logger services: the
        /// whole value reversed (the callers reverse it back, whatever its type).</summary>
        private byte[] BigEndian(byte[] value, int type)
        {
            return value == null ? null : value.Reverse().ToArray();
        }
    }
}
