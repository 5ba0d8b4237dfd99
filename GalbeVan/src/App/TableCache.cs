/*
 * Loads device tables identified by a control id and a target id, turns them into DataTables and
 * keeps them in memory for reuse. Callers come in through FindItem and GetItems. These either load
 * a whole table through LoadTable or read single rows through GetEntryRow. A whole-table load
 * tries the package's RENLATORFile first, then cachedFiles, and falls back to a device read in
 * LoadTableFromDevice. Device data comes from packageSource cell by cell, record by record, or in
 * bulk through TryReadFullTable, and each finished file is stored in cachedFiles and, when a
 * package is set, in that package. Column layouts come from GetColumns, which builds and registers
 * one description per pair in Tables, helped by a header table loaded on first use.
 */
namespace App {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Data;
    using FileHandler;
    using CommUtils;

/// <summary>
/// Holds two long-lived maps: Tables for column descriptions and cachedFiles for loaded files. Code
/// in this class only ever adds to them, and it replaces a cached file only when AddToCache
/// receives a key that is already present.
/// </summary>
public class TableCache : IItemRepository {
    /// <summary>
    /// Communication implementation
    /// </summary>
    private DbSettings packageSource;
    /// <summary>
    /// Selects the binary description reader
    /// </summary>
    private bool useAlternateReader;
    /// <summary>
    /// IEC type converter.
    /// </summary>
    private IECTypeConverter converter = new IECTypeConverter();
    /// <summary>
    /// Files read from the device, keyed first by control id and then by a file key. The key is the
    /// target id as text or, for language-dependent targets, a key that also carries
    /// LanguageNumber. Each FileSession pairs the file with the session Guid it was loaded for, and
    /// GetEntryRow and LoadTable compare that Guid to decide whether the entry may be reused.
    /// </summary>
    private Dictionary<UInt16, Dictionary<string, FileSession>> cachedFiles;
    /// <summary>
    /// Column description tables keyed by the control id shifted left plus the target id.
    /// RegisterTable is the only writer in this class and adds a key only when it is absent, so the
    /// first table stored for a pair keeps that slot. Because the field is public, outside code can
    /// also change it.
    /// </summary>
    public Hashtable Tables = new Hashtable();
    /// <summary>
    /// Filled by GetColumns when a qualifying call finds it null, and read by RegisterTable. While
    /// it is null, RegisterTable stores a table only under its own pair.
    /// </summary>
    private DataTable headerTable;
    /// <summary>
    /// Passed as the first argument to the packageSource table, cell and record reads, so all of
    /// them address the same source.
    /// </summary>
    private int sourceId;
    /// <summary>
    /// Static, so it counts ReadLanguageNumber calls across all instances rather than per cache.
    /// </summary>
    private static int initCount = 0;
    /// <summary>
    /// Application package file
    /// </summary>
    private PackageDocument applicationFileCommunication = null;
    /// <summary>
    /// System software package file
    /// </summary>
    private PackageDocument systemSWFileCommunication = null;
    /// <summary>
    /// Language number
    /// </summary>
    private int languageNumber;
    /// <summary>
    /// The language passed here is only a starting value. ReadLanguageNumber overwrites
    /// LanguageNumber whenever the device returns a number that parses, before language-dependent
    /// tables are loaded.
    /// </summary>
    public TableCache(DbSettings source, int id, int language) : base() {
        // Read once and stored. GetColumns uses it, for targets that are not language-dependent,
        // to pick GetBinaryTableDescription over GetTableDescription; the value stays fixed for
        // the life of this instance.
        useAlternateReader = ResourceReader.ReadInt32(12945) != 0;
        cachedFiles = new Dictionary<UInt16, Dictionary<string, FileSession>>();
        LanguageNumber = language;
        this.packageSource = source;
        sourceId = id;
    }
    /// <summary>
    /// Application package file
    /// </summary>
    public PackageDocument ApplicationFileCommunication {
        get {
            return applicationFileCommunication;
        }
        set {
            applicationFileCommunication = value;
        }
    }
    /// <summary>
    /// System software package file
    /// </summary>
    public PackageDocument SystemSWFileCommunication {
        get {
            return systemSWFileCommunication;
        }
        set {
            systemSWFileCommunication = value;
        }
    }
    /// <summary>
    /// Language number
    /// </summary>
    public int LanguageNumber {
        // The getter is private, so outside code can set the language but only this class reads
        // it. It reads it to build the language-dependent cache and package keys.
        private get {
            return languageNumber;
        }
        set {
            languageNumber = value;
        }
    }
    /// <summary>
    /// Returns the live dictionary, not a copy, so changes made through it alter what GetFromCache,
    /// LoadTable and ListItems see.
    /// </summary>
    public Dictionary<UInt16, Dictionary<string, FileSession>> CachedFiles {
        get {
            return cachedFiles;
        }
    }
    /// <summary>
    /// Creates the inner dictionary the first time a control id is seen, then stores the file under
    /// fileKey together with sessionId.
    /// </summary>
    public void AddToCache(UInt16 controlId, string fileKey, VFile file, Guid sessionId) {
        Dictionary<string, FileSession> files = new Dictionary<string, FileSession>();
        if (cachedFiles.ContainsKey(controlId)) {
            files = cachedFiles[controlId];
        }
        else {
            cachedFiles.Add(controlId, files);
        }
        // A key that is already present is removed before the add, because Dictionary.Add throws
        // on duplicates, so the newest file and session replace the old ones. Adding key "7" with
        // session A and then with session B leaves one entry holding session B.
        if (files.ContainsKey(fileKey)) {
            bool removed = files.Remove(fileKey);
        }
        files.Add(fileKey, new FileSession(file, sessionId));
    }
    /// <summary>
    /// Returns null when either the control id or the file key is absent, so callers check for null
    /// rather than catch an exception. It does not look at the session; callers compare that
    /// themselves.
    /// </summary>
    public FileSession GetFromCache(UInt16 controlId, string fileKey) {
        Dictionary<string, FileSession> files = null;
        if (cachedFiles.ContainsKey(controlId)) {
            files = cachedFiles[controlId];
        }
        else {
            return null;
        }
        if (files.ContainsKey(fileKey)) {
            return files[fileKey];
        }
        return null;
    }
    /// <summary>
    /// Stores a description table under its own pair and, when headerTable is loaded, under every
    /// other pair that shares the same link value in the header. A later description request for a
    /// linked pair then finds this table in Tables and skips the device read.
    /// </summary>
    private void RegisterTable(System.Data.DataTable table, int controlId, int targetId) {
        int linkedControlId = ResourceReader.ReadInt32(11537);
        int linkedTargetId = ResourceReader.ReadInt32(11541);
        // The key is controlId shifted left by a resource amount, plus targetId. Two pairs get
        // different keys only while targetId stays below one shifted by that amount. The same
        // formula is repeated at every Tables access in this class, and each copy must read the
        // same shift, or lookups miss what RegisterTable stored.
        if (!Tables.ContainsKey((controlId << ResourceReader.ReadInt32(11545)) + targetId)) {
            Tables.Add((controlId << ResourceReader.ReadInt32(11549)) + targetId, table);
        }
        string link = "";
        // The own-pair entry is added before this try. If a header value fails to convert to an
        // int, the exception is swallowed and only the linked pairs handled so far are registered,
        // while the caller still gets its table.
        try {
            if (headerTable != null) {
                // The first header row whose two id columns, compared as text, equal controlId and
                // targetId supplies the link value. Later matching rows are ignored because of the
                // break.
                foreach (DataRow headerRow in headerTable.Rows) {
                    if (headerRow[StringResources.ReadString(4830)].ToString() == controlId.ToString()) {
                        if (headerRow[StringResources.ReadString(4855)].ToString() == targetId.ToString()) {
                            link = headerRow[StringResources.ReadString(18009)].ToString();
                            break;
                        }
                    }
                }
                // This pass is skipped when no header row matched or the link is empty, so rows
                // without a link value do not receive this description.
                foreach (DataRow linkedRow in headerTable.Rows) {
                    if (link != "" && link == linkedRow[StringResources.ReadString(18009)].ToString()) {
                        linkedControlId = System.Convert.ToInt32(linkedRow[StringResources.ReadString(4830)].ToString());
                        linkedTargetId = System.Convert.ToInt32(linkedRow[StringResources.ReadString(4855)].ToString());
                        if (!Tables.ContainsKey((linkedControlId << ResourceReader.ReadInt32(11553)) + linkedTargetId)) {
                            Tables.Add((linkedControlId << ResourceReader.ReadInt32(11557)) + linkedTargetId, table);
                        }
                    }
                }
            }
        }
        catch (System.Exception) {
        }
    }
    /// <summary>
    /// Convenience overload that drops the record count. The value assigned before the call is
    /// overwritten through the out parameter.
    /// </summary>
    public List<TableColumn> GetColumns(int controlId, int targetId, bool loadHeader) {
        int recordCount = ResourceReader.ReadInt32(11561);
        return GetColumns(controlId, targetId, loadHeader, out recordCount);
    }
    /// <summary>
    /// Returns the columns of a table in description order, with size, IEC type and name per
    /// column, and reports the record count through the out parameter. When the count is zero it
    /// returns an empty list without reading any description.
    /// </summary>
    public List<TableColumn> GetColumns(int controlId, int targetId, bool loadHeader, out int recordCount) {
        try {
            if (headerTable == null) {
                // Only on the very first pass
                if (loadHeader && controlId != ResourceReader.ReadInt32(11565) && targetId != ResourceReader.ReadInt32(11569)) {
                    // Double-checked under a lock on this instance, so concurrent first calls fill
                    // headerTable through GetItems just once. The outer null check keeps later
                    // calls from taking the lock.
                    lock (this) {
                        if (headerTable == null) {
                            headerTable = GetItems(ResourceReader.ReadInt32(11573), ResourceReader.ReadInt32(11577), ResourceReader.ReadInt32(11581) != 0, System.Guid.NewGuid());
                        }
                    }
                }
            }
            recordCount = ResourceReader.ReadInt32(11585);
            // The recordCount filled by reference here is what the rest of this method, and every
            // caller of the out overload, uses to decide whether the table is empty.
            bool found = packageSource.c3127c50a75afb9c2a052dc5efd7fa157(sourceId, controlId, targetId, ref recordCount);
            if (recordCount == 0) {
                return new List<TableColumn>();
            }
            System.Data.DataTable description = null;
            // Language-dependent targets, as judged by
            // LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733, use the text reader. Other targets
            // use the binary reader only when useAlternateReader is set. Both readers look in
            // Tables first, so a description already registered for the pair, possibly through a
            // link, is returned whichever branch runs.
            if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                description = GetTableDescription(controlId, targetId);
            }
            else if (useAlternateReader) {
                description = GetBinaryTableDescription(controlId, targetId);
            }
            else {
                description = GetTableDescription(controlId, targetId);
            }
            List<TableColumn> columns = new List<TableColumn>();
            UInt16 totalSize = (UInt16) ResourceReader.ReadInt32(11589);
            // Each description row becomes one TableColumn, in row order. ReadEntryRow and
            // TryReadFullTable rely on this order, because they place column values at offsets
            // that are running sums of the preceding sizes. A size or type that does not convert
            // to UInt16 throws and is rethrown by the catch below.
            for (int index = ResourceReader.ReadInt32(11593); index < description.Rows.Count; index += ResourceReader.ReadInt32(11597)) {
                TableColumn column = new FileHandler.TableColumn();
                column.Size = System.Convert.ToUInt16(description.Rows[index][StringResources.ReadString(14690)]);
                totalSize += column.Size;
                column.IECType = System.Convert.ToUInt16(description.Rows[index][StringResources.ReadString(4634)]);
                column.Name = description.Rows[index][StringResources.ReadString(4962)].ToString();
                columns.Add(column);
            }
            return columns;
        }
        catch (System.Exception ex) {
            // Every failure, including one thrown while reading the description, is rethrown as a
            // new Exception. Its text names controlId and targetId followed by the inner message,
            // and the original exception is not attached as InnerException.
            throw new System.Exception(StringResources.ReadString(18026) + controlId.ToString() + StringResources.ReadString(164) + targetId.ToString() + StringResources.ReadString(6172) + ex.Message);
        }
    }
    /// <summary>
    /// Reads the column descriptions of a table.
    /// </summary>
    public System.Data.DataTable GetTableDescription(int controlId, int targetId) {
        // Builds and registers the description only when the pair has no Tables entry. Otherwise
        // the registered table is returned as it is, which may be one stored for a linked pair.
        if (!Tables.ContainsKey((controlId << ResourceReader.ReadInt32(11629)) + targetId)) {
            System.Data.DataTable description = new System.Data.DataTable();
            System.Data.DataColumn labelColumn;
            labelColumn = description.Columns.Add(StringResources.ReadString(4962));
            System.Data.DataColumn dataTypeColumn;
            dataTypeColumn = description.Columns.Add(StringResources.ReadString(4634));
            System.Data.DataColumn recordLengthColumn;
            recordLengthColumn = description.Columns.Add(StringResources.ReadString(14690));
            string label = string.Empty;
            string dataType = StringResources.ReadString(369);
            int recordLength = ResourceReader.ReadInt32(11633);
            int index = ResourceReader.ReadInt32(11637);
            // Descriptions are read with the same packageSource call that ReadEntryRow uses for
            // single cells. Here it gets a fixed resource row number and the running index, as
            // text, in the column-name position. The label is read at index and the data type at
            // index plus a resource step, and the loop ends when the label read fails or returns
            // an empty label.
            while (packageSource.c855bd846e8bce5c6993632b68abed196(sourceId, controlId, targetId, ResourceReader.ReadInt32(11641), System.Convert.ToString(index), ref label)) {
                if (label == "") {
                    break;
                }
                // If the type read fails, the loop stops.
                if (packageSource.c855bd846e8bce5c6993632b68abed196(sourceId, controlId, targetId, ResourceReader.ReadInt32(11645), System.Convert.ToString(index + ResourceReader.ReadInt32(11649)), ref dataType)) {
                    // An empty type is replaced with the default type text before conversion, so
                    // the row still gets a numeric type. A type text that is not numeric makes
                    // Convert.ToInt32 throw out of this method.
                    if (dataType == "") {
                        dataType = StringResources.ReadString(369);
                    }
                    // The byte length of each column is derived from its type through
                    // converter.c16a48dec9511e2a1cde6d7650d09f06e rather than read from the
                    // device. It becomes the size that GetColumns copies into TableColumn.Size.
                    recordLength = converter.c16a48dec9511e2a1cde6d7650d09f06e(System.Convert.ToInt32(dataType));
                    index += ResourceReader.ReadInt32(11653);
                    System.Data.DataRow row = description.NewRow();
                    row[StringResources.ReadString(4962)] = label;
                    row[StringResources.ReadString(4634)] = System.Convert.ToInt32(dataType);
                    row[StringResources.ReadString(14690)] = System.Convert.ToInt32(recordLength);
                    description.Rows.Add(row);
                    label = string.Empty;
                    dataType = StringResources.ReadString(369);
                    recordLength = ResourceReader.ReadInt32(11657);
                }
                else {
                    break;
                }
            }
            // The DataTable name is built from resource text, controlId and targetId.
            string tableName = string.Empty;
            tableName += StringResources.ReadString(14824);
            tableName += controlId.ToString();
            tableName += StringResources.ReadString(5556);
            tableName += targetId.ToString();
            description.TableName = tableName;
            RegisterTable(description, controlId, targetId);
        }
        return Tables[(controlId << ResourceReader.ReadInt32(11661)) + targetId] as System.Data.DataTable;
    }
    /// <summary>
    /// Reads the description as a chain of binary blocks from packageSource and turns each embedded
    /// entry into a row. Each row has a label, a data type and a record length, the same three
    /// columns GetTableDescription produces.
    /// </summary>
    private DataTable GetBinaryTableDescription(int controlId, int targetId) {
        if (!Tables.ContainsKey((controlId << ResourceReader.ReadInt32(11665)) + targetId)) {
            System.Data.DataTable description = new System.Data.DataTable();
            System.Data.DataColumn labelColumn;
            labelColumn = description.Columns.Add(StringResources.ReadString(4962));
            System.Data.DataColumn dataTypeColumn;
            dataTypeColumn = description.Columns.Add(StringResources.ReadString(4634));
            System.Data.DataColumn recordLengthColumn;
            recordLengthColumn = description.Columns.Add(StringResources.ReadString(14690));
            int offset = ResourceReader.ReadInt32(11669);
            int total = ResourceReader.ReadInt32(11673);
            int block = ResourceReader.ReadInt32(11677);
            int retries = ResourceReader.ReadInt32(11681);
            while (true) {
                byte[] data = null;
                // Each block is requested at the current offset plus a resource amount, with a
                // fixed block length. A failed request throws, naming the pair and the offset that
                // failed.
                if (!packageSource.cd2eb238ff4fd2cae60a2527ed7e83045(sourceId, controlId, targetId, offset + ResourceReader.ReadInt32(11685), block, ref data)) {
                    throw new System.Exception(StringResources.ReadString(18087) + controlId.ToString() + StringResources.ReadString(164) + targetId.ToString() + StringResources.ReadString(18114) + offset);
                }
                // An empty block ends the read and returns the rows gathered so far without
                // calling RegisterTable. That description is therefore not kept in Tables, and the
                // next call for the pair reads the device again.
                if (data.Length == 0) {
                    return description;
                }
                // Each block starts with two two-byte values, each built as the first byte shifted
                // left plus the second. The first is added to offset to find where the next block
                // begins, and the second is the total that offset must reach.
                int position = ResourceReader.ReadInt32(11717);
                int value = data[position] << ResourceReader.ReadInt32(11725);
                position += ResourceReader.ReadInt32(11721);
                value += data[position];
                position += ResourceReader.ReadInt32(11729);
                offset += value;
                total = data[position] << ResourceReader.ReadInt32(11737);
                position += ResourceReader.ReadInt32(11733);
                total += data[position];
                position += ResourceReader.ReadInt32(11741);
                int dataType = ResourceReader.ReadInt32(11745);
                int recordLength = ResourceReader.ReadInt32(11749);
                string label = string.Empty;
                // The rest of the block is a run of entries: label bytes up to a zero byte, each
                // taken as one char, then a two-byte type and a two-byte record length. If a block
                // is cut after a label's zero byte, the data[position] reads that follow throw.
                // Label bytes left at the end of a block are dropped, because label is reset for
                // the next block.
                while (position < data.Length) {
                    if (data[position] != 0) {
                        label = label + (char) data[position];
                        position += ResourceReader.ReadInt32(11753);
                    }
                    else {
                        position += ResourceReader.ReadInt32(11757);
                        dataType = data[position] << ResourceReader.ReadInt32(11765);
                        position += ResourceReader.ReadInt32(11761);
                        dataType += data[position];
                        position += ResourceReader.ReadInt32(11769);
                        // Types strictly between two resource bounds are all mapped to one
                        // resource type value before the row is stored.
                        if (dataType > ResourceReader.ReadInt32(11773) && dataType < ResourceReader.ReadInt32(11777)) {
                            dataType = ResourceReader.ReadInt32(11781);
                        }
                        recordLength = data[position] << ResourceReader.ReadInt32(11789);
                        position += ResourceReader.ReadInt32(11785);
                        recordLength += data[position];
                        position += ResourceReader.ReadInt32(11793);
                        System.Data.DataRow row = description.NewRow();
                        row[StringResources.ReadString(4962)] = label;
                        row[StringResources.ReadString(4634)] = System.Convert.ToInt32(dataType);
                        row[StringResources.ReadString(14690)] = System.Convert.ToInt32(recordLength);
                        description.Rows.Add(row);
                        dataType = ResourceReader.ReadInt32(11797);
                        recordLength = ResourceReader.ReadInt32(11801);
                        label = string.Empty;
                    }
                }
                // Reading stops only when offset equals total exactly. An offset that steps past
                // total keeps the loop running until the attempt limit below throws.
                if (offset == total) {
                    break;
                }
                // retries counts the blocks read. Once its value before the increment exceeds the
                // resource limit, the method throws instead of requesting another block.
                int attempt = retries;
                retries += ResourceReader.ReadInt32(11805);
                if (attempt > ResourceReader.ReadInt32(11809)) {
                    throw new System.Exception(StringResources.ReadString(18141) + controlId.ToString() + StringResources.ReadString(164) + targetId.ToString() + StringResources.ReadString(18200));
                }
            }
            RegisterTable(description, controlId, targetId);
        }
        return Tables[(controlId << ResourceReader.ReadInt32(11837)) + targetId] as System.Data.DataTable;
    }
    /// <summary>
    /// Returns one row. When forceFile is set or LanguageHelper.c6afbd3130268c1aaec6e16fa6cadcd9d
    /// rejects the pair, the whole table is loaded and the row is taken from it, with a detached
    /// empty row when the table is too short. Otherwise GetEntryRow serves the row, using the cache
    /// only when useCache is set.
    /// </summary>
    public System.Data.DataRow FindItem(int controlId, int targetId, int rowNumber, bool forceFile, bool useCache, System.Guid sessionId) {
        if (forceFile || !LanguageHelper.c6afbd3130268c1aaec6e16fa6cadcd9d(controlId, targetId)) {
            return GetRowOrEmpty(controlId, targetId, rowNumber, ResourceReader.ReadInt32(11841) != 0, sessionId);
        }
        else {
            return GetEntryRow(controlId, targetId, rowNumber, useCache, sessionId);
        }
    }
    /// <summary>
    /// Uses the same branch as FindItem. The forced path calls the two-argument LoadTable, which
    /// creates its own Guid and so ignores sessionId and loadHeader. The other path passes the
    /// caller's session and loadHeader, with a reload flag read from resources.
    /// </summary>
    public DataTable GetItems(int controlId, int targetId, bool forceFile, System.Guid sessionId, bool loadHeader) {
        System.Data.DataTable table = null;
        if (forceFile || !LanguageHelper.c6afbd3130268c1aaec6e16fa6cadcd9d(controlId, targetId)) {
            table = LoadTable(controlId, targetId);
        }
        else {
            table = LoadTable(controlId, targetId, ResourceReader.ReadInt32(11845) != 0, sessionId, loadHeader);
        }
        return table;
    }
    /// <summary>
    /// loadHeader comes from a resource flag. GetColumns calls this overload with fixed ids to fill
    /// headerTable.
    /// </summary>
    public System.Data.DataTable GetItems(int controlId, int targetId, bool forceFile, System.Guid sessionId) {
        return GetItems(controlId, targetId, forceFile, sessionId, ResourceReader.ReadInt32(11849) != 0);
    }
    /// <summary>
    /// Returns all cached files in DataTable format together with their keys.
    /// </summary>
    /// <returns>The list of Data tables with corresponding keys.</returns>
    public IList<DataTableSource> ListItems() {
        // Returns an empty list when cachedFiles has no more control ids than a resource count.
        // Otherwise it walks every cached entry.
        IList<DataTableSource> result = new List<DataTableSource>();
        Dictionary<string, FileSession> files = null;
        if (cachedFiles.Keys.Count > ResourceReader.ReadInt32(11853)) {
            foreach (KeyValuePair<ushort, Dictionary<string, FileSession>> kvpTable in cachedFiles) {
                int controlId = kvpTable.Key;
                files = kvpTable.Value;
                foreach (KeyValuePair<string, FileSession> kvpFile in files) {
                    try {
                        // An entry whose key does not parse as an int, such as a language key
                        // containing non-digit text, or whose file is not a VBNFile, throws inside
                        // the try and is skipped. The result therefore lists only numeric-key
                        // binary files.
                        int targetId = Int32.Parse(kvpFile.Key);
                        DataTableSource source = new DataTableSource(controlId, targetId, ((VBNFile) kvpFile.Value.File).AsDataTable);
                        result.Add(source);
                    }
                    catch (System.Exception) { }
                }
            }
        }
        return result;
    }
    /// <summary>
    /// Serves one row, preferring a cached file loaded for the same sessionId and otherwise reading
    /// the row straight from the device.
    /// </summary>
    public System.Data.DataRow GetEntryRow(int controlId, int targetId, int rowNumber, bool useCache, System.Guid sessionId) {
        if (useCache) {
            string tableName = StringResources.ReadString(18243) + controlId + StringResources.ReadString(18003) + targetId;
            FileSession entry = null;
            // Language-dependent targets are cached under a key that includes LanguageNumber, so a
            // change of language makes this lookup miss and leads to a load.
            if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                entry = GetFromCache((ushort) controlId, StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber);
            }
            else {
                entry = GetFromCache((ushort) controlId, targetId.ToString());
            }
            // An entry from another session counts as stale: the table is loaded from the device,
            // which caches it under sessionId, and the lookup is repeated. If the table has no
            // records, nothing is cached and the second lookup finds what the first one did.
            if (entry == null || entry.SessionID != sessionId) {
                PackageDocument package = null;
                // Only the control id equal to a resource value uses the application package, and
                // every other control id uses the system software package. LoadTable makes the
                // same choice.
                if (controlId != ResourceReader.ReadInt32(11897)) {
                    package = SystemSWFileCommunication;
                }
                else {
                    package = ApplicationFileCommunication;
                }
                // load the file into memory
                System.Data.DataTable loaded = LoadTableFromDevice(controlId, targetId, ResourceReader.ReadInt32(11901) != 0, tableName, package, sessionId);
                // The key is rebuilt after the load, because LoadTableFromDevice may have changed
                // LanguageNumber through ReadLanguageNumber, and the freshly cached file is stored
                // under the new number.
                if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                    entry = GetFromCache((ushort) controlId, StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber);
                }
                else {
                    entry = GetFromCache((ushort) controlId, targetId.ToString());
                }
            }
            // The row index is rowNumber minus a resource offset, used only when the cached table
            // has enough rows. VBNFile entries are read through AsDataTable, and VDBFile entries
            // through the DataTable named tableName.
            if (entry != null) {
                if (entry.SessionID == sessionId) {
                    if (entry.File is VBNFile) {
                        if (((VBNFile) entry.File).AsDataTable.Rows.Count > rowNumber - ResourceReader.ReadInt32(11925)) {
                            return ((VBNFile) entry.File).AsDataTable.Rows[rowNumber - ResourceReader.ReadInt32(11929)];
                        }
                    }
                    if (entry.File is VDBFile) {
                        if (((VDBFile) entry.File).FileContent.Tables[tableName].Rows.Count > rowNumber - ResourceReader.ReadInt32(11933)) {
                            return ((VDBFile) entry.File).FileContent.Tables[tableName].Rows[rowNumber - ResourceReader.ReadInt32(11937)];
                        }
                    }
                }
            }
        }
        // Reached when useCache is false, when no entry exists after the load, when its session
        // still differs, or when the cached table is too short. The row is then read from the
        // device using the current column layout.
        return ReadEntryRow(controlId, targetId, rowNumber, GetColumns(controlId, targetId, ResourceReader.ReadInt32(11941) != 0), sessionId);
    }
    /// <summary>
    /// Builds a standalone DataTable whose columns carry the given column names and fills one new
    /// row from the device. The row is returned without being added to that table.
    /// </summary>
    private System.Data.DataRow ReadEntryRow(int controlId, int targetId, int rowNumber, List<TableColumn> columns, System.Guid sessionId) {
        try {
            System.Data.DataTable table = new System.Data.DataTable();
            if (table.Columns.Count == 0) {
                foreach (TableColumn column in columns) {
                    System.Data.DataColumn dataColumn;
                    dataColumn = new System.Data.DataColumn();
                    dataColumn.ColumnName = column.Name;
                    table.Columns.Add(dataColumn);
                }
            }
            System.Data.DataRow row = table.NewRow();
            byte[] data = null;
            // Targets that are not language-dependent first try a whole binary record, and cells
            // are read one at a time by column name only when that read fails. Language-dependent
            // targets always go cell by cell. In the cell path, any failed cell throws, naming the
            // control, target, row and column.
            if (!LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                if (!packageSource.cb6dd842a7a84b01d62183a80045398d6(sourceId, controlId, targetId, rowNumber, ref data)) {
                    foreach (DataColumn r in row.Table.Columns) {
                        string value = string.Empty;
                        if (packageSource.c855bd846e8bce5c6993632b68abed196(sourceId, controlId, targetId, rowNumber, r.ColumnName, ref value)) {
                            row[r] = value;
                        }
                        else {
                            throw new System.Exception(StringResources.ReadString(18249) + controlId + StringResources.ReadString(5881) + targetId + StringResources.ReadString(5888) + rowNumber + StringResources.ReadString(18302) + r.ColumnName + StringResources.ReadString(1));
                        }
                    }
                    return row;
                }
            }
            else {
                foreach (DataColumn r in row.Table.Columns) {
                    string value = string.Empty;
                    if (packageSource.c855bd846e8bce5c6993632b68abed196(sourceId, controlId, targetId, rowNumber, r.ColumnName, ref value)) {
                        row[r] = value;
                    }
                    else {
                        throw new System.Exception(StringResources.ReadString(18249) + controlId + StringResources.ReadString(5881) + targetId + StringResources.ReadString(5888) + rowNumber + StringResources.ReadString(18302) + r.ColumnName + StringResources.ReadString(1));
                    }
                }
                return row;
            }
            // Decodes the binary record column by column at a running offset. With sizes 2, 4 and
            // 1, the columns start at the resource start offset plus 0, 2 and 6. Values are placed
            // by position, so the columns list must be in the same order as the table columns
            // built above.
            int offset = ResourceReader.ReadInt32(12025);
            int index = ResourceReader.ReadInt32(12029);
            while (index < columns.Count) {
                int size = System.Convert.ToInt32(columns[index].Size);
                string value = string.Empty;
                bool decoded = converter.c63dbdce511fc05db0064f0a413efe684(data, offset, size, System.Convert.ToInt32(columns[index].IECType), ref value);
                offset += size;
                row[index] = value;
                index += ResourceReader.ReadInt32(12033);
            }
            return row;
        }
        catch (System.Exception ex) {
            // Every failure, including those thrown above, is rethrown with control, target and
            // row in the text. Only the message of the inner exception is kept.
            throw new System.Exception(StringResources.ReadString(18321) + controlId + StringResources.ReadString(6729) + targetId + StringResources.ReadString(6729) + rowNumber + StringResources.ReadString(6172) + ex.Message);
        }
    }
    /// <summary>
    /// Loads with a new random Guid, which matches no cached session, so a cached entry can be
    /// reused only through the non-forced branch of the five-argument LoadTable. The reload and
    /// header flags come from resources.
    /// </summary>
    private System.Data.DataTable LoadTable(int controlId, int targetId) {
        return LoadTable(controlId, targetId, ResourceReader.ReadInt32(12073) != 0, Guid.NewGuid(), ResourceReader.ReadInt32(12077) != 0);
    }
    /// <summary>
    /// Reads one drive variable through packageSource.ca7c440f9602eadb1c8f2e8af19a9c508. If the
    /// first returned value converts to text that parses as an int, it becomes the new
    /// LanguageNumber; any step that fails leaves the current number in place.
    /// </summary>
    private void ReadLanguageNumber() {
        initCount += ResourceReader.ReadInt32(12081);
        List<DriveVariable> variables = new List<DriveVariable>();
        List<byte[]> values = null;
        List<IECDataTypes> types = null;
        variables.Add(new DriveVariable(ResourceReader.ReadInt32(12085), ResourceReader.ReadInt32(12089), ResourceReader.ReadInt32(12093)));
        if (packageSource.ca7c440f9602eadb1c8f2e8af19a9c508(variables, out types, out values)) {
            int number;
            string text = string.Empty;
            if (converter.c63dbdce511fc05db0064f0a413efe684(values[ResourceReader.ReadInt32(12097)], (int) types[ResourceReader.ReadInt32(12101)], ref text)) {
                if (int.TryParse(text, out number)) {
                    LanguageNumber = number;
                }
            }
        }
    }
    /// <summary>
    /// Resolves a whole table in three steps: the file stored in the package's RENLATORFile, then
    /// the entry in cachedFiles, then a device load through LoadTableFromDevice.
    /// </summary>
    private System.Data.DataTable LoadTable(int controlId, int targetId, bool forceReload, System.Guid sessionId, bool loadHeader) {
        string tableName = StringResources.ReadString(18243) + controlId + StringResources.ReadString(18003) + targetId;
        // search its corresponding package file
        PackageDocument package = null;
        if (controlId != ResourceReader.ReadInt32(12125)) {
            package = SystemSWFileCommunication;
        }
        else {
            package = ApplicationFileCommunication;
        }
        VFile file = null;
        FileSession entry = null;
        // Language-dependent targets are looked up under the key that includes LanguageNumber, and
        // other targets under the target id as text. The package step is skipped when the package
        // or its RENLATORFile is null.
        if (package != null) {
            if (package.RENLATORFile != null) {
                if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                    file = package.RENLATORFile.GetFile(controlId.ToString(), StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber);
                }
                else {
                    file = package.RENLATORFile.GetFile(controlId.ToString(), targetId.ToString());
                }
            }
        }
        // cachedFiles is consulted only when the package has no file or a reload is forced. On a
        // forced reload, a cached entry replaces any file found in the package.
        if (file == null || forceReload) {
            if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                entry = GetFromCache((ushort) controlId, StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber);
            }
            else {
                entry = GetFromCache((ushort) controlId, targetId.ToString());
            }
            if (entry != null) {
                file = entry.File;
            }
        }
        // A stored file is reused in two cases: a forced reload whose cache entry has the same
        // sessionId, or a normal load that found any file. For example, a forced reload with a
        // cache entry from session A, called with session B, reaches the device, while the same
        // call with session A returns the cached table. A package file alone is not used on a
        // forced reload.
        if ((forceReload && entry != null && entry.SessionID == sessionId) || (file != null && !forceReload)) {
            if (file is VDBFile) {
                // A VDBFile is used only if it holds a DataTable named tableName. Otherwise
                // control falls through to the device load.
                if (((VDBFile) file).FileContent.Tables.Contains(tableName)) {
                    return ((VDBFile) file).FileContent.Tables[tableName];
                }
            }
            else if (file is VBNFile) {
                return ((VBNFile) file).AsDataTable;
            }
        }
        return LoadTableFromDevice(controlId, targetId, loadHeader, tableName, package, sessionId);
    }
    /// <summary>
    /// Gets the System.Data.DataTable corresponding to the controlId and numForTarget specified.
    /// </summary>
    /// <returns>The corresponding System.Data.DataTable</returns>
    private DataTable LoadTableFromDevice(int controlId, int targetId, bool loadHeader, string tableName, PackageDocument package, System.Guid sessionId) {
        // Loads a table from the device and stores the result. A Profiler stopwatch is started
        // here and reported in the finally block with the control and target ids, so timing is
        // recorded whether the load returns or throws.
        System.Diagnostics.Stopwatch watch = Profiler.cc10dd122b3ff713f975e9fdec3f60c73();
        try {
            // Language-dependent targets first refresh LanguageNumber, so that the cache and
            // package keys built below use the current language.
            if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                ReadLanguageNumber();
                // When packageSource.c1ee392ea0f781390910702683b3a130e returns at least a resource
                // threshold, the bulk loader LoadLanguageTable replaces the cell-by-cell read
                // below. The binary branch makes the same test with its own resource values.
                if (packageSource.c1ee392ea0f781390910702683b3a130e(ResourceReader.ReadInt32(12169)) >= ResourceReader.ReadInt32(12173)) {
                    return LoadLanguageTable(controlId, targetId, loadHeader, tableName, package, sessionId);
                }
                int recordCount;
                recordCount = ResourceReader.ReadInt32(12177);
                List<TableColumn> columns = GetColumns(controlId, targetId, loadHeader, out recordCount);
                // A table without records returns an empty, unnamed DataTable that is neither
                // cached nor added to the package, so the next request reads the device again.
                if (recordCount == 0) {
                    return new System.Data.DataTable();
                }
                System.Data.DataSet set = new System.Data.DataSet();
                System.Data.DataTable table = new System.Data.DataTable(tableName);
                foreach (TableColumn column in columns) {
                    System.Data.DataColumn dataColumn = table.Columns.Add(column.Name);
                }
                // Records are read from a resource start index up to and including recordCount,
                // one cell per column by name. Before each value is stored, a resource text inside
                // it is replaced by a single resource character.
                for (int index = ResourceReader.ReadInt32(12181); index <= recordCount; index += ResourceReader.ReadInt32(12233)) {
                    System.Data.DataRow row = table.NewRow();
                    foreach (TableColumn column in columns) {
                        string value = string.Empty;
                        if (packageSource.c855bd846e8bce5c6993632b68abed196(sourceId, controlId, targetId, index, column.Name, ref value)) {
                            row[column.Name] = value.Replace(StringResources.ReadString(18406), ((char) ResourceReader.ReadInt32(12185)).ToString());
                        }
                        else {
                            // A failed cell is stored as an empty string and logged, so this path
                            // keeps going to the end of the table. LoadLanguageTable's fallback
                            // instead throws on the first failed cell.
                            row[column.Name] = "";
                            Logger.c0a64d3890fc29984b2744a32ea751c85(new LogEntry(StringResources.ReadString(18249) + controlId + StringResources.ReadString(5881) + targetId + StringResources.ReadString(5888) + index + StringResources.ReadString(18302) + column.Name + StringResources.ReadString(1), (LogEntry.LogLevel) ResourceReader.ReadInt32(12229)));
                        }
                    }
                    table.Rows.Add(row);
                }
                set.Tables.Add(table);
                // The table is wrapped in a DataSet inside a VDBFile and stored under the language
                // key in cachedFiles. When a package and its RENLATORFile exist, it is also added
                // there and PackageChanged is set from a resource flag.
                VDBFile dataFile = new VDBFile(set);
                // Put the file into cache
                AddToCache((UInt16) controlId, StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber, dataFile, sessionId);
                // If there are actually packages...
                if (package != null) {
                    if (package.RENLATORFile != null) {
                        package.RENLATORFile.AddFile(controlId.ToString(), StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber, dataFile);
                        // set flag that indicates that the package was actually changed.
                        package.PackageChanged = ResourceReader.ReadInt32(12277) != 0;
                    }
                }
                return table;
            }
            if (packageSource.c1ee392ea0f781390910702683b3a130e(ResourceReader.ReadInt32(12281)) >= ResourceReader.ReadInt32(12285)) {
                return LoadBinaryTable(controlId, targetId, loadHeader, tableName, package, sessionId);
            }
            int count;
            count = ResourceReader.ReadInt32(12289);
            List<TableColumn> binaryColumns = GetColumns(controlId, targetId, loadHeader, out count);
            if (count == 0) {
                return new System.Data.DataTable();
            }
            // recordSize is a resource base plus the sum of the column sizes. It sets how many
            // bytes of each record buffer are kept.
            ushort recordSize = (ushort) ResourceReader.ReadInt32(12293);
            foreach (TableColumn column in binaryColumns) {
                recordSize += column.Size;
            }
            List<byte[]> records = new List<byte[]>();
            byte[] content = new byte[ResourceReader.ReadInt32(12297)];
            byte[] buffer = null;
            byte[] record = new byte[ResourceReader.ReadInt32(12301)];
            // Each read replaces record through the ref argument. A failed read throws, so this
            // path yields no partly built binary table.
            for (int index = ResourceReader.ReadInt32(12305); index <= count; index += ResourceReader.ReadInt32(12313)) {
                if (packageSource.cb6dd842a7a84b01d62183a80045398d6(sourceId, controlId, targetId, index, ref record)) {
                    records.Add(record);
                }
                else {
                    throw new System.Exception(StringResources.ReadString(18411));
                }
                // content grows by recordSize per record, each time by copying into a new array,
                // so three records of 6 bytes add 18 bytes after the initial array. The copy
                // starts in record at a resource offset, and the record must hold at least that
                // offset plus recordSize bytes, or Array.Copy throws.
                buffer = new byte[content.Length + recordSize];
                System.Array.Copy(content, buffer, content.Length);
                System.Array.Copy(record, ResourceReader.ReadInt32(12309), buffer, content.Length, recordSize);
                content = buffer;
            }
            // The column count is cast to byte and the record count to ushort, so counts above 255
            // and 65535 are stored truncated in the header. The file id is the target id cast to
            // ushort.
            VBNHeader header = new VBNHeader((byte) ResourceReader.ReadInt32(12317), recordSize, binaryColumns, (byte) binaryColumns.Count, (ushort) count);
            VBNFile binaryFile = new VBNFile((uint) ((ushort) targetId), header, content);
            AddToCache((UInt16) controlId, targetId.ToString(), binaryFile, sessionId);
            if (package != null) {
                if (package.RENLATORFile != null) {
                    package.RENLATORFile.AddFile(controlId.ToString(), targetId.ToString(), binaryFile);
                    package.PackageChanged = ResourceReader.ReadInt32(12321) != 0;
                }
            }
            return binaryFile.AsDataTable;
        }
        finally {
            Profiler.c4b5a8ab90c9c504f8169f0cb903eaeda(watch, string.Format(StringResources.ReadString(18448), controlId, targetId));
        }
    }
    /// <summary>
    /// Gets the System.Data.DataTable corresponding to the controlId and numForTarget specified.
    /// Language dependent (cached) response file.
    /// </summary>
    /// <returns>The corresponding System.Data.DataTable</returns>
    private DataTable LoadLanguageTable(int controlId, int targetId, bool loadHeader, string tableName, PackageDocument package, System.Guid sessionId) {
        // Bulk-loads a language-dependent table. It tries TryReadFullTable first and, when that
        // returns false, reads the table cell by cell.
        int recordCount;
        recordCount = ResourceReader.ReadInt32(12325);
        List<TableColumn> columns = GetColumns(controlId, targetId, loadHeader, out recordCount);
        if (recordCount == 0) {
            return new System.Data.DataTable();
        }
        VFile file = null;
        // On the fallback path any failed cell throws a resource message, so the caller gets an
        // exception rather than a partly filled table.
        if (!TryReadFullTable(packageSource, recordCount, controlId, targetId, columns, tableName, ref file)) {
            Logger.c0a64d3890fc29984b2744a32ea751c85(new LogEntry(string.Format(StringResources.ReadString(18515), controlId, targetId), (LogEntry.LogLevel) ResourceReader.ReadInt32(12329)));
            System.Data.DataSet set = new System.Data.DataSet();
            System.Data.DataTable table = new System.Data.DataTable(tableName);
            foreach (TableColumn column in columns) {
                System.Data.DataColumn dataColumn = table.Columns.Add(column.Name);
            }
            for (int index = ResourceReader.ReadInt32(12333); index <= recordCount; index += ResourceReader.ReadInt32(12341)) {
                System.Data.DataRow row = table.NewRow();
                foreach (TableColumn column in columns) {
                    string value = string.Empty;
                    if (packageSource.c855bd846e8bce5c6993632b68abed196(sourceId, controlId, targetId, index, column.Name, ref value)) {
                        row[column.Name] = value.Replace(StringResources.ReadString(18406), ((char) ResourceReader.ReadInt32(12337)).ToString());
                    }
                    else {
                        throw new System.Exception(StringResources.ReadString(18628));
                    }
                }
                table.Rows.Add(row);
            }
            set.Tables.Add(table);
            VDBFile dataFile = new VDBFile(set);
            file = dataFile;
        }
        // Both the bulk result and the fallback result are VDBFile objects, and the cast at the
        // end relies on that. The file is stored under the language key, the key that LoadTable
        // and GetEntryRow look up.
        AddToCache((UInt16) controlId, StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber, file, sessionId);
        if (package != null) {
            if (package.RENLATORFile != null) {
                package.RENLATORFile.AddFile(controlId.ToString(), StringResources.ReadString(18003) + targetId + StringResources.ReadString(18246) + LanguageNumber, file);
                package.PackageChanged = ResourceReader.ReadInt32(12385) != 0;
            }
        }
        // The returned DataTable is the DataSet table at a resource index; it is not looked up by
        // tableName.
        return ((VDBFile) file).FileContent.Tables[ResourceReader.ReadInt32(12389)];
    }
    /// <summary>
    /// Gets the System.Data.DataTable corresponding to the controlId and numForTarget specified.
    /// </summary>
    /// <returns>The corresponding System.Data.DataTable</returns>
    private System.Data.DataTable LoadBinaryTable(int controlId, int targetId, bool loadHeader, string tableName, PackageDocument package, System.Guid sessionId) {
        // Bulk-loads a binary table the same way, falling back to record-by-record reads when
        // TryReadFullTable returns false. The result is returned through VBNFile.AsDataTable.
        int recordCount;
        recordCount = ResourceReader.ReadInt32(12393);
        List<TableColumn> columns = GetColumns(controlId, targetId, loadHeader, out recordCount);
        // recordSize is computed before the zero-count check, from the resource base plus every
        // column size. Both the fallback copy and the header use it.
        ushort recordSize = (ushort) ResourceReader.ReadInt32(12397);
        foreach (TableColumn column in columns) {
            recordSize += column.Size;
        }
        if (recordCount == 0) {
            return new System.Data.DataTable();
        }
        VFile file = null;
        if (!TryReadFullTable(packageSource, recordCount, controlId, targetId, columns, tableName, ref file)) {
            Logger.c0a64d3890fc29984b2744a32ea751c85(new LogEntry(string.Format(StringResources.ReadString(18667), controlId, targetId), (LogEntry.LogLevel) ResourceReader.ReadInt32(12401)));
            byte[] content = new byte[ResourceReader.ReadInt32(12405)];
            List<byte[]> records = new List<byte[]>();
            byte[] buffer = null;
            byte[] record = new byte[ResourceReader.ReadInt32(12409)];
            for (int index = ResourceReader.ReadInt32(12413); index <= recordCount; index += ResourceReader.ReadInt32(12421)) {
                if (packageSource.cb6dd842a7a84b01d62183a80045398d6(sourceId, controlId, targetId, index, ref record)) {
                    records.Add(record);
                }
                else {
                    throw new System.Exception(StringResources.ReadString(18411));
                }
                buffer = new byte[content.Length + recordSize];
                System.Array.Copy(content, buffer, content.Length);
                System.Array.Copy(record, ResourceReader.ReadInt32(12417), buffer, content.Length, recordSize);
                content = buffer;
            }
            VBNHeader header = new VBNHeader((byte) ResourceReader.ReadInt32(12425), recordSize, columns, (byte) columns.Count, (ushort) recordCount);
            file = new VBNFile((uint) ((ushort) targetId), header, content);
        }
        // The file is cached under the target id as text, the key that GetEntryRow and LoadTable
        // use for targets that are not language-dependent.
        AddToCache((UInt16) controlId, targetId.ToString(), file, sessionId);
        if (package != null) {
            if (package.RENLATORFile != null) {
                package.RENLATORFile.AddFile(controlId.ToString(), targetId.ToString(), file);
                package.PackageChanged = ResourceReader.ReadInt32(12429) != 0;
            }
        }
        return ((VBNFile) file).AsDataTable;
    }
    /// <summary>
    /// Reads all records of a table in one pass and builds the corresponding file.
    /// </summary>
    private bool TryReadFullTable(DbSettings source, int recordCount, int controlId, int targetId, List<TableColumn> columns, string tableName, ref VFile file) {
        // Reads every column of the table through repeated calls to
        // packageSource.c2af22d09ef92be8dbb618a99c2fbeb55, each returning a chunk of consecutive
        // item bytes per requested column. Items are written into per-record byte arrays for
        // binary targets, or appended as UTF-8 text per record for language targets. Afterwards
        // they are assembled into a VBNFile or a VDBFile. Any inconsistent reply is printed or
        // logged and ends the method early, and callers fall back to slower reads when it returns
        // false.
        try {
            List<byte[]> records = new List<byte[]>();
            List<string> texts = new List<string>();
            int cursor = ResourceReader.ReadInt32(12433);
            ushort carry = (ushort) ResourceReader.ReadInt32(12437);
            ushort recordSize = (ushort) ResourceReader.ReadInt32(12441);
            List<int> columnIds = new List<int>();
            IList<int> lengths;
            IList<IList<byte>> chunks;
            // instantiate the records
            for (int index = ResourceReader.ReadInt32(12445); index < recordCount; index += ResourceReader.ReadInt32(12453)) {
                // One zeroed record buffer of the full record size and one empty text are prepared
                // per record, so later writes can index straight into them by cursor.
                SetRecord(index + ResourceReader.ReadInt32(12449), new byte[GetRecordSize(columns)], records);
                texts.Add(string.Empty);
            }
            // instantiate the column cursors
            for (int index = ResourceReader.ReadInt32(12457); index < columns.Count; index += ResourceReader.ReadInt32(12465)) {
                // recordSize sums the column sizes for the header. Each column index is turned
                // into a device column id by a resource offset, which GetByteOffset and the
                // columns lookup below undo.
                recordSize += columns[index].Size;
                columnIds.Add(index + ResourceReader.ReadInt32(12461));
            }
            do {
                // Each request passes the current record cursor, the carry from the previous reply
                // and the ids of the columns still open. lengths gives the item size per column
                // and chunks the raw bytes, both in columnIds order.
                bool read = packageSource.c2af22d09ef92be8dbb618a99c2fbeb55(sourceId, controlId, targetId, cursor, carry, columnIds, out lengths, out chunks);
                if (!read) {
                    Logger.c0a64d3890fc29984b2744a32ea751c85(new LogEntry(string.Format(StringResources.ReadString(18778), controlId, targetId), (LogEntry.LogLevel) ResourceReader.ReadInt32(12481)));
                    return ResourceReader.ReadInt32(12485) != 0;
                }
                // A reply is rejected when it has different numbers of lengths and chunks, or more
                // of them than columns requested.
                if (lengths.Count != chunks.Count || lengths.Count > columnIds.Count) {
                    System.Console.WriteLine(string.Format(StringResources.ReadString(18918), lengths.Count, chunks.Count, columnIds.Count, controlId, targetId));
                    return ResourceReader.ReadInt32(12513) != 0;
                }
                // A reply whose chunk count equals a resource value and whose indexed chunk is
                // empty is also rejected. It would add no items, so the cursor could not advance.
                if (chunks.Count == ResourceReader.ReadInt32(12517) && chunks[ResourceReader.ReadInt32(12521)].Count == 0) {
                    System.Console.WriteLine(string.Format(StringResources.ReadString(19216), controlId, targetId, cursor));
                    return ResourceReader.ReadInt32(12541) != 0;
                }
                ushort leading = (ushort) ResourceReader.ReadInt32(12545);
                bool leadingDone = (byte) ResourceReader.ReadInt32(12549) != 0;
                // A non-zero carry means the previous reply ended inside an item, and leading is
                // the number of bytes at the start of this chunk that complete it. With an item
                // size of 4 and a carry of 1, the first 3 bytes belong to the unfinished item.
                if (carry != 0) {
                    leading = (ushort) (lengths[ResourceReader.ReadInt32(12553)] - carry);
                }
                // Each pass handles the current column, picked by a resource index. A finished
                // column is removed from all three lists so that the next one takes its place,
                // while an unfinished one clears the lists, which ends the pass, so that the next
                // request continues it.
                while (chunks.Count > ResourceReader.ReadInt32(12837)) {
                    int columnId = columnIds[ResourceReader.ReadInt32(12557)];
                    int itemSize = lengths[ResourceReader.ReadInt32(12561)];
                    int columnSize = columns[columnId - ResourceReader.ReadInt32(12565)].Size;
                    if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                        columnSize = itemSize;
                    }
                    // Counts the whole items after the leading bytes and the bytes left over. A
                    // 22-byte chunk with no leading bytes and an item size of 4 gives 5 items and
                    // a remainder of 2. A 23-byte chunk with 3 leading bytes gives 5 items and no
                    // remainder. An item size of zero throws, and the catch below logs it.
                    int itemCount = (chunks[ResourceReader.ReadInt32(12569)].Count - leading) / itemSize;
                    ushort remainder = (ushort) ((chunks[ResourceReader.ReadInt32(12573)].Count - leading) % itemSize);
                    // For binary targets, an item larger than its column would overrun the next
                    // column's bytes in the record, so the reply is rejected. For language targets
                    // the column size was just set to the item size, so this check cannot fail.
                    if (itemSize > columnSize) {
                        System.Console.WriteLine(string.Format(StringResources.ReadString(19362), itemSize, columnSize, columnId, controlId, targetId));
                        return ResourceReader.ReadInt32(12601) != 0;
                    }
                    // Replies that would place items beyond recordCount plus a resource margin, or
                    // whose computed byte offset is below a resource minimum, are rejected before
                    // anything is written.
                    if (cursor + itemCount > recordCount + ResourceReader.ReadInt32(12605)) {
                        System.Console.WriteLine(string.Format(StringResources.ReadString(19500), itemCount, recordCount, columnId, controlId, targetId, cursor));
                        return ResourceReader.ReadInt32(12637) != 0;
                    }
                    int byteOffset;
                    GetByteOffset(columns, columnId, out byteOffset);
                    if (byteOffset < ResourceReader.ReadInt32(12641)) {
                        System.Console.WriteLine(string.Format(StringResources.ReadString(19706), columnId, controlId, targetId));
                        return ResourceReader.ReadInt32(12661) != 0;
                    }
                    // The leading bytes finish the item at the current cursor. Binary targets copy
                    // them after the carry bytes already in the record, and language targets
                    // append them as UTF-8 text. The cursor then advances by a resource step, and
                    // leadingDone is updated to guard this block for later columns of the same
                    // reply.
                    if (leading != 0 && !leadingDone) {
                        byte[] record = GetOrCreateRecord(cursor, recordCount, columns, records);
                        if (!LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                            for (int position = ResourceReader.ReadInt32(12665); position < leading; position += ResourceReader.ReadInt32(12673)) {
                                record[byteOffset + carry + position] = chunks[ResourceReader.ReadInt32(12669)][position];
                            }
                        }
                        else {
                            string text = System.Text.Encoding.UTF8.GetString(new List<byte>(chunks[ResourceReader.ReadInt32(12677)]).ToArray(), ResourceReader.ReadInt32(12681), leading);
                            int textIndex = cursor - ResourceReader.ReadInt32(12685);
                            texts[textIndex] = texts[textIndex] + text;
                        }
                        cursor += ResourceReader.ReadInt32(12689);
                        leadingDone = (byte) ResourceReader.ReadInt32(12693) != 0;
                    }
                    // Each whole item goes to the record at cursor plus its index. Binary targets
                    // copy it to the column's byte offset, and language targets append its
                    // itemSize bytes as UTF-8 text.
                    for (int item = ResourceReader.ReadInt32(12697); item < itemCount; item += ResourceReader.ReadInt32(12725)) {
                        byte[] record = GetOrCreateRecord(cursor + item, recordCount, columns, records);
                        if (!LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                            for (int position = ResourceReader.ReadInt32(12701); position < lengths[ResourceReader.ReadInt32(12713)]; position += ResourceReader.ReadInt32(12709)) {
                                record[byteOffset + position] = chunks[ResourceReader.ReadInt32(12705)][leading + item * itemSize + position];
                            }
                        }
                        else {
                            string text = System.Text.Encoding.UTF8.GetString(new List<byte>(chunks[ResourceReader.ReadInt32(12717)]).ToArray(), leading + item * itemSize, itemSize);
                            int textIndex = cursor + item - ResourceReader.ReadInt32(12721);
                            texts[textIndex] = texts[textIndex] + text;
                        }
                    }
                    // Leftover bytes are stored only when the reply's chunk count equals a
                    // resource value. They start the item at cursor plus itemCount, and the next
                    // reply's leading bytes complete it.
                    if (chunks.Count == ResourceReader.ReadInt32(12729) && remainder != 0) {
                        byte[] record = GetOrCreateRecord(cursor + itemCount, recordCount, columns, records);
                        byte lastByte = (byte) ResourceReader.ReadInt32(12733);
                        for (int position = ResourceReader.ReadInt32(12737); position < remainder; position += ResourceReader.ReadInt32(12745)) {
                            lastByte = chunks[ResourceReader.ReadInt32(12741)][leading + itemCount * itemSize + position];
                            if (!LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                                record[byteOffset + position] = lastByte;
                            }
                        }
                        if (LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                            string text = System.Text.Encoding.UTF8.GetString(new List<byte>(chunks[ResourceReader.ReadInt32(12749)]).ToArray(), leading + itemCount * itemSize, remainder);
                            int textIndex = cursor + itemCount - ResourceReader.ReadInt32(12753);
                            texts[textIndex] = texts[textIndex] + text;
                        }
                        // carry keeps the leftover count for the next request, unless the last
                        // leftover byte is zero, in which case carry is set to a resource value.
                        // For language targets, lastByte is still read from the chunk even though
                        // only text is stored.
                        if (lastByte == 0) {
                            carry = (ushort) ResourceReader.ReadInt32(12757);
                        }
                        else {
                            carry = remainder;
                        }
                        remainder = (ushort) ResourceReader.ReadInt32(12761);
                    }
                    else {
                        carry = (ushort) ResourceReader.ReadInt32(12765);
                    }
                    // A column is finished once cursor plus itemCount reaches recordCount plus a
                    // resource offset. It is removed from columnIds, lengths and chunks together
                    // so the three stay aligned, and cursor is reset for the next column.
                    // Overshooting the count is only printed, not rejected.
                    if (cursor + itemCount >= recordCount + ResourceReader.ReadInt32(12769)) {
                        if (cursor + itemCount > recordCount + ResourceReader.ReadInt32(12773)) {
                            System.Console.WriteLine(string.Format(StringResources.ReadString(19819), cursor + itemCount, recordCount + ResourceReader.ReadInt32(12789), columnIds[ResourceReader.ReadInt32(12797)]));
                        }
                        // close the column
                        columnIds.RemoveAt(ResourceReader.ReadInt32(12801));
                        lengths.RemoveAt(ResourceReader.ReadInt32(12805));
                        chunks.RemoveAt(ResourceReader.ReadInt32(12809));
                        cursor = ResourceReader.ReadInt32(12813);
                    }
                    else {
                        // Otherwise the same column continues in the next request from the
                        // advanced cursor. lengths and chunks are cleared, which ends this pass,
                        // and a message is printed when the reply held a different number of
                        // entries than a resource value.
                        if (lengths.Count != ResourceReader.ReadInt32(12817) || chunks.Count != ResourceReader.ReadInt32(12821)) {
                            System.Console.WriteLine(string.Format(StringResources.ReadString(19918), columnIds[ResourceReader.ReadInt32(12833)]));
                        }
                        lengths.Clear();
                        chunks.Clear();
                        cursor += itemCount;
                    }
                }
            } while (columnIds.Count > ResourceReader.ReadInt32(12841));
            // Binary targets join the record buffers in record order with ConcatBytes onto a
            // resource-sized start array. The result is wrapped in a VBNFile whose header uses
            // recordSize and the column list.
            byte[] content = new byte[ResourceReader.ReadInt32(12845)];
            if (!LanguageHelper.c63ef7cf61c9247fff73dc1abcea21733(targetId)) {
                foreach (byte[] record in records) {
                    content = ConcatBytes(content, record);
                }
                VBNHeader header = new VBNHeader((byte) ResourceReader.ReadInt32(12849), recordSize, columns, (byte) columns.Count, (ushort) recordCount);
                file = new VBNFile((uint) ((ushort) targetId), header, content);
            }
            else {
                System.Data.DataSet set = new System.Data.DataSet();
                System.Data.DataTable table = new System.Data.DataTable(tableName);
                foreach (TableColumn column in columns) {
                    System.Data.DataColumn dataColumn = table.Columns.Add(column.Name);
                }
                // write rows
                foreach (string text in texts) {
                    System.Data.DataRow row = table.NewRow();
                    // A text containing a resource marker is cut with Substring(start,
                    // IndexOf(char)), where the second argument is a length, not an end index. In
                    // both branches a resource text is replaced by a single character, and the
                    // value goes into the column at a resource index.
                    if (text.Contains(StringResources.ReadString(20056))) {
                        row[ResourceReader.ReadInt32(12853)] = text.Substring(ResourceReader.ReadInt32(12857), text.IndexOf((char) ResourceReader.ReadInt32(12861))).Replace(StringResources.ReadString(18406), ((char) ResourceReader.ReadInt32(12865)).ToString());
                    }
                    else {
                        row[ResourceReader.ReadInt32(12869)] = text.Replace(StringResources.ReadString(18406), ((char) ResourceReader.ReadInt32(12873)).ToString());
                    }
                    table.Rows.Add(row);
                }
                set.Tables.Add(table);
                VDBFile dataFile = new VDBFile(set);
                file = dataFile;
            }
            return ResourceReader.ReadInt32(12877) != 0;
        }
        catch (System.Exception ex) {
            // Any exception, such as an out-of-range index or a write into a null record, is
            // logged with a formatted message and ends the method with a resource-given result.
            Logger.c0a64d3890fc29984b2744a32ea751c85(new LogEntry(StringResources.ReadString(20059) + TextFormatter.c73e06ceb11ffd021a1d0a74e44f56a16(ex.Message), (LogEntry.LogLevel) ResourceReader.ReadInt32(12881)));
            return ResourceReader.ReadInt32(12885) != 0;
        }
    }
    /// <summary>
    /// Returns a new array holding first followed by second: with 3 and 2 bytes, the result has 5
    /// bytes and second starts at index 3. The first copy uses resource offsets for source and
    /// target, and both arrays must be non-null.
    /// </summary>
    public static byte[] ConcatBytes(byte[] first, byte[] second) {
        byte[] result = new byte[first.Length + second.Length];
        System.Buffer.BlockCopy(first, ResourceReader.ReadInt32(12897), result, ResourceReader.ReadInt32(12901), (first.Length));
        System.Buffer.BlockCopy(second, ResourceReader.ReadInt32(12905), result, first.Length, second.Length);
        return result;
    }
    /// <summary>
    /// Return an existing- or initiate and return a byte[] for the specified cursor.
    /// </summary>
    /// <param name="cursor">cursor</param>
    private byte[] GetOrCreateRecord(int cursor, int recordCount, List<TableColumn> columns, List<byte[]> records) {
        // cursor is turned into a list index by a resource offset, and positions at or past
        // recordCount return null. The callers in TryReadFullTable write straight into the result,
        // so a null there throws into that method's catch. Missing buffers are created on demand
        // with the full record size.
        cursor -= ResourceReader.ReadInt32(12909);
        if (cursor >= recordCount) {
            return null;
        }
        if (records[cursor] == null) {
            records[cursor] = new byte[GetRecordSize(columns)];
        }
        return records[cursor];
    }
    /// <summary>
    /// Sums the sizes of the columns before the given column to find its byte offset.
    /// </summary>
    private void GetByteOffset(List<TableColumn> columns, int columnId, out int offset) {
        // The offset starts from a resource value. It adds the sizes of the columns from a
        // resource start index up to columnId, after columnId has been shifted back by a resource
        // offset. With column sizes 2, 4 and 1, the sum over the first two is 6, which is where
        // the third column's bytes begin relative to that start.
        offset = ResourceReader.ReadInt32(12913);
        columnId -= ResourceReader.ReadInt32(12917);
        for (int index = ResourceReader.ReadInt32(12921); index < columnId; index += ResourceReader.ReadInt32(12925)) {
            offset = offset + columns[index].Size;
        }
    }
    /// <summary>
    /// Reads the sum of the column lengths
    /// </summary>
    /// <returns>Sum of all the column lengths</returns>
    private int GetRecordSize(List<TableColumn> columns) {
        // Adds all column sizes to a resource base value. Every record buffer in TryReadFullTable
        // is allocated with this length.
        int size = ResourceReader.ReadInt32(12929);
        foreach (TableColumn column in columns) {
            size += column.Size;
        }
        return size;
    }
    /// <summary>
    /// Sets the byteArray of a cursor number in a list of byte[].
    /// </summary>
    /// <param name="cursor">The cursor number</param>
    private void SetRecord(int cursor, byte[] data, List<byte[]> records) {
        // Pads the list with nulls until it holds at least cursor entries, then stores data at
        // cursor minus a resource offset, so records can be set in any order.
        while (records.Count < cursor) {
            records.Add(null);
        }
        records[cursor - ResourceReader.ReadInt32(12933)] = data;
    }
    /// <summary>
    /// Returns a data row corresponding to the control/view id and its target id on the ongoing record/row.
    /// For backward compatibility, if the row does not exists, it will return an empty datarow.
    /// </summary>
    /// <param name="controlId">The control or view id</param>
    /// <param name="targetId">The target id</param>
    /// <param name="rowNumber">The row number</param>
    /// <param name="forceReload">Forced reload of the file?</param>
    /// <param name="sessionId">SessionID</param>
    /// <returns>A corresponding datarow or an empty datarow.</returns>
    private System.Data.DataRow GetRowOrEmpty(int controlId, int targetId, int rowNumber, bool forceReload, System.Guid sessionId) {
        // The header flag comes from resources rather than from the caller. A row exists when the
        // table has at least rowNumber rows, and the index used is rowNumber minus a resource
        // offset.
        System.Data.DataTable table = LoadTable(controlId, targetId, forceReload, sessionId, (ResourceReader.ReadInt32(12937) != 0));
        if (table.Rows.Count >= rowNumber) {
            return table.Rows[rowNumber - ResourceReader.ReadInt32(12941)];
        }
        // A table that is too short yields a new row from NewRow. It carries the table's columns
        // with default values but is not added to the table.
        System.Data.DataRow row = table.NewRow();
        return row;
    }
}
}
