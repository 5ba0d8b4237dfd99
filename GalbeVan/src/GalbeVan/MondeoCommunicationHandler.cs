/*
 * Reads parameter tables from a drive through an external message interface and returns them as
 * DataTables or single DataRows. Results are cached in two places: a per-session dictionary keyed
 * by module and table, and, when one is set, a package wrapper chosen by module (module 4 uses the
 * application package, any other module the system software package). Public entry points look for
 * a table in the package first, then in session storage, and otherwise load it from the drive.
 * LoadTableFromDrive uses a column-wise read when the drive's object version allows it and falls
 * back to row-by-row or cell-by-cell reads. Column layouts come from GetTableInfo, which caches
 * them in MTColTable and can lazily load an indexing table (module 9, table 204) so that tables
 * sharing a title reuse one layout. Text tables are stored as VDB files under a key that includes
 * the language number; other tables are stored as packed binary VBN files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;



using System.Diagnostics;
using RendaNia;
using RendaNia.EventReporting;

namespace GalbeVan
{
    /// <summary>
    /// Instances hold mutable caches (m_Files, MTColTable, m_ColumnIndexTable) that persist between
    /// calls. Only the index-table load is guarded by a lock, taken on this instance.
    /// </summary>
    public class MondeoCommunicationHandler : IDataTables
	{
		/// <summary>
		/// Every drive read in this class goes through this interface, with m_userID passed as the
		/// caller id.
		/// </summary>
		private EMI.ExternalMessageInterface2 m_extMsgIntf;
        /// <summary>
        /// Filled lazily in GetTableInfo from module 9, table 204. Its Table_MODULE, Table_TABLE
        /// and titlePtr columns let AddToColumnList share one column layout among tables with the
        /// same titlePtr. It stays null until a load with loadIndexingTable set succeeds.
        /// </summary>
        private DataTable m_ColumnIndexTable = null;
        private int m_userID;
        /// <summary>
        /// When true, non-text tables get their column layout from the bulk GetColumnInfo2 reply.
        /// When false, they use the per-cell GetColumnInfo1 path, as text tables always do.
        /// </summary>
        private bool m_newColInfoLoad = true;

		/// <summary>
		/// Maps IEC type codes to byte sizes and converts raw byte slices into strings for rows and
		/// variables.
		/// </summary>
		private CommUtils.IECTypeConverter m_typeConverter = new CommUtils.IECTypeConverter();

		#region Properties

		/// <summary>
		/// Gets and sets the application file that a PackageWrapper object contains.
		/// </summary>
		public VCX_RENLATOR.PackageWrapper ApplicationFileCommunication { get; set; }

		/// <summary>
        /// Gets and sets the system software file that a PackageWrapper object contains.
		/// </summary>
		public VCX_RENLATOR.PackageWrapper SystemSWFileCommunication { get; set; }
		/// <summary>
		/// Gets and sets the file language number. This setting is used when 
		/// VBN files sent to drive are read.
		/// </summary>
		public int LanguageNumber { private get; set; }

        /// <summary>
        /// Gets the list of previously used files sorted by modules and tables.
        /// </summary>
        public Dictionary<ushort, Dictionary<string, SessionFile>> FileList { get { return m_Files; } }
        #endregion



        /// <summary>
        /// Add a file to storage. Session ID identifies the session that the 
        /// file can be used. If session ID is different that the one 
        /// associated with the file trying to be used, then the file's content
        /// is updated from drive.
        /// </summary>
        /// <param name="module">Module number.</param>
        /// <param name="table">Table number.</param>
        /// <param name="file">File object to be stored.</param>
        /// <param name="sessionID">Session ID.</param>
        public void AddFile(ushort module, string table, FileHandler.VFile file, Guid sessionID)
        {
            // A new inner dictionary is registered only when the module has none yet; otherwise
            // the existing one is reused.
            Dictionary<string, SessionFile> files = new Dictionary<string, SessionFile>();
            if (m_Files.ContainsKey(module))
                files = m_Files[module];
            else
                m_Files.Add(module, files);

            // Removing the old entry first lets a new file and session ID replace it, instead of
            // Add throwing on a duplicate key.
            if (files.ContainsKey(table))
                files.Remove(table);

            files.Add(table, new SessionFile(file, sessionID));
        }

        /// <summary>
        /// Get a file from storage.
        /// </summary>
        /// <param name="module">Module number.</param>
        /// <param name="table">Table number.</param>
        /// <returns>Returns a file if it is in the storage, otherwise returns null.</returns>
        public SessionFile GetFile(ushort module, string table)
        {
            // Both levels must exist. A missing module or a missing table gives null, which
            // callers treat as not loaded.
            Dictionary<string, SessionFile> files = null;
            if (m_Files.ContainsKey(module))
                files = m_Files[module];
            else return null;

            if (files.ContainsKey(table))
                return files[table];
            else
                return null;
        }



        #region Private variable

        /// <summary>
        /// Session storage maps a module number to table keys, and each key to a file plus the
        /// session ID it was loaded under. The key is the table number as text, or
        /// "T{table}L{language}" for text tables.
        /// </summary>
        private Dictionary<ushort, Dictionary<string, SessionFile>> m_Files = new Dictionary<ushort, Dictionary<string, SessionFile>>();

        /// <summary>
        /// Column layout cache keyed by (moduleID &lt;&lt; 16) + tableID; for module 4, table 12
        /// the key is 262144 + 12 = 262156. Values are DataTables with Name, Type and Size columns,
        /// and several keys may point to the same DataTable object.
        /// </summary>
        public Hashtable MTColTable = new Hashtable();

        #endregion



        #region Constructor(s)

        /// <summary>
        /// Only stores its arguments. The package properties start null, so until they are set,
        /// loaded tables go to session storage only.
        /// </summary>
        public MondeoCommunicationHandler(EMI.ExternalMessageInterface2 EMI, int userID, int languageNumber)
		{
			LanguageNumber = languageNumber;

			m_extMsgIntf = EMI;
            m_userID = userID;
		}

		#endregion

        /// <summary>
        /// Caches columnInfo for the requested table. When the index table is loaded, it also
        /// caches columnInfo for every other module/table row with the same titlePtr, so those
        /// tables later reuse this DataTable object without another drive read.
        /// </summary>
        private void AddToColumnList(DataTable columnInfo, int moduleID, int tableID)
        {
            int sameModuleID = 0;
            int sameTableID = 0;

            //Fill the Hash Collection
            if (!MTColTable.ContainsKey((moduleID << 16) + tableID))
            {
                // An existing entry for the key is left untouched, so the first layout stored for
                // a table is the one that is kept.
                MTColTable.Add((moduleID << 16) + tableID, columnInfo);
            }

           
            //Find the corresponding Module and Table
            string titlePtr = "";

            //Matching with titlePtr to get the ModuleID & TableID
            try
            {
                // Any exception while scanning, such as a missing column or a non-numeric id, is
                // caught and ignored. The requested table stays cached even when the sharing step
                // fails.
                if (m_ColumnIndexTable != null)
                {
                    // The first pass finds the titlePtr of the row for this module and table; ids
                    // are compared as text.
                    foreach (DataRow row in m_ColumnIndexTable.Rows)
                    {
                        if (row["Table_MODULE"].ToString() == moduleID.ToString() && row["Table_TABLE"].ToString() == tableID.ToString())
                        {
                            titlePtr = row["titlePtr"].ToString();
                            break;
                        }                       
                    }

                    // The second pass registers the same layout under every row with that
                    // titlePtr. This includes the requested table, whose key already exists and is
                    // skipped.
                    foreach (DataRow row in m_ColumnIndexTable.Rows)
                    {
                        if (titlePtr == row["titlePtr"].ToString())
                        {
                            sameModuleID = Convert.ToInt32(row["Table_MODULE"].ToString());
                            sameTableID = Convert.ToInt32(row["Table_TABLE"].ToString());

                            if (!MTColTable.ContainsKey((sameModuleID << 16) + sameTableID))
                            {
                                MTColTable.Add((sameModuleID << 16) + sameTableID, columnInfo);
                            }
                        }
                    }

                }
            }
            catch (Exception){ }
        }

        /// <summary>
        /// Same as GetTableInfo but discards the row count. It still asks the drive for the row
        /// count and returns an empty list for an empty table.
        /// </summary>
        public List<FileHandler.TableColumn> GetColumnInfo(int moduleID, int tableID, bool loadIndexingTable)
        {
            int rowCount;
            return GetTableInfo(moduleID, tableID, loadIndexingTable, out rowCount);
        }

		/// <summary>
		/// Gets the column information and the row count of the table.
		/// </summary>
        /// <param name="moduleID">Module number.</param>
        /// <param name="tableID">Table number.</param>
		/// <returns>Returns a List of TableColumn objects, which contain information about the columns.</returns>
		/// <exception cref="Exception">Thrown when the column info cannot be loaded.</exception>
        public List<FileHandler.TableColumn> GetTableInfo(int moduleID, int tableID, bool loadIndexingTable, out int rowCount)
		{
			DataTable columnInfo;

            try
            {
                if (m_ColumnIndexTable == null)
                {
                    // The load is skipped when the module is 9 or the table is 204. That covers
                    // the index table itself, so the nested GetDataTable call, which reaches
                    // GetTableInfo for module 9, cannot re-enter this branch. The second null
                    // check inside the lock keeps a concurrent caller from loading the table
                    // twice.
                    if (loadIndexingTable && moduleID != 9 && tableID != 204)
                    {
                        lock (this)
                        {
                            if (m_ColumnIndexTable == null)
                                m_ColumnIndexTable = GetDataTable(9, 204, true, Guid.NewGuid());
                        }
                    }
                }

                //  Get row count
                rowCount = 0;

                // The row count is asked for before any column information, so an empty table
                // costs one drive call and gives an empty list.
                m_extMsgIntf.GetRowCount(m_userID, moduleID, tableID, ref rowCount);
                
                if (rowCount == 0)
                    return new List<FileHandler.TableColumn>();


                //Now it has row IDs and length 
                if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                {
                     columnInfo = GetColumnInfo1(moduleID, tableID);
                }
                else
                {
                    if (m_newColInfoLoad)
                    {
                        columnInfo = GetColumnInfo2(moduleID, tableID);
                    }
                    else
                    {
                        columnInfo = GetColumnInfo1(moduleID, tableID);
                    }
                }

                List<FileHandler.TableColumn> tableCols = new List<FileHandler.TableColumn>();
                ushort totalRowSize = 0;
                // Each layout row becomes one TableColumn, kept in layout order. That order
                // defines the byte offsets used later when packed rows are decoded.
                for (int rowID = 0; rowID < columnInfo.Rows.Count; rowID++)
                {
                    FileHandler.TableColumn col = new FileHandler.TableColumn();
                    col.Size = Convert.ToUInt16(columnInfo.Rows[rowID]["Size"]);
                    totalRowSize += col.Size;
                    col.IECType = Convert.ToUInt16(columnInfo.Rows[rowID]["Type"]);
                    col.Name = columnInfo.Rows[rowID]["Name"].ToString();
                    tableCols.Add(col);
                }

                return tableCols;
            }
            catch (Exception e)
            {
                // Every failure, whether a drive error or a malformed layout, surfaces as one
                // exception that names the module and table and keeps the inner message.
                throw new Exception("Unable to load column info.  M" + moduleID + " T" + tableID + ". " + e.Message);
            }
		}

        /// <summary>
        /// Builds a layout by reading header row 0 cell by cell. Column number n, as text, gives
        /// the column name, and n + 1000 gives its IEC type, whose byte size comes from the type
        /// converter. Reading stops at the first empty name or failed call. For example, names "A",
        /// "B", "" with types "3", "" give two rows, the second with type 0.
        /// </summary>
        public DataTable GetColumnInfo1(int moduleID, int tableID)
        {
            if (MTColTable.ContainsKey((moduleID << 16) + tableID) != true)
            {
                DataTable columnInfo = new DataTable();
                columnInfo.Columns.Add("Name");
                columnInfo.Columns.Add("Type");
                columnInfo.Columns.Add("Size");

                string name = string.Empty;
                string type = "0";

                int size = 0;
                int column = 1;

                // name and type are passed by ref and reset after each column. A call that leaves
                // them untouched therefore ends the loop on an empty name, or yields type 0.
                while (m_extMsgIntf.GetCellAsString(m_userID, moduleID, tableID, 0, Convert.ToString(column), ref name))
                {
                    if (name == "")
                        break;

                    if (m_extMsgIntf.GetCellAsString(m_userID, moduleID, tableID, 0, Convert.ToString(column + 1000), ref type))
                    {
                        if (type == "") type = "0";

                        size = m_typeConverter.GetIECSize(Convert.ToInt32(type));

                        column++;
                        DataRow row = columnInfo.NewRow();
                        row["Name"] = name;
                        row["Type"] = Convert.ToInt32(type); ;
                        row["Size"] = Convert.ToInt32(size);
                        columnInfo.Rows.Add(row);

                        name = string.Empty;
                        type = "0";

                        size = 0;
                    }
                    else
                        break;
                }

                string tableName = string.Empty;
                // The layout is named like "Module4Table12" before it is cached.
                tableName += "Module"; tableName += moduleID.ToString(); tableName += "Table"; tableName += tableID.ToString();
                columnInfo.TableName = tableName;              
                AddToColumnList(columnInfo, moduleID, tableID);
            }
            
            // Whether built here or cached earlier, the result is the cached object itself.
            // Changes made by a caller are seen by every later lookup of this table and of any
            // table sharing it.
            return (DataTable)MTColTable[(moduleID << 16) + tableID];
        }

        /// <summary>
        /// Builds a layout from the drive's bulk column-info reply. Each request starts at column
        /// start + 1, with 200 passed as the request size, and requests repeat until the drive
        /// reports that all columns have been read.
        /// </summary>
        private DataTable GetColumnInfo2(int moduleID, int tableID)
        {
            if (MTColTable.ContainsKey((moduleID << 16) + tableID) != true)
            {
                DataTable columnInfo = new DataTable();
                columnInfo.Columns.Add("Name");
                columnInfo.Columns.Add("Type");
                columnInfo.Columns.Add("Size");

                int start = 0;
                int count = 0;
                int TOTAL = 200;
                int loops = 0;
                
                while (true)
                {
                    byte[] returnData = null;
                    // A failed request throws, reporting how many columns were read so far.
                    if (!m_extMsgIntf.GetColumnInfo(m_userID, moduleID, tableID, start + 1, TOTAL, ref returnData))
                    {
                        throw new Exception("Read error, M" + moduleID + " T" + tableID + ". Read cols: " + start);
                    }

                    // An empty reply returns the layout built so far directly, without caching it.
                    if (returnData.Length == 0) return columnInfo;

                    int id = 0;
                    // Header: two big-endian bytes give the number of columns in this reply, added
                    // to start; two more give the total count. Bytes 0x00 0x05 0x00 0x0C mean five
                    // columns read here, out of twelve.
                    start += (returnData[id++] << 8) + returnData[id++];
                    count = (returnData[id++] << 8) + returnData[id++];

                    int type = 0;
                    int size = 0;
                    string name = string.Empty;

                    // Each entry is a name of single-byte characters ended by 0x00, then a
                    // two-byte big-endian type and a two-byte big-endian size. Bytes 'A' 'b' 00 00
                    // 03 00 02 give name "Ab", type 3, size 2.
                    while (id < returnData.Length)
                    {
                        if (returnData[id] != 0x00)
                        {
                            name += (char)returnData[id++];
                            continue;
                        }
                        id++; // skip null

                        type = (returnData[id++] << 8) + returnData[id++];
                        // Type codes strictly between 800 and 900 are stored as type 16.
                        if (type > 800 && type < 900)
                            type = 16;
                        size = (returnData[id++] << 8) + returnData[id++];

                        DataRow row = columnInfo.NewRow();
                        row["Name"] = name;
                        row["Type"] = Convert.ToInt32(type); ;
                        row["Size"] = Convert.ToInt32(size);
                        columnInfo.Rows.Add(row);

                        type = 0;
                        size = 0;
                        name = string.Empty;
                    }
                    
                    // Reading is done when the running column total equals the total given in the
                    // header.
                    if (start == count) break;

                    // The counter is tested before it is increased, so the 102nd pass that has not
                    // reached the total throws.
                    if (loops++ > 100)
                        throw new Exception("Unable to load column info. M" + moduleID + " T" + tableID + " Got stuck in a loop.");
                }

                // Only a layout read through to the total is cached.
                AddToColumnList(columnInfo, moduleID, tableID);
            }

            return (DataTable)MTColTable[(moduleID << 16) + tableID];
        }

		/// <summary>
		/// Dispatches on UseStoredTables. Stored lookups ignore the session ID; unstored ones
		/// reload the table when the stored session differs.
		/// </summary>
		public DataRow GetDataTableRow(int moduleID, int tableID, int rowID, bool UseStoredTables, Guid sessionID)
		{
			if (UseStoredTables)
				return GetStoredDataTableRow(moduleID, tableID, rowID);
			else
				return GetUnstoredDataTableRow(moduleID, tableID, rowID, sessionID);
		}

		/// <summary>
		/// Gets a table in module. Table is returned in a data table object.
		/// </summary>
		/// <param name="moduleID">Module id</param>
		/// <param name="tableID">Table id</param>
        /// <param name="useStoredTables">Use stored data tables.</param>
        /// <param name="sessionID">Session ID.</param>
        /// <returns>Returns DataTable feed with values in the table.</returns>
        public DataTable GetDataTable(int moduleID, int tableID, bool useStoredTables, Guid sessionID)
        {
            DataTable table = null;
            // With useStoredTables set, any copy in the package or session storage is returned
            // whatever its session. Otherwise a session entry is reused only if its session ID
            // matches. Both routes ask for the indexing table if a drive load is needed.
            if (useStoredTables)
                table = GetStoredDataTable(moduleID, tableID);
            else
                table = GetStoredDataTable(moduleID, tableID, true, sessionID, true);

			return table;
		}

        /// <summary>
        /// Gets a table in module. Table is returned in a data table object.
        /// </summary>
        /// <param name="moduleID">Module id</param>
        /// <param name="tableID">Table id</param>
        /// <param name="useStoredTables">Use stored data tables.</param>
        /// <param name="sessionID">Session ID.</param>
        /// <returns>Returns DataTable feed with values in the table.</returns>
        public DataTable GetDataTable(int moduleID, int tableID, bool useStoredTables, Guid sessionID, bool loadIndexingTable)
        {
            DataTable table = null;
            // Same as the overload above, except that loadIndexingTable is passed through on the
            // unstored route; the stored route still passes true.
            if (useStoredTables)
                table = GetStoredDataTable(moduleID, tableID);
            else
                table = GetStoredDataTable(moduleID, tableID, true, sessionID, loadIndexingTable);

            return table;
        }
		
		/// <summary>
		/// Gets a datatable row from drive without using possibly stored version of the table.
		/// </summary>
        /// <param name="moduleID">Module id.</param>
        /// <param name="tableID">Table id.</param>
		/// <param name="rowID">Row id that should be read.</param>
        /// <param name="sessionID">Session ID.</param>
        /// <returns>Returns a row.</returns>
        public DataRow GetUnstoredDataTableRow(int moduleID, int tableID, int rowID, Guid sessionID)
        {
            // check if stored in file and use it if possible
            string dataTableName = "M" + moduleID + "T" + tableID;
            SessionFile storedFile = null;
            if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
            {
                // Text tables are looked up under a key that includes the current LanguageNumber,
                // so after a language change the earlier entry no longer matches.
                storedFile = GetFile((ushort)moduleID, "T" + tableID + "L" + LanguageNumber);
            }
            else
                storedFile = GetFile((ushort)moduleID, tableID.ToString());

            // A missing entry, or one from another session, triggers a full table load, which
            // refreshes session storage. Loading a text table can change LanguageNumber, so the
            // key is rebuilt after the load rather than reused.
            if (storedFile == null || storedFile.SessionID != sessionID)
            {
                VCX_RENLATOR.PackageWrapper fileCommunication = null;
                // Module 4 uses the application package; every other module uses the system
                // software package.
                if (moduleID != 4)
                    fileCommunication = SystemSWFileCommunication;
                else
                    fileCommunication = ApplicationFileCommunication;

                // The load passes false for loadIndexingTable, so it does not start the
                // index-table load itself.
                LoadTableFromDrive(moduleID, tableID, false, dataTableName, fileCommunication, sessionID);
                if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                {
                    storedFile = GetFile((ushort)moduleID, "T" + tableID + "L" + LanguageNumber);
                }
                else
                {
                    storedFile = GetFile((ushort)moduleID, tableID.ToString());
                }
            }

            // rowID is 1-based, so row 3 is Rows[2]. A row past the end of the stored table skips
            // to the single-row read below.
            if (storedFile != null && storedFile.SessionID == sessionID)
            {
                if (storedFile.File is FileHandler.VBNFile)
                {
                    if (((FileHandler.VBNFile)storedFile.File).AsDataTable.Rows.Count >= rowID)
                    {
                        return ((FileHandler.VBNFile)storedFile.File).AsDataTable.Rows[rowID - 1];
                    }
                }
                else if (storedFile.File is FileHandler.VDBFile)
                {
                    // The VDB file's DataSet is indexed by the name "M{module}T{table}", built
                    // from the same ids.
                    if (((FileHandler.VDBFile)storedFile.File).FileContent.Tables[dataTableName].Rows.Count >= rowID)
                    {
                        return ((FileHandler.VDBFile)storedFile.File).FileContent.Tables[dataTableName].Rows[rowID - 1];
                    }
                }
            }

            // When no stored copy covers the row, only that row is read from the drive, using the
            // column layout. Fetching the layout here may load the indexing table.
            return GetUnstoredDataTableRow(moduleID, tableID, rowID, GetColumnInfo(moduleID, tableID, true), sessionID);
		}


		/// <summary>
		/// Reads one row into a new detached DataTable whose columns are named after the layout.
		/// The returned DataRow is never added to that table.
		/// </summary>
		private DataRow GetUnstoredDataTableRow(int moduleID, int tableID, int rowID, List<FileHandler.TableColumn> columnInfo, Guid sessionID)
		{
            try
            {
                DataTable loadedTable = new DataTable();
                if (loadedTable.Columns.Count == 0)
                {
                    foreach (FileHandler.TableColumn item in columnInfo)
                    {
                        DataColumn column = new DataColumn();
                        column.ColumnName = item.Name;
                        loadedTable.Columns.Add(column);
                    }
                }


                DataRow row = loadedTable.NewRow();
                string cell = string.Empty;

                if (!CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                {
                    //  If the next call works, so will the rest, otherwise, use cell-by-cell method
                    byte[] databytes = null;
                    // For non-text tables a single GetRow call returns the packed row bytes,
                    // decoded column by column. With sizes 2, 4 and 1, the columns start at
                    // offsets 0, 2 and 6.
                    if (m_extMsgIntf.GetRow(m_userID, moduleID, tableID, rowID, ref databytes))
                    {
                        int colOffset = 0;
                        for (int i = 0; i < columnInfo.Count; i++)
                        {
                            int colSize = Convert.ToInt32(columnInfo[i].Size);
                            string val = string.Empty;
                            m_typeConverter.ConvertToType(databytes, colOffset, colSize, Convert.ToInt32(columnInfo[i].IECType), ref val);
                            colOffset += colSize;
                            row[i] = val;
                        }
                        return row;

                    }
                    else
                    {
                        // If the packed read fails, each cell is requested by column name, and the
                        // first failed cell throws.
                        foreach (DataColumn column in row.Table.Columns)
                        {
                            cell = string.Empty;
                            if (m_extMsgIntf.GetCellAsString(m_userID, moduleID, tableID, rowID, column.ColumnName, ref cell))
                            {
                                row[column] = cell;
                            }
                            else
                                throw new Exception("Error loading table row, M" + moduleID+", T"+tableID+ ", R"+rowID+", column "+column.ColumnName+".");
                        }
                        return row;
                    }
                }
                else
                {
                    // Text tables are always read cell by cell.
                    foreach (DataColumn column in row.Table.Columns)
                    {
                        cell = string.Empty;
                        if (m_extMsgIntf.GetCellAsString(m_userID, moduleID, tableID, rowID, column.ColumnName, ref cell))
                        {
                            row[column] = cell;
                        }
                        else
                            throw new Exception("Error loading table row, M" + moduleID + ", T" + tableID + ", R" + rowID + ", column " + column.ColumnName + ".");
                    }
                    return row;
                }
            }
            catch (Exception e)
            {
                // Wraps any failure with the module, table and row.
                throw new Exception("Failed to load table row from drive. M,T,R"+moduleID+" "+tableID+" "+rowID+". "+ e.Message);
            }
		}

        private DataTable GetStoredDataTable(int moduleID, int tableID)
        {
            // Stored lookup with updateToStorage false: any package or session copy is returned
            // whatever its session. The new session ID matters only if the table must be loaded.
            return GetStoredDataTable(moduleID, tableID, false, Guid.NewGuid(), true);
        }

        /// <summary>
        /// Updates language number by using the sysinfo table (id=170, col=80)
        /// </summary>
        private void UpdateLanguageNumber()
        {
            // Counts calls across every instance, since the field is static.
            langChangeCount++;

            List<CommUtils.clsMtr> query = new List<CommUtils.clsMtr>();
            List<byte[]> returnData = null;
            List<CommUtils.IECDataTypes> returnTypes = null;

            query.Add(new CommUtils.clsMtr(0xAA, 0x50, 0x0001)); // mt=170,80,1
            // If the read or the conversion fails, LanguageNumber keeps its previous value.
            if (m_extMsgIntf.GetVariables(query, ref returnTypes, ref returnData))
            {
                int language;
                string val = string.Empty;
                // The raw bytes are converted by their reported IEC type to a string, which is
                // then parsed as an integer.
                if (m_typeConverter.ConvertToType(returnData[0], (int)returnTypes[0], ref val) && int.TryParse(val, out language))
                {
                    LanguageNumber = language;
                }
            }
        }

        private static int langChangeCount = 0;

        /// <summary>
        /// Resolution order is the module's package, then session storage, then the drive. With
        /// updateToStorage false, any copy found is returned. With updateToStorage true, a package
        /// copy is not enough: a session entry with a matching session ID is required, otherwise
        /// the table is reloaded, which overwrites both stores.
        /// </summary>
        private DataTable GetStoredDataTable(int moduleID, int tableID, bool updateToStorage, Guid sessionID, bool loadIndexingTable)
        {
            string dataTableName = "M" + moduleID + "T" + tableID;

            //  First, see if this table is loaded in an application software file in a RENLATOR file
            VCX_RENLATOR.PackageWrapper fileCommunication = null;
            if (moduleID != 4)
            {
                fileCommunication = SystemSWFileCommunication;
            }
            else
            {
                fileCommunication = ApplicationFileCommunication;
            }

            FileHandler.VFile storedFile = null;
            SessionFile sessionFile = null;
            
            if (fileCommunication != null && fileCommunication.RENLATORFile != null)
            {
                if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                {
                    storedFile = fileCommunication.RENLATORFile.GetFile(moduleID.ToString(), "T" + tableID + "L" + LanguageNumber);
                }
                else
                    storedFile = fileCommunication.RENLATORFile.GetFile(moduleID.ToString(), tableID.ToString());
            }

            // Session storage is checked when the package has no copy, and always when updating. A
            // session file that is found replaces the package copy.
            if (storedFile == null || updateToStorage)
            {
                if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                {
                    sessionFile = GetFile((ushort)moduleID, "T" + tableID + "L" + LanguageNumber);
                }
                else
                    sessionFile = GetFile((ushort)moduleID, tableID.ToString());

                if (sessionFile != null)
                    storedFile = sessionFile.File;
            }

            // Example: GetDataTable(4, 12, false, s) with a session entry stored under a different
            // ID fails the first test. Because updateToStorage is true, the second test fails too,
            // so the table is read again from the drive.
            if ((updateToStorage && sessionFile != null && sessionFile.SessionID == sessionID)
                 || (storedFile != null && !updateToStorage))
            {
                if (storedFile is FileHandler.VDBFile)
                {
                    // A VDB file whose DataSet lacks the expected table name falls through to a
                    // drive load.
                    if (((FileHandler.VDBFile)storedFile).FileContent.Tables.Contains(dataTableName))
                        return ((FileHandler.VDBFile)storedFile).FileContent.Tables[dataTableName];
                }
                else if (storedFile is FileHandler.VBNFile)
                    return ((FileHandler.VBNFile)storedFile).AsDataTable;
            }

            // Reached when nothing suitable is stored.
            return LoadTableFromDrive(moduleID, tableID, loadIndexingTable, dataTableName, fileCommunication, sessionID);
        }
		
        /// <summary>
        /// Loads table from the drive. The result is saved to a storage object and the original file handler is updated.
        /// </summary>
        /// <param name="moduleID"></param>
        /// <param name="tableID"></param>
        /// <param name="dataTableName"></param>
        /// <param name="fileCommunication"></param>
        /// <returns></returns>
        private DataTable LoadTableFromDrive(int moduleID, int tableID, bool loadIndexingTable, string dataTableName, VCX_RENLATOR.PackageWrapper fileCommunication, Guid sessionID)
        {
            // Text tables refresh LanguageNumber first, so the storage key and the package entry
            // both carry the drive's current language.
            if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
            {
                UpdateLanguageNumber();

                // A version of at least 11 reported for object 102 selects the column-wise fast
                // load; otherwise the slower paths below run.
                if (m_extMsgIntf.GetObjectVersion(102) >= 11)
                {
                    return FastLoadVDBTableFromDrive(moduleID, tableID, loadIndexingTable, dataTableName, fileCommunication, sessionID);
                    
                }

                int rowCount;
                List<FileHandler.TableColumn> columnInfo = GetTableInfo(moduleID, tableID, loadIndexingTable, out rowCount);

                // An empty table returns a new unnamed DataTable and nothing is stored, so the
                // next request goes back to the drive.
                if (rowCount == 0)
                    return new DataTable();



                DataSet tableSet = new DataSet();

                DataTable table = new DataTable(dataTableName);
                foreach (FileHandler.TableColumn col in columnInfo)
                {
                    table.Columns.Add(col.Name);
                }

                // Drive rows are numbered from 1.
                for (int row = 1; row <= rowCount; row++)
                {
                    DataRow curRow = table.NewRow();
                    foreach (FileHandler.TableColumn col in columnInfo)
                    {
                        string cell = string.Empty;
                        if (m_extMsgIntf.GetCellAsString(m_userID, moduleID, tableID, row, col.Name, ref cell))
                        {
                            // The two-character sequence backslash-n is turned into a line feed.
                            curRow[col.Name] = cell.Replace("\\n", ((char)0x0A).ToString());
                        }
                        else
                        {
                            // A failed cell is left empty and logged as a warning, rather than
                            // aborting the load.
                            curRow[col.Name] = "";
                            EventStorage.AddEvent(new DCTEvent("Error loading table row, M" + moduleID + ", T" + tableID + ", R" + row + ", column " + col.Name + ".", DCTEvent.EventType.Warning));
                        }
                    }

                    table.Rows.Add(curRow);
                }

                tableSet.Tables.Add(table);
                FileHandler.VDBFile storedFile = new FileHandler.VDBFile(tableSet);
                // The result is saved to session storage. If a package file is open, it is saved
                // there too and the package is marked as changed.
                AddFile((ushort)moduleID, "T" + tableID + "L" + LanguageNumber, storedFile, sessionID);
                if (fileCommunication != null && fileCommunication.RENLATORFile != null)
                {
                    fileCommunication.RENLATORFile.AddFile(moduleID.ToString(), "T" + tableID + "L" + LanguageNumber, storedFile);
                    fileCommunication.PackageChanged = true;
                }

                return table;
            }
            else
            {

                if (m_extMsgIntf.GetObjectVersion(102) >= 11)
                {
                    return FastLoadVBNTableFromDrive(moduleID, tableID, loadIndexingTable, dataTableName, fileCommunication, sessionID);
                }

                int rowCount = 0;

                List<FileHandler.TableColumn> columnInfo = GetTableInfo(moduleID, tableID, loadIndexingTable, out rowCount);

                if (rowCount == 0)
                    return new DataTable();

                // Row size is the sum of the column sizes; each row adds exactly that many bytes
                // to the buffer.
                ushort rowSize = 0;
                foreach (FileHandler.TableColumn col in columnInfo)
                {
                    rowSize += col.Size;
                }

                List<byte[]> tableRows = new List<byte[]>();

                byte[] loadedTable = new byte[0];
                byte[] concatTable = null;

                byte[] readRow = new byte[0];
                for (int rowID = 1; rowID <= rowCount; rowID++)
                {
                    // Any row that cannot be read aborts the whole load.
                    if (m_extMsgIntf.GetRow(m_userID, moduleID, tableID, rowID, ref readRow))
                    {
                        tableRows.Add(readRow);
                    }
                    else
                    {
                        throw new Exception("Error loading row.");
                    }

                    // The buffer grows by one row each pass by copying rowSize bytes from readRow;
                    // a reply shorter than rowSize makes Array.Copy throw.
                    concatTable = new byte[loadedTable.Length + rowSize];
                    Array.Copy(loadedTable, concatTable, loadedTable.Length);
                    Array.Copy(readRow, 0, concatTable, loadedTable.Length, rowSize);
                    loadedTable = concatTable;
                }

                //  Save it in a file
                FileHandler.VBNHeader fileHeader = new FileHandler.VBNHeader(0x01, rowSize, columnInfo, (byte)columnInfo.Count, (ushort)rowCount);
                // The header is given 0x01, the row size, the layout, the column count cast to
                // byte and the row count cast to ushort.
                FileHandler.VBNFile storedFile = new FileHandler.VBNFile((uint)(ushort)tableID, fileHeader, loadedTable);
                AddFile((ushort)moduleID, tableID.ToString(), storedFile, sessionID);
                if (fileCommunication != null && fileCommunication.RENLATORFile != null)
                {
                    fileCommunication.RENLATORFile.AddFile(moduleID.ToString(), tableID.ToString(), storedFile);
                    fileCommunication.PackageChanged = true;
                }
                // Returned through the VBN file's DataTable view, the same view used when a stored
                // VBN file is served.
                return storedFile.AsDataTable;
            }
        }

        /// <summary>
        /// Uses Get column method to load a table from the driver.
        /// </summary>
        /// <param name="moduleID"></param>
        /// <param name="tableID"></param>
        /// <param name="dataTableName"></param>
        /// <param name="fileCommunication"></param>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        private DataTable FastLoadVDBTableFromDrive(int moduleID, int tableID, bool loadIndexingTable, string dataTableName, VCX_RENLATOR.PackageWrapper fileCommunication, Guid sessionID)
        {
            // Produces the same stored result as the text branch of LoadTableFromDrive, but first
            // tries to read the table column by column.
            int rowCount = 0;

            List<FileHandler.TableColumn> columnInfo = GetTableInfo(moduleID, tableID, loadIndexingTable, out rowCount);

            if (rowCount == 0)
                return new DataTable();

            FileHandler.VFile loadedFile = null;

            // If the column reader fails, the table is rebuilt cell by cell as in the slow path,
            // with the same empty-cell warnings.
            if (!readTableUsingGetColumn(m_extMsgIntf, rowCount, moduleID, tableID, columnInfo, dataTableName, ref loadedFile))
            {
                RendaNia.EventReporting.EventStorage.AddEvent(new RendaNia.EventReporting.DCTEvent(String.Format("Could not read by cols M={0}, T={1}, reading by cells...", moduleID, tableID), RendaNia.EventReporting.DCTEvent.EventType.Debug));

                DataSet tableSet = new DataSet();

                DataTable table = new DataTable(dataTableName);
                foreach (FileHandler.TableColumn col in columnInfo)
                {
                    table.Columns.Add(col.Name);
                }

                for (int row = 1; row <= rowCount; row++)
                {
                    DataRow curRow = table.NewRow();
                    foreach (FileHandler.TableColumn col in columnInfo)
                    {
                        string cell = string.Empty;
                        if (m_extMsgIntf.GetCellAsString(m_userID, moduleID, tableID, row, col.Name, ref cell))
                        {
                            curRow[col.Name] = cell.Replace("\\n", ((char)0x0A).ToString());
                        }
                        else
                        {
                            curRow[col.Name] = "";
                            EventStorage.AddEvent(new DCTEvent("Error loading table row, M" + moduleID + ", T" + tableID + ", R" + row + ", column " + col.Name + ".", DCTEvent.EventType.Warning));
                        }
                    }

                    table.Rows.Add(curRow);
                }

                tableSet.Tables.Add(table);
                loadedFile = new FileHandler.VDBFile(tableSet);
            }


            AddFile((ushort)moduleID, "T" + tableID + "L" + LanguageNumber, loadedFile, sessionID);
            if (fileCommunication != null && fileCommunication.RENLATORFile != null)
            {
                fileCommunication.RENLATORFile.AddFile(moduleID.ToString(), "T" + tableID + "L" + LanguageNumber, loadedFile);
                fileCommunication.PackageChanged = true;
            }

            // Tables[0] is returned, which on either route is the table named dataTableName.
            return ((FileHandler.VDBFile)loadedFile).FileContent.Tables[0];
        }

        /// <summary>
        /// Uses Get column method to load a table from the driver.
        /// </summary>
        /// <param name="moduleID"></param>
        /// <param name="tableID"></param>
        /// <param name="dataTableName"></param>
        /// <param name="fileCommunication"></param>
        /// <param name="sessionID"></param>
        /// <returns></returns>
        private DataTable FastLoadVBNTableFromDrive(int moduleID, int tableID, bool loadIndexingTable, string dataTableName, VCX_RENLATOR.PackageWrapper fileCommunication, Guid sessionID)
        {
            // Non-text counterpart: tries the column reader first and falls back to reading packed
            // rows one at a time.
            int rowCount = 0;

            List<FileHandler.TableColumn> columnInfo = GetTableInfo(moduleID, tableID, loadIndexingTable, out rowCount);

            ushort rowSize = 0;
            foreach (FileHandler.TableColumn col in columnInfo)
            {
                rowSize += col.Size;
            }

            if (rowCount == 0)
                return new DataTable();

            FileHandler.VFile loadedFile = null;

            // The fallback concatenates rowSize bytes per row, as in LoadTableFromDrive, and any
            // unreadable row aborts the load.
            if (!readTableUsingGetColumn(m_extMsgIntf, rowCount, moduleID, tableID, columnInfo, dataTableName, ref loadedFile))
            {
                RendaNia.EventReporting.EventStorage.AddEvent(new RendaNia.EventReporting.DCTEvent(String.Format("Could not read by cols M={0}, T={1}, reading by rows...", moduleID, tableID), RendaNia.EventReporting.DCTEvent.EventType.Debug));

                byte[] loadedTable = new byte[0];
                List<byte[]> tableRows = new List<byte[]>();

                byte[] concatTable = null;

                byte[] readRow = new byte[0];
                for (int rowID = 1; rowID <= rowCount; rowID++)
                {
                    if (m_extMsgIntf.GetRow(m_userID, moduleID, tableID, rowID, ref readRow))
                    {
                        tableRows.Add(readRow);
                    }
                    else
                    {
                        throw new Exception("Error loading row.");
                    }

                    concatTable = new byte[loadedTable.Length + rowSize];
                    Array.Copy(loadedTable, concatTable, loadedTable.Length);
                    Array.Copy(readRow, 0, concatTable, loadedTable.Length, rowSize);
                    loadedTable = concatTable;
                }

                //  Save it in a file
                FileHandler.VBNHeader fileHeader = new FileHandler.VBNHeader(0x01, rowSize, columnInfo, (byte)columnInfo.Count, (ushort)rowCount);
                loadedFile = new FileHandler.VBNFile((uint)(ushort)tableID, fileHeader, loadedTable);
            }

            AddFile((ushort)moduleID, tableID.ToString(), loadedFile, sessionID);
            if (fileCommunication != null && fileCommunication.RENLATORFile != null)
            {
                fileCommunication.RENLATORFile.AddFile(moduleID.ToString(), tableID.ToString(), loadedFile);
                fileCommunication.PackageChanged = true;
            }

            // Both routes leave a VBN file, so the cast holds and the DataTable view is returned.
            return ((FileHandler.VBNFile)loadedFile).AsDataTable;
        }

        /// <summary>
        /// Fills the whole table with ReadColumn requests. Each reply gives, per requested column,
        /// the bytes per cell and a run of cell bytes starting at the requested row. Cells are
        /// copied into per-row buffers at the column's offset or, for text tables, decoded as UTF-8
        /// and appended to per-row strings. A reply may end partway through a cell; the next
        /// request then starts at that row, with extraBytes as the offset into the cell. Any
        /// inconsistency returns false.
        /// </summary>
        private bool readTableUsingGetColumn(EMI.ExternalMessageInterface2 emi, int rowCount, int moduleID, int tableID, List<FileHandler.TableColumn> columns, string dataTableName, ref FileHandler.VFile loadedFile)
        {
            IList<int> byteSizes = null;
            IList<IList<byte>> values = null;

            try
            {
                List<byte[]> rowBuffers = new List<byte[]>();

                //add empty rows for rowCount
                List<string> tableString = new List<string>();
                int colCount = columns.Count;

                // Allocates one zeroed buffer and one empty string per row up front, so cells that
                // are never written stay zero or empty.
                for (int r = 0; r < rowCount; r++)
                {
                    setRowData(r + 1, new byte[RowLength(columns)], rowBuffers);
                    tableString.Add(string.Empty);
                }

                int row = 1;
                ushort extraBytes = 0;
                ushort extraLength = 0;
                
                List<int> columnIndexes = new List<int>();

                // All columns are requested at once by 1-based index, and extraLength accumulates
                // to the full row size.
                for (int c = 0; c < columns.Count; c++)
                {
                    extraLength += columns[c].Size;
                    columnIndexes.Add(c + 1);
                }

                // Each pass sends one request for the remaining columns, starting at the current
                // row, and consumes the whole reply.
                while (true)
                {
                    //  Find out byte sizes of each column
                    bool ok = m_extMsgIntf.ReadColumn(m_userID, moduleID, tableID, row, extraBytes, columnIndexes, ref byteSizes, ref values);
                    if (!ok)
                    {
                        //  Signal error
                        RendaNia.EventReporting.EventStorage.AddEvent(new RendaNia.EventReporting.DCTEvent(String.Format("Error when sending read table(mt={0},{1}) col message to drive table.", moduleID, tableID), RendaNia.EventReporting.DCTEvent.EventType.Warning));
                        return false;
                    }

                    // A reply whose two lists differ in length, or that has more columns than were
                    // requested, is rejected.
                    if (byteSizes.Count != values.Count || byteSizes.Count > columnIndexes.Count)
                    {
                        //unable to read by cols
                        Console.WriteLine(String.Format("Invalid answer message(byteSizes.Count={0}, values.Count={1}, columnIndexes.Count={2}) for datatable get column indexes message in table mt={3},{4}.", byteSizes.Count, values.Count, columnIndexes.Count, moduleID, tableID));
                        return false;
                    }

                    ushort firstRowExtraBytes = 0;
                    bool firstRowWritten = false;

                    // When the previous reply stopped inside a cell, the first firstRowExtraBytes
                    // bytes of this reply finish it. With 8 bytes per cell and extraBytes 3, the
                    // first 5 bytes go to offsets 3 to 7 of that cell.
                    if (extraBytes > 0)
                        firstRowExtraBytes = (ushort)(byteSizes[0] - extraBytes);
                   
                    while (values.Count > 0)
                    {

                        int colIndex = columnIndexes[0];
                        int colByteSize = byteSizes[0];
                        int colSize = columns[colIndex - 1].Size;

                        // For text tables the reported byte size is used as the column size, so
                        // the size check below cannot fail for them.
                        if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                        { colSize = colByteSize; }

                        // Counts the whole cells after the leading part and the bytes left over.
                        // With 23 bytes, 5 leading and 4 per cell: rows = 18 / 4 = 4, with 2 bytes
                        // left over.
                        int rows = (values[0].Count - firstRowExtraBytes)/colByteSize;
                        ushort rowLeftOvers = (ushort)((values[0].Count - firstRowExtraBytes) % colByteSize);

                        // A cell wider than the column's layout size would overrun the row buffer,
                        // so the reply is rejected.
                        if (colByteSize > colSize)
                        {
                            Console.WriteLine(String.Format("Invalid byte size({0}>{1}) for column index={2} in table mt={3},{4}.", colByteSize, colSize, colIndex, moduleID, tableID));
                            return false;
                        }

                        // A reply may reach at most the last row; row + rows equal to rowCount + 1
                        // means it ends exactly at the end of the table.
                        if (row + rows > rowCount + 1)
                        {
                            Console.WriteLine(String.Format("Too many rows(firstRow={5}, rows={0}, tableRows={1}) in data for column index={2} in table mt={3},{4}.", rows, rowCount, colIndex, moduleID, tableID, row));
                            return false;
                        }

                        int colOffset;
                        // colOffset is the sum of the sizes of the columns before this one.
                        GetColumn(columns, colIndex, out colOffset);

                        if (colOffset < 0)
                        {
                            Console.WriteLine(String.Format("Invalid column offset for column{0} in table mt={1},{2}.", colIndex, moduleID, tableID));
                            return false;
                        }

                        // The leading part is written once per reply. The current row then
                        // advances past the completed cell.
                        if (firstRowExtraBytes != 0 && !firstRowWritten)
                        {
                            byte[] row1 = getRowData(row, rowCount, columns, rowBuffers);

                            if (!CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                            {
                                for (int i = 0; i < firstRowExtraBytes; i++)
                                {
                                    row1[colOffset + extraBytes + i] = values[0][i];
                                }
                            }
                            else
                            {
                                string NewCellData = Encoding.UTF8.GetString(new List<byte>(values[0]).ToArray(), 0, firstRowExtraBytes);
                                tableString[row - 1] += NewCellData;
                            }

                            row++;
                            firstRowWritten = true;
                        }

                        // Full cells go to consecutive rows starting at the current one. Non-text
                        // bytes are copied into place; text bytes are decoded and appended.
                        for (int newrow = 0; newrow < rows; newrow++)
                        {
                            byte[] row2 = getRowData(row + newrow, rowCount, columns, rowBuffers);
                            if (!CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                            {
                                for (int i = 0; i < byteSizes[0]; i++)
                                {
                                    //write colum data
                                    row2[colOffset + i] = values[0][firstRowExtraBytes + (newrow * colByteSize) + i];
                                }
                            }
                            else
                            {
                                string NewCellData = Encoding.UTF8.GetString(new List<byte>(values[0]).ToArray(), firstRowExtraBytes + (newrow * colByteSize), colByteSize);
                                tableString[row + newrow - 1] += NewCellData;
                            }
                        }

                        // Only the last column in a reply can end mid-cell. Its leftover bytes go
                        // to the start of the next row's cell. A zero last byte treats the cell as
                        // complete, so the next request starts with no offset; a non-zero one sets
                        // extraBytes to the leftover count.
                        if (values.Count == 1 && rowLeftOvers != 0)
                        {
                            byte[] rowlast = getRowData(row + rows, rowCount, columns, rowBuffers);
                            byte lastByte = 0;

                            for (int i = 0; i < rowLeftOvers; i++)
                            {
                                lastByte = values[0][firstRowExtraBytes + (rows * colByteSize) + i];
                                if (!CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                                    rowlast[colOffset + i] = lastByte;
                            }
                            if (CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                            {
                                string NewCellData = Encoding.UTF8.GetString(new List<byte>(values[0]).ToArray(), firstRowExtraBytes + (rows * colByteSize), rowLeftOvers);
                                tableString[row + rows - 1] += NewCellData;
                            }
                            if (lastByte == 0)
                            {
                                extraBytes = 0;
                            }
                            else
                            {
                                extraBytes = rowLeftOvers;
                            }
                            rowLeftOvers = 0;


                        }
                        else
                        {
                            extraBytes = 0;
                        }

                        // The column is complete once its rows reach the end of the table. It is
                        // removed from the front of all three lists, and the row resets to 1 for
                        // the next column in the same reply.
                        if (row + rows >= rowCount + 1)
                        {
                            if (row + rows > rowCount + 1)
                            {
                                Console.WriteLine(String.Format("Read too many rows({0}>{1}) for column index {2}.", row + rows, rowCount + 1, columnIndexes[0]));
                            }
                            columnIndexes.RemoveAt(0);
                            byteSizes.RemoveAt(0);
                            values.RemoveAt(0);

                            row = 1;

                        }
                        else
                        {
                            // Otherwise the reply ran out mid-column. The rest of the reply is
                            // discarded, with a console note if other columns were in it, and the
                            // next request resumes this column at row + rows.
                            if (byteSizes.Count != 1 || values.Count != 1)
                            {
                                Console.WriteLine(String.Format("Datatable get column message hadn't enough rows for column index{0}.", columnIndexes[0]));
                            }

                            byteSizes.Clear();
                            values.Clear();
                            row += rows;
                        }
                    }

                    // The outer loop ends only when every column has been completed.
                    if (columnIndexes.Count <= 0) break;
                }

                //All the rows are gotten,form the table

                byte[] loadedTable = new byte[0];

                // Non-text: the row buffers are joined in order into one byte array for a VBN file
                // whose header uses the full row size.
                if (!CommUtils.WelvoviaDefinitions.IsTextTable(tableID))
                {
                    foreach (byte[] rowBytes in rowBuffers)
                    {
                        loadedTable = Combine(loadedTable, rowBytes);
                    }

                    FileHandler.VBNHeader fileHeader = new FileHandler.VBNHeader(0x01, extraLength, columns, (byte)columns.Count, (ushort)rowCount);
                    loadedFile = new FileHandler.VBNFile((uint)(ushort)tableID, fileHeader, loadedTable);
                }
                else
                {

                    DataSet tableSet = new DataSet();

                    DataTable table = new DataTable(dataTableName);
                    foreach (FileHandler.TableColumn col in columns)
                    {
                        table.Columns.Add(col.Name);
                    }

                    // Text: each per-row string fills only the first column. It is cut at the
                    // first NUL character, and backslash-n sequences become line feeds.
                    foreach (String cell in tableString)
                    {
                        DataRow recreatedRow = table.NewRow();

                        if (cell.Contains("\0"))
                        {
                            recreatedRow[0] = cell.Substring(0, cell.IndexOf('\0')).Replace("\\n", ((char)0x0A).ToString());
                        }
                        else
                        {
                            recreatedRow[0] = cell.Replace("\\n", ((char)0x0A).ToString());
                        }

                        table.Rows.Add(recreatedRow);
                    }
                    tableSet.Tables.Add(table);
                    loadedFile = new FileHandler.VDBFile(tableSet);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception is logged as a warning and reported as failure, so the caller uses
                // its slower read path.
                RendaNia.EventReporting.EventStorage.AddEvent(new RendaNia.EventReporting.DCTEvent("Column parser exception." + RendaNia.EventDefinitionManager.FormatException(e.Message), RendaNia.EventReporting.DCTEvent.EventType.Warning));

                return false;
            }

        }

        /// <summary>
        /// columnIndex is 1-based; a column counts as a string when its IEC type is not numeric.
        /// </summary>
        private bool IsStringType(int columnIndex, List<FileHandler.TableColumn> columns)
        {
            return !(m_typeConverter.IsNumeric(columns[columnIndex-1].IECType));
        }
        /// <summary>
        /// Returns a new array holding first followed by second; neither input is changed.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            byte[] ret = new byte[first.Length + second.Length];
            Buffer.BlockCopy(first, 0, ret, 0, first.Length);
            Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
            return ret;
        }
        /// <summary>
        /// index is 1-based, and an index past count returns null. A missing buffer is created
        /// zero-filled on first access.
        /// </summary>
        private byte[] getRowData(int index, int count, List<FileHandler.TableColumn> columns, List<byte[]> rows)
        {
            index--;
            if (index >= count)
            { return null; }

            if (rows[index] == null)
            {
                rows[index] = new byte[RowLength(columns)];

            }

            return rows[index];

        }
        /// <summary>
        /// Computes the offset of a 1-based column: with sizes 2, 4 and 1, column 3 starts at 6 and
        /// column 1 at 0.
        /// </summary>
        private void GetColumn(List<FileHandler.TableColumn> columns, int colIndex, out int colOffset)
        {
            colOffset = 0;
            colIndex--;
            for (int i = 0; i < colIndex; i++)
            {
                colOffset += (int)columns[i].Size;
            }
        }
        /// <summary>
        /// Total bytes in one packed row, which is the sum of every column size.
        /// </summary>
        private int RowLength(List<FileHandler.TableColumn> columns)
        {
            int i = 0;

            foreach (FileHandler.TableColumn col in columns)
            {
                i += col.Size;
            }

            return i;
        }
        /// <summary>
        /// Stores data at a 1-based index, padding the list with nulls until the slot exists. Index
        /// 3 on an empty list adds three nulls and then sets the third.
        /// </summary>
        private void setRowData(int index, byte[] data, List<byte[]> rows)
        {
            while (rows.Count < index)
            {
                rows.Add(null);
            }
            rows[index - 1] = data;
        }

        /// <summary>
        /// Uses stored copies whatever their session; the new session ID only tags a table that has
        /// to be loaded.
        /// </summary>
        private DataRow GetStoredDataTableRow(int moduleID, int tableID, int rowID)
        {
            return GetStoredDataTableRow(moduleID, tableID, rowID, false, Guid.NewGuid());
        }

        private DataRow GetStoredDataTableRow(int moduleID, int tableID, int rowID, bool updateToStorage, Guid sessionID)
        {
            DataTable loadedTable = GetStoredDataTable(moduleID, tableID, updateToStorage, sessionID, true);
            // rowID is 1-based. A row past the end gives a new empty row with the table's columns
            // that is not added to the table.
            if (loadedTable.Rows.Count >= rowID)
                return loadedTable.Rows[rowID - 1];

            DataRow row =loadedTable.NewRow();
            return row;
        }
	}
}
