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

        protected readonly ICommunication m_comm;

        public ExternalMessageInterface(ICommunication comm)
        {
            m_comm = comm;
        }

        public ICommunication Communication
        {
            get { return m_comm; }
        }

        #region tool interface

        public bool OpenTool(ref byte handle, ref byte status) { throw new NotImplementedException(); }
        public bool CloseTool(byte handle, ref byte status) { throw new NotImplementedException(); }

        #endregion

        #region variables

        public bool ReadVariable(byte module, ushort index, byte row, ref byte IECType, ref byte[] data) { throw new NotImplementedException(); }
        public bool ReadSystemVariable(ushort index, ref byte IECType, ref byte[] data) { throw new NotImplementedException(); }
        public bool WriteVariable(byte writeCommand, ushort index, byte[] data) { throw new NotImplementedException(); }
        public bool WriteVariableWithResponse(byte writeCommand, ushort index, byte[] data, ref byte status) { throw new NotImplementedException(); }

        #endregion

        #region faults, process data, speed

        public bool GetActiveFault(byte index, ref List<byte> data) { throw new NotImplementedException(); }
        public bool GetHistoryFault(byte index, ref List<byte> data) { throw new NotImplementedException(); }
        public bool ClearFaultHistory(byte handle, ref byte status) { throw new NotImplementedException(); }
        public bool UpdateFaultHistory(byte handle, uint mask1, uint mask2, ref byte status, ref ushort module, ref ushort table) { throw new NotImplementedException(); }
        public bool ReadPD(byte handle, byte index, byte count, ref byte[] data, ref byte status) { throw new NotImplementedException(); }
        public bool WritePD(byte handle, byte index, byte count, byte[] data, ref byte status) { throw new NotImplementedException(); }
        public bool WriteFWCommand(byte command, IList<byte> data) { throw new NotImplementedException(); }
        public bool ReadSCActualSpeed(out ushort speed) { throw new NotImplementedException(); }

        #endregion

        #region memory image

        public bool ReadMemoryImage(uint address, byte length, byte memoryType, out byte[] data) { throw new NotImplementedException(); }
        public bool WriteMemoryImage(uint address, byte memoryType, byte[] data) { throw new NotImplementedException(); }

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
        public ExternalMessageInterface2(ICommunication comm) : base(comm)
        {
        }

        #region variables by address and name

        public bool GetVariables(List<clsMtr> mtrs, ref List<IECDataTypes> types, ref List<byte[]> values) { throw new NotImplementedException(); }
        public bool SetVariablesAsString(List<clsMtr> mtrs, List<string> values) { throw new NotImplementedException(); }
        public bool GetVariableMtrs(List<string> names, ref List<clsMtr> mtrs) { throw new NotImplementedException(); }
        public bool GetVariableMtrs(List<string> names, List<int> modules, List<int> tables, ref List<clsMtr> mtrs) { throw new NotImplementedException(); }

        #endregion

        #region parameters and tables

        public bool GetParameterValue(int userID, int module, int table, int row, int size, ref byte[] value) { throw new NotImplementedException(); }
        public bool SetParameterValue(int userID, int module, int table, int row, int size, byte[] value, ref byte status) { throw new NotImplementedException(); }
        public bool GetRowCount(int userID, int module, int table, ref int rowCount) { throw new NotImplementedException(); }
        public bool GetCellAsString(int userID, int module, int table, int row, string column, ref string value) { throw new NotImplementedException(); }
        public bool GetColumnInfo(int userID, int module, int table, int firstColumn, int count, ref byte[] data) { throw new NotImplementedException(); }
        public bool GetRow(int userID, int module, int table, int row, ref byte[] data) { throw new NotImplementedException(); }
        public bool ReadColumn(int userID, int module, int table, int firstRow, ushort extraBytes, List<int> columns, ref IList<int> byteSizes, ref IList<IList<byte>> values) { throw new NotImplementedException(); }
        public int GetObjectVersion(int objectNumber) { throw new NotImplementedException(); }

        #endregion

        #region data logger

        public bool DataLogger_OpenConnection(byte number, ref byte status, ref byte handle) { throw new NotImplementedException(); }
        public bool DataLogger_CloseConnection(ref byte status, byte handle) { throw new NotImplementedException(); }
        public bool DataLogger_GetVersion(out byte version, out byte revision) { throw new NotImplementedException(); }
        public bool DataLogger_GetPath(byte handle, byte pathType, ref byte status, ref string path) { throw new NotImplementedException(); }
        public bool DataLogger_GetStatusInfo(byte handle, byte infoType, byte parameter, out byte status, out byte[] data) { throw new NotImplementedException(); }
        public bool DataLogger_SendControlCommand(byte handle, byte command, byte parameter, ref byte status) { throw new NotImplementedException(); }

        #endregion
    }

    /// <summary>Files on the drive, read and written through the message interface.</summary>
    public partial class FileActions
    {
        private readonly ExternalMessageInterface2 m_emi;

        public FileActions(ExternalMessageInterface2 emi)
        {
            m_emi = emi;
        }

        public bool GetFile(string path, out byte[] data) { throw new NotImplementedException(); }
        public bool SendFile(string path, byte[] data) { throw new NotImplementedException(); }
        public bool GetDirList(string path, ref List<string> entries) { throw new NotImplementedException(); }
        public bool DeleteFile(string path) { throw new NotImplementedException(); }
    }

    /// <summary>The calling forms that differ from the members above only in ref/out.</summary>
    public static partial class EMICallForms
    {
        public static bool GetFile(this FileActions files, string path, ref byte[] data)
        {
            return files.GetFile(path, out data);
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
