namespace FileHandler
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class deals with fault binary files in a maintained way.
    /// The format of fault binary file is:
    /// 
    /// 1. Header. It contains file information like the modification date and
    /// the layout of the following data blocks.
    /// 
    /// 2. Fault data. The header is followed by fault data. This block is composed
    /// of many instances of the Fault struct.
    /// 
    /// 3. Fault index vector. The last data block is a index vector referencing the fault structs
    /// which belong to the file contents.
    /// </summary>
    public class FaultBinaryFile
    {
        /// <summary>
        /// This delegate provides the value of a variable (like $set_Value).
        /// </summary>
        /// <param name="module">Module, after which variables are selected for replacements</param>
        /// <param name="table">Table, after which variables are selected for replacements</param>
        /// <param name="row">Row, after which variables are selected for replacements</param>
        /// <returns>A value as a string</returns>
        public delegate string GetFaultText(int module, int table, int row);

        /// <summary>
        /// The _buffer stores the contents of the file.
        /// </summary>
        private byte[] _buffer;

        /// <summary>
        /// The Header contains the meta information of the file.
        /// </summary>
        private Header _header;

        /// <summary>
        /// The _bindata caches the data conversion performce critical.
        /// </summary>
        private DataTable _bindata;

        /// <summary>
        /// A reference to the function which allows to access the variable values.
        /// </summary>
        private static GetFaultText _defVarProvider;

        /// <summary>
        /// The _sfs takes all faults of the fault data block.
        /// </summary>
        private List<Fault> _sfs = new List<Fault>();
        
        /// <summary>
        /// The _flist takes the faults referenced by the index vector and forms a list.
        /// </summary>
        private List<Fault> _flist = new List<Fault>();

        /// <summary>
        /// The _index takes the index vector contents is form of a list of integers.
        /// </summary>
        private List<int> _index = new List<int>();

        /// <summary>
        /// The constructor of the class expects the raw data of the binary file.
        /// </summary>
        /// <param name="data">The content of the binary file</param>
        public FaultBinaryFile(byte[] data)
        {
            // The array is kept by reference and is parsed only on the first table request, so
            // changes made to it before then affect the result.
            this._buffer = data;
        }

        /// <summary>
        /// Analyzes the header and the contents of binary file.
        /// </summary>
        private void Validate()
        {
            // Parsing runs only while no fault has been decoded yet, so repeated calls reuse the
            // lists filled by the first successful pass.
            if (this._sfs.Count == 0)
            {
                // Marshal the header
                int headerSize = Marshal.SizeOf(typeof(Header));
                if (this._buffer == null || this._buffer.Length < headerSize)
                {
                    throw new InvalidDataException("The fault binary file is too short to contain a header.");
                }

                // PtrToStructure reads unmanaged memory, so the header bytes are first copied into
                // a temporary native block, and the block is released after the copy.
                IntPtr headerPointer = Marshal.AllocHGlobal(headerSize);
                Marshal.Copy(this._buffer, 0, headerPointer, headerSize);
                this._header = (Header)Marshal.PtrToStructure(headerPointer, typeof(Header));
                Marshal.FreeHGlobal(headerPointer);

                int offset = headerSize;

                // Zero block lengths would keep both loop counters from advancing. A RawDataLength
                // smaller than Fault would let PtrToStructure read beyond the copied bytes. A
                // RawDataLength larger than the buffer can never fit.
                if (_header.RawDataBlockLength == 0
                    || _header.IndexOffsetBlockLength == 0
                    || _header.IndexOffsetLength == 0
                    || _header.RawDataLength < (uint)Marshal.SizeOf(typeof(Fault))
                    || _header.RawDataLength > (uint)this._buffer.Length)
                {
                    throw new InvalidDataException("The fault binary file header describes an invalid data layout.");
                }

                // Marshal the Fault values
                int targetRawDataLength = (int)_header.RawDataLength;
                // The number of records comes from the header span, not from the buffer. It is
                // (IndexOffset - RawDataOffset) / RawDataBlockLength, rounded up. Example: offsets
                // 36 and 336 with block length 100 give 3 records. Each record is still read
                // sequentially from the running offset and consumes RawDataLength bytes.
                for (long i = _header.RawDataOffset; i < _header.IndexOffset; i += _header.RawDataBlockLength)
                {
                    // Bounds are checked before copying, so Marshal.Copy never runs past the end
                    // of the buffer. The subtraction form avoids int overflow of offset + length.
                    if (targetRawDataLength > this._buffer.Length - offset)
                    {
                        throw new InvalidDataException("The fault data exceeds the end of the fault binary file.");
                    }

                    // Same pattern as the header: each record is copied to native memory, mapped,
                    // then freed.
                    IntPtr rawDataPointer = Marshal.AllocHGlobal(targetRawDataLength);
                    Marshal.Copy(this._buffer, offset, rawDataPointer, targetRawDataLength);
                    offset += targetRawDataLength;

                    Fault g6Fault = (Fault)Marshal.PtrToStructure(rawDataPointer, typeof(Fault));
                    Marshal.FreeHGlobal(rawDataPointer);
                    this._sfs.Add(g6Fault);
                }

                // Marshal the index vector
                for (long idxpos = _header.IndexOffset; idxpos < (long)_header.IndexOffset + _header.IndexVectorLength; idxpos
                    += _header.IndexOffsetBlockLength)
                {
                    // The negative test covers an offset that wrapped after adding a large
                    // IndexOffsetLength cast to int. At least four bytes must remain for ToInt32.
                    if (offset < 0 || offset > this._buffer.Length - sizeof(int))
                    {
                        throw new InvalidDataException("The fault index vector exceeds the end of the fault binary file.");
                    }

                    int index = BitConverter.ToInt32(this._buffer, offset);
                    offset += (int)_header.IndexOffsetLength;
                    this._index.Add(index);
                }

                foreach (int i in this._index)
                {
                    // The int and uint operands are compared as long, so a negative index is
                    // always below the minimum and is skipped.
                    if (i < _header.MinFltEntryIndex)
                        continue;
                    // Entries that point past the decoded records are dropped instead of throwing.
                    // Duplicate entries are kept, so a fault can be listed more than once, in
                    // index order.
                    if (this._sfs.Count <= i)
                        continue;
                    this._flist.Add(this._sfs[i]);
                }
            }
        }

        /// <summary>
        /// Returns the data of the binary file in a DataTable. Parameters which are set by
        /// the application are not substituted.
        /// </summary>
        /// <returns>The contents of the binary file in a DataTable</returns>
        public DataTable GetAsDataTable()
        {
            return this.GetAsDataTable(null);
        }

        /// <summary>
        /// Returns the data of the binary file in a DataTable. Parameters which are set by
        /// the application are substituted by the variable provider function.
        /// </summary>
        /// <param name="variableValueProvider">The function which substitutes the set values.</param>
        /// <returns>The contents of the binary file in a DataTable</returns>
        public DataTable GetAsDataTable(GetFaultText variableValueProvider)
        {

            // A null provider falls back to a shared delegate that emits placeholders instead of
            // looked-up texts.
            if (variableValueProvider == null)
            {
                if (_defVarProvider == null)
                {
                    _defVarProvider = new GetFaultText(DefVarProvider);
                }

                variableValueProvider = _defVarProvider;
            }

            // The table is built once and cached. A provider passed on a later call is ignored,
            // and the rows keep the texts of the first provider.
            if (this._bindata == null)
            {
                this.Validate();

                DataTable dataTable = new DataTable();

                DataColumn Fltid = dataTable.Columns.Add("FLTID");
                DataColumn Code = dataTable.Columns.Add("Code");
                DataColumn Message = dataTable.Columns.Add("Message");
                DataColumn Source = dataTable.Columns.Add("Source");
                DataColumn Action = dataTable.Columns.Add("Action");
                DataColumn Effect = dataTable.Columns.Add("Effect");
                DataColumn Conditions = dataTable.Columns.Add("Conditions");
                DataColumn Procedure = dataTable.Columns.Add("Procedure");
                DataColumn State = dataTable.Columns.Add("State");
                DataColumn Mode = dataTable.Columns.Add("Mode");
                DataColumn Time = dataTable.Columns.Add("Time");
                DataColumn Duration = dataTable.Columns.Add("Duration");
                DataColumn ProcedureDuration = dataTable.Columns.Add("Procedure Duration");
                DataColumn ElapsedTime = dataTable.Columns.Add("Elapsed Time");
                DataColumn DatapoolTime = dataTable.Columns.Add("Datapool Time");
                DataColumn FaultTime = dataTable.Columns.Add("Fault Time");
                DataColumn ProcedureSeconds = dataTable.Columns.Add("Procedure Seconds");
                DataColumn ActiveTime = dataTable.Columns.Add("ActiveTime");
                DataColumn N_M = dataTable.Columns.Add("N_M");
                DataColumn Nd = dataTable.Columns.Add("Nd");
                DataColumn Nk = dataTable.Columns.Add("Nk");
                DataColumn Nt = dataTable.Columns.Add("Nt");
                DataColumn TMS = dataTable.Columns.Add("TMS");
                DataColumn TWS = dataTable.Columns.Add("TWS");
                DataColumn TOM = dataTable.Columns.Add("TOM");
                DataColumn N_MState = dataTable.Columns.Add("N_M State");
                DataColumn NtState = dataTable.Columns.Add("Nt State");
                DataColumn NdState = dataTable.Columns.Add("Nd State");
                DataColumn Vin1 = dataTable.Columns.Add("VIN-1");
                DataColumn Vin2 = dataTable.Columns.Add("VIN-2");
                DataColumn Vin3 = dataTable.Columns.Add("VIN-3");

                foreach (Fault i in _flist)
                {
                    DataRow row = dataTable.NewRow();
                    // Enum casts keep values that have no named member. Such values appear as
                    // their number in the table.
                    row["FLTID"] = (FltIDs)(int)i.FltId;
                    row["Code"] = (FltCodes)(int)i.FltCode;
                    // The provider is called once per text reference and per row, nine times per
                    // fault in total.
                    row["Message"] = variableValueProvider(i.FaultMessage.Module, i.FaultMessage.Table, i.FaultMessage.Row);
                    row["Source"] = variableValueProvider(i.FaultSource.Module, i.FaultSource.Table, i.FaultSource.Row);
                    row["Action"] = variableValueProvider(i.FaultAction.Module, i.FaultAction.Table, i.FaultAction.Row);
                    row["Effect"] = variableValueProvider(i.FaultEffect.Module, i.FaultEffect.Table, i.FaultEffect.Row);
                    row["Conditions"] = variableValueProvider(i.FaultConditions.Module, i.FaultConditions.Table, i.FaultConditions.Row);
                    row["Procedure"] = variableValueProvider(i.FaultProcedure.Module, i.FaultProcedure.Table, i.FaultProcedure.Row);
                    row["State"] = (FltState)(int)i.FaultState;
                    row["Mode"] = (FltMode)(int)i.FaultOpMode;
                    // DatapoolTime counts seconds from 01.01.1992 01:00:00. Example: 86400 gives
                    // 02.01.1992 01:00:00.
                    DateTime dt = new DateTime(1992, 1, 1, 1, 0, 0).AddSeconds(i.FltTimeStamp.DatapoolTime);
                    row["Time"] = dt.ToString("dd.MM.yyyy HH:mm:ss");
                    row["Duration"] = i.FltTimeStamp.SecondsElapsedSinceFault;
                    row["Procedure Duration"] = ((double)i.FltTimeStamp.Values.ProcedureDurationSeconds).ToString("F2");
                    row["Elapsed Time"] = ((double)i.FltTimeStamp.Values.SecondsElapsedSinceFault).ToString("F2");
                    row["Datapool Time"] = ((double)i.FltTimeStamp.Values.DatapoolTime).ToString("F2");
                    row["Fault Time"] = ((double)i.FltTimeStamp.Values.FaultTime).ToString("F2");
                    // This column holds the raw integer, while "Procedure Duration" holds the same
                    // value formatted with two decimals.
                    row["Procedure Seconds"] = i.FltTimeStamp.Values.ProcedureDurationSeconds;
                    // Seconds are divided by 60 before formatting. Example: 150 becomes "2.50".
                    row["ActiveTime"] = ((double)i.FltTimeStamp.Values.ActiveTimeSeconds / 60.0).ToString("F2");
                    // The raw value is divided by 60. Example: 3000 becomes "50.00".
                    row["N_M"] = ((double)i.FltTimeStamp.Values.n_MRpm / 60.0).ToString("F2");
                    row["Nd"] = ((double)i.FltTimeStamp.Values.Ndrpm).ToString("F2");
                    row["Nk"] = ((double)i.FltTimeStamp.Values.NkRpm).ToString("F2");
                    row["Nt"] = ((double)i.FltTimeStamp.Values.NtRpm).ToString("F2");
                    row["TMS"] = ((double)i.FltTimeStamp.Values.TmsDegreeC).ToString("F2");
                    row["TWS"] = ((double)i.FltTimeStamp.Values.TwsDegreeC).ToString("F2");
                    row["TOM"] = ((double)i.FltTimeStamp.Values.TomDegreeC).ToString("F2");
                    row["N_M State"] = i.FltTimeStamp.n_M_valid;
                    row["Nt State"] = i.FltTimeStamp.Nt_valid;
                    row["Nd State"] = i.FltTimeStamp.Nd_valid;
                    row["VIN-1"] = variableValueProvider(i.FltTimeStamp.Vin0.Module, i.FltTimeStamp.Vin0.Table, i.FltTimeStamp.Vin0.Row);
                    row["VIN-2"] = variableValueProvider(i.FltTimeStamp.Vin1.Module, i.FltTimeStamp.Vin1.Table, i.FltTimeStamp.Vin1.Row);
                    row["VIN-3"] = variableValueProvider(i.FltTimeStamp.ModuleVin.Module, i.FltTimeStamp.ModuleVin.Table, i.FltTimeStamp.ModuleVin.Row);

                    dataTable.Rows.Add(row);
                }

                this._bindata = dataTable;
            }

            return this._bindata;
        }


        /// <summary>
        /// Returns the contents as an exel importable csv string. Parameters which are set by
        /// the application are not substituted.
        /// </summary>
        /// <returns>The contents of the binary file as a csv string</returns>
        public string GetAsCSV()
        {
            return this.GetAsDataTable().ToCSV();
        }

        /// <summary>
        /// Returns the contents as an exel importable csv string. Parameters which are set by
        /// the application are substituted by the variable provider function.
        /// </summary>
        /// <param name="variableValueProvider">The function which substitutes the set values.</param>
        /// <returns>The contents of the binary file as a csv string</returns>
        public string GetAsCSV(GetFaultText variableValueProvider)
        {
            return this.GetAsDataTable(variableValueProvider).ToCSV();
        }

        /// <summary>
        /// The default variable provider method. Leaves parameters untouched.
        /// </summary>
        /// <param name="module">Module, after which variables are selected for replacements</param>
        /// <param name="table">Table, after which variables are selected for replacements</param>
        /// <param name="row">Row, after which variables are selected for replacements</param>
        /// <returns>The parameter values untouched</returns>
        private static string DefVarProvider(int module, int table, int row)
        {
            // Example: module 1, table 2, row 3 gives "$set_1.2.3".
            return string.Format("$set_{0}.{1}.{2}", module, table, row);
        }

        /// <summary>
        /// Maps the time stamp and the recorded values of a fault.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TimeStamp
        {
            public uint DatapoolTime;
            public uint SecondsElapsedSinceFault;
            [MarshalAs(UnmanagedType.Struct)]
            public VinData Values;
            public uint n_M_valid;
            public uint Nt_valid;
            public uint Nd_valid;
            [MarshalAs(UnmanagedType.Struct)]
            public VIN Vin0;
            [MarshalAs(UnmanagedType.Struct)]
            public VIN Vin1;
            [MarshalAs(UnmanagedType.Struct)]
            public VIN ModuleVin;
        }

        /// <summary>
        /// Maps fault data of the binary file.
        /// This struct reflects exactly the memory layout of an instance of Fault.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Fault
        {
            public uint FltId;
            public ushort FltCode;
            public VIN FaultMessage;
            public VIN FaultSource;
            public VIN FaultAction;
            public VIN FaultEffect;
            public VIN FaultConditions;
            public VIN FaultProcedure;
            public Byte FaultState;
            public Byte FaultOpMode;
            [MarshalAs(UnmanagedType.Struct)]
            public TimeStamp FltTimeStamp;
        }

        /// <summary>
        /// Maps the vin header of the binary file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VIN
        {
            public short Module;
            public short Table;
            public short Row;
        }

        /// <summary>
        /// Maps the header of the binary file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Header
        {
            public uint Modtime;
            public uint RawDataLength;
            public uint IndexOffset;
            public uint RawDataOffset;
            public uint RawDataBlockLength;
            public uint IndexOffsetLength;
            public uint IndexVectorLength;
            public uint IndexOffsetBlockLength;
            public uint MinFltEntryIndex;
        }

        /// <summary>
        /// Maps the values recorded with a fault.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VinData
        {
            public int ProcedureDurationSeconds;
            public int SecondsElapsedSinceFault;
            public int DatapoolTime;
            public int FaultTime;
            public uint LifeTimeSeconds;
            public int ActiveTimeSeconds;
            public int n_MRpm;
            public int Ndrpm;
            public int NkRpm;
            public int NtRpm;
            public int TmsDegreeC;
            public int TwsDegreeC;
            public int TomDegreeC;
        }
    }
}
