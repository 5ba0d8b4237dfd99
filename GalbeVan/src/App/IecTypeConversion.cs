/*
 * Turns a byte buffer into text by matching type ids to table rows that give a type code and a
 * position, then handing the bytes to an IECTypeConverter. CodeTable holds the rows, built from a
 * DataTable or taken from a list. DecodeAll walks a ConfigDocument's enabled ids, calls
 * DecodeSegment for each and appends each parser's trailer. DecodeSegment uses one of two layouts,
 * chosen by IsAlternate: per-row offsets, or a fixed stride from a single code. CodeRegistry holds
 * the tables and two lists of keyed entries, searched one by one on three keys and kept free of
 * repeated keys by AddMap and AddRule.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalbeVan;
using CommUtils;

namespace App
{
    public class CodeTable
    {
        /// <summary>
        /// Kept so DecodeSegment and DecodeAll can build a ConfigDocument for a table name other
        /// than the constructor's.
        /// </summary>
        CodeRegistry registry;

        /// <summary>
        /// Built once from the constructor's table name and used whenever the tableName argument is
        /// exactly "".
        /// </summary>
        ConfigDocument defaultDocument;

        int id;

        /// <summary>
        /// Each table owns its own converter, which gives a size for each code and turns bytes into
        /// a string.
        /// </summary>
        CommUtils.IECTypeConverter converter = new CommUtils.IECTypeConverter();

        List<CodeRow> rows = new List<CodeRow>();

        string name = string.Empty;

        /// <summary>
        /// Columns are read by name in this order into Start, Code, Scale and Text; Convert.ToInt32
        /// throws on an empty or non-numeric cell, so one bad row fails the whole constructor.
        /// </summary>
        public CodeTable(int tableId, DataTable table, string tableName, CodeRegistry codeRegistry)
        {
            id = tableId; // address
            foreach (DataRow row in table.Rows)
            {
                rows.Add(new CodeRow(Convert.ToInt32(row[StringResources.ReadString(15871)]), // dataPointsCount
                    Convert.ToInt32(row[StringResources.ReadString(4634)]), // iecType
                    Convert.ToInt32(row[StringResources.ReadString(15884)]),
                    row[StringResources.ReadString(21282)].ToString()));
            }
            name = tableName; // name
            defaultDocument = new ConfigDocument(codeRegistry, tableName);
            registry = codeRegistry;
        }

        /// <summary>
        /// The list is stored by reference, so later changes the caller makes to it show up in Rows
        /// and in decoding.
        /// </summary>
        public CodeTable(int tableId, List<CodeRow> tableRows, string tableName, CodeRegistry codeRegistry)
        {
            id = tableId; // address
            rows = tableRows;
            name = tableName; // name
            defaultDocument = new ConfigDocument(codeRegistry, tableName);
            registry = codeRegistry;
        }

        public string DecodeSegment(byte[] data, string tableName, int index)
        {
            ConfigDocument document = defaultDocument;
            // A null name does not equal "", so it is also passed on to a new ConfigDocument.
            if (tableName != "")
                document = new ConfigDocument(registry, tableName); // Get the table with the right name

            // The index must be one of the document's enabled ids, whatever layout is used.
            List<int> ids = document.GetEnabledIds(); // TypeIDs
            if (!ids.Contains(index))
                throw new Exception(StringResources.ReadString(20783));
            // All three values are assigned again in either branch before they are read.
            int code = ResourceReader.ReadInt32(13189); // DType
            int blockSize = ResourceReader.ReadInt32(13193); //TypeSize
            int typeSize = ResourceReader.ReadInt32(13197); //  ByTypeSize
            string value = string.Empty;

            if (!IsAlternate())
            {
                // Per-row layout: the row is found by moving the index back by a fixed amount, and
                // an index that lands outside Rows throws ArgumentOutOfRangeException.
                CodeRow typeRow = Rows[index - ResourceReader.ReadInt32(13201)]; // Get the DType of the selected Value
                code = typeRow.Code; // The DType
                // A code the converter flags here raises NotImplementedException before any size
                // is read.
                if (converter.cbaab22a7f292d7b557f2759d0560d13f(code))
                    throw new NotImplementedException(StringResources.ReadString(20828));

                typeSize = converter.c16a48dec9511e2a1cde6d7650d09f06e(code);
                // The offset comes from the Start of a row chosen by its own shift, which can
                // differ from the row that gave the code.
                CodeRow sizeRow = Rows[index - ResourceReader.ReadInt32(13205)];
                blockSize = sizeRow.Start; // Size of the ValueBlock
                
                // The converter fills value through ref and returns false on failure, which
                // becomes an exception naming the index.
                if (!converter.c63dbdce511fc05db0064f0a413efe684(data, blockSize, typeSize, code, ref value)) // The value in string representation
                    throw new Exception(StringResources.ReadString(20923) + index + StringResources.ReadString(1));
            }
            else
            {
                // Alternate layout: one fixed row gives the code for every item, so all items
                // share one size.
                CodeRow firstRow = Rows[ResourceReader.ReadInt32(13209)];
                code = firstRow.Code;
                if (converter.cbaab22a7f292d7b557f2759d0560d13f(code))
                    throw new NotImplementedException(StringResources.ReadString(20828));
                
                typeSize = converter.c16a48dec9511e2a1cde6d7650d09f06e(code);
                // Items sit back to back; with a type size of 4 and an index 3 above the base
                // value, the offset is 4 * 3 = 12.
                blockSize = typeSize * (index - ResourceReader.ReadInt32(13213));
                if (!converter.c63dbdce511fc05db0064f0a413efe684(data, blockSize, typeSize, code, ref value))
                    throw new Exception(StringResources.ReadString(20988) + index + StringResources.ReadString(1));
            }
            return value;
        }

        /// <summary>
        /// Convert a PDU into a TSegment value string
        /// </summary>
        public string DecodeAll(byte[] data, string tableName)
        {
            // Any failure, including NotImplementedException from DecodeSegment, is rethrown as a
            // plain Exception that carries only the caught message, with a fixed prefix.
            try
            {
                ConfigDocument document = defaultDocument;
                if (tableName != "")
                    document = new ConfigDocument(registry, tableName); // Get the table with the right name

                // The result is the document name followed by each value and its parser's trailer,
                // in enabled-id order.
                string result = document.Name;
                List<int> ids = document.GetEnabledIds(); // TypeIDs
                foreach (int typeId in ids)
                {
                    RecordParser parser = document.FindById(typeId); // Get the IEC type from the table
                    // An enabled id with no parser stops the whole decode.
                    if (parser == null)
                        throw new Exception(StringResources.ReadString(21051));

                    // The same tableName is passed on, so for a non-empty name DecodeSegment
                    // builds its own ConfigDocument again for every id.
                    string value = DecodeSegment(data, tableName, typeId);
                    if (parser.HasTokens)
                        parser.Resolve(ref value); // Add the name of the enumeration
                    result += value + parser.Trailer;
                }
                return result;
            }
            catch (Exception e)
            {
                throw new Exception(StringResources.ReadString(21104) + e.Message);
            }
        }

        /// <summary>
        /// The layout depends only on whether one chosen row's Scale is zero; with no rows the
        /// index throws.
        /// </summary>
        public bool IsAlternate()
        {
            if (rows[ResourceReader.ReadInt32(13217)].Scale == 0) return ResourceReader.ReadInt32(13221) != 0;
            return ResourceReader.ReadInt32(13225) != 0;
        }

        // This is a list of tupel pairs, each containing the DataPointCount and the DType and IecType of the corresponding value
        public List<CodeRow> Rows
        {
            get { return rows; }
        }

        public int Id
        {
            get { return id; }
        }
        public string Label //name
        {
            get { return name; }
        }

        public int TotalBits
        {
            get
            {
                // An empty table returns a fixed value instead of indexing.
                if (rows.Count == 0) return ResourceReader.ReadInt32(13229);
                // A non-zero Scale means a uniform layout: Scale 8 with a code of size 2 gives 16.
                if (rows[ResourceReader.ReadInt32(13233)].Scale != 0)
                {
                    if (converter.cbaab22a7f292d7b557f2759d0560d13f(rows[ResourceReader.ReadInt32(13237)].Code))
                        throw new NotImplementedException(StringResources.ReadString(21167));
                    return rows[ResourceReader.ReadInt32(13241)].Scale * converter.c16a48dec9511e2a1cde6d7650d09f06e(rows[ResourceReader.ReadInt32(13245)].Code);
                }
                // Otherwise a row's Start plus the size of that row's code gives the end of the
                // data.
                return rows[rows.Count - ResourceReader.ReadInt32(13249)].Start + converter.c16a48dec9511e2a1cde6d7650d09f06e(rows[rows.Count - ResourceReader.ReadInt32(13253)].Code);
            }
        }
    }

    /// <summary>
    /// A value type, so rows read from a list are copies and changing them does not change the
    /// stored row.
    /// </summary>
    public struct CodeRow
    {
        // This is used in the DCT to build the Name address the name __ with the data types of the Vars.
        // The complete address has to know the amount of real values behind the name to address them correctly.
        public int Start; //DataPointQuantity;
        public int Code; //IecDType;
        public int Scale; //DataSize byte per datapoint
        public string Text; // Name

        public CodeRow(int start, int code, int scale, string text)
        {
            Start = start; // DataCount;
            Code = code; // IecType;
            Scale = scale; // DSize;
            Text = text;
        }
    }

    /// <summary>
    /// The three lists start empty and are filled from outside, through the list properties or
    /// AddMap and AddRule.
    /// </summary>
    public class CodeRegistry
    {
        GalbeVan.ConvPairTables pairTables;

        List<CodeTable> tables = new List<CodeTable>();
        // List of all conversion tables for translate all known Iec types to various DTypes
        List<RuleEntry> ruleEntries = new List<RuleEntry>();
        // List of Conversion pairs BOTH sides to iec type
        List<MapEntry> mapEntries = new List<MapEntry>();
        // List of Conversion pairs both sides Iec types
        public CodeRegistry(GalbeVan.ConvPairTables convPairTables)
        {
            pairTables = convPairTables;
        }

        bool CheckEntries()
        {
            // The checks run in order tables, maps, rules, and the first count above its limit
            // decides; if none is above, a last fixed value decides.
            if (tables.Count > ResourceReader.ReadInt32(13257)) return ResourceReader.ReadInt32(13261) != 0;
            if (mapEntries.Count > ResourceReader.ReadInt32(13265)) return ResourceReader.ReadInt32(13269) != 0;
            if (ruleEntries.Count > ResourceReader.ReadInt32(13273)) return ResourceReader.ReadInt32(13277) != 0;
            return ResourceReader.ReadInt32(13281) != 0;
        }

        public CodeTable FindTable(int tableId)
        {
            // Ids inside an inclusive range are all redirected to one id before the search.
            if (tableId >= ResourceReader.ReadInt32(13285) && tableId <= ResourceReader.ReadInt32(13289))
                tableId = ResourceReader.ReadInt32(13293);

            // The first table with a matching Id wins; null when none matches.
            foreach (CodeTable table in tables)
                if (table.Id == tableId)
                    return table;

            return null;
        }

        public string FindRule(int orderId, int tableId, int directionId)
        {
            // All three keys must match; the first match's Value is returned, or null.
            foreach (RuleEntry entry in ruleEntries)
                if (entry.Key /*OrderID*/ == orderId)
                    if (entry.Index /*TableID*/ == tableId)
                        if (entry.Version /*DirectionID*/ == directionId)
                            return entry.Value /*toDType*/;

            return null;
        }

        public string FindMap(int orderId, int tableId, int directionId)
        {
            foreach (MapEntry entry in mapEntries)
                if (entry.Key /*OrderID*/ == orderId)
                    if (entry.Index /*TableID*/ == tableId)
                        if (entry.Version /*DirectionID*/ == directionId)
                            return entry.Value /*toDType*/;

            return null;
        }

        public void AddMap(int orderId, int tableId, int directionId, string toDType)
        {
            // The check goes through the MapEntries property, so a list replaced by the setter is
            // the one checked and filled.
            foreach (MapEntry entry in MapEntries)
                if (entry.Key /*OrderID*/ == orderId)
                    if (entry.Index /*TableID*/ == tableId)
                        if (entry.Version /*DirectionID*/ == directionId)
                            return; // No double entries

            MapEntry x = new MapEntry(orderId, tableId, directionId, toDType);
            MapEntries.Add(x);
        }

        public void AddRule(int orderId, int tableId, int directionId, string toDType)
        {
            foreach (RuleEntry entry in RuleEntries)
                if (entry.Key /*OrderID*/ == orderId)
                    if (entry.Index /*TableID*/ == tableId)
                        if (entry.Version /*DirectionID*/ == directionId)
                            return; // No double entries

            RuleEntry x = new RuleEntry(orderId, tableId, directionId, toDType);
            RuleEntries.Add(x);
        }

        /// <summary>
        /// The lists are handed out directly, so callers can add to them without the repeat check.
        /// </summary>
        public List<CodeTable> Tables
        {
            get { return tables; }
            set { tables = value; }
        }

        public List<RuleEntry> RuleEntries
        {
            get { return ruleEntries; }
            set { ruleEntries = value; }
        }

        public List<MapEntry> MapEntries
        {
            get { return mapEntries; }
            set { mapEntries = value; }
        }

        public bool HasAnyEntries
        {
            get { return CheckEntries(); }
        }

        public GalbeVan.ConvPairTables PairTables
        {
            get { return pairTables; }
        }
    }

    /// <summary>
    /// Fields are set only in the constructor, so an entry never changes.
    /// </summary>
    public class KeyedEntry
    {
        int key; //OrderID
        int index; //TableID
        int version; //DirectionID
        string value = string.Empty; // toDType

        public KeyedEntry(int orderId, int tableId, int directionId, string toDType)
        {
            key = orderId;
            index = tableId;
            version = directionId;
            value = toDType;
        }

        public int Key { get { return key; } }
        public int Index { get { return index; } }
        public int Version { get { return version; } }
        public string Value { get { return value; } }
    }

    /// <summary>
    /// Adds nothing to its base; its type alone keeps it in the map list.
    /// </summary>
    public class MapEntry : KeyedEntry // ConversionPair Iec to Dtype
    {
        public MapEntry(int orderId, int tableId, int directionId, string toDType) : base(orderId, tableId, directionId, toDType)
        {
        }
    }

    /// <summary>
    /// Adds nothing to its base; its type alone keeps it in the rule list.
    /// </summary>
    public class RuleEntry : KeyedEntry // ConversionPair DType to Iec
    {
        public RuleEntry(int orderId, int tableId, int directionId, string toDType) : base(orderId, tableId, directionId, toDType)
        {
        }
    }
}
