/*
 * Reads XML command files into lists of Request objects and writes such lists back out as XML. On
 * load, the schema file in the application base directory is either passed with the file path to
 * SchemaLoader.ValidateDocument (LoadFromFile) or attached to the document's schema set (Load).
 * parseDocument then hands each root child to parseProperty, which builds a Request whose
 * conditions come from parseCondition and whose ProtocolNode tree comes from parseNode and
 * parseEntry; addSegmentCursors finally appends SegmentCursor children. Saving opens the root with
 * createXmlRoot and emits one element per request, with writeProperty recursing through the record
 * tree. Element names, attribute names and comparison values come from PackedStringTable and
 * PackedDataReader, and every method rethrows failures as a new Exception whose message is a table
 * prefix plus the inner message, so messages nest from outer call to inner.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;

using CommUtils;

namespace Protocol
{
    #region Class CommandFileSerializer

    /// <summary>
    /// Classe che si occupa di leggere e scrivere i file dei comandi.
    /// </summary>
    public class CommandFileSerializer
    {

        #region Costanti
        //********************************************************
        // Definizione delle costanti per la generazione degli XML
        //********************************************************
        #region Costanti

        private const string C_XML_NAMESPACE = "xmlns";

        private const string C_COMMAND_NAMESPACE = "vn";

        private const string C_NAMESPACE = "welvovia";

        private const string C_XSI_NAMESPACE = "xsi";

        private const string C_XSI_URI = "http://www.w3.org/2001/XMLSchema-instance";

        private const string C_XSI_ATTRIB_LOCATION = "schemaLocation";

        private const string C_XSI_ATTRIB_LOCATION_VALUE = "Command.xsd";

        private const string C_ATTR_BATCH = "Batch";

        private const string C_ATTR_PROP = "Property";

        private const string C_ATTR_VALIDPROP = "ProtectedList";

        private const string C_ATTR_VALIDVAL = "List";

        private const string C_ATTR_COMMAND = "Command";

        private const string C_ATTR_CONDITION = "Condition";

        private const string C_CONDITION_TEXT = "#text";

        private const string C_ATTR_TYPE = "Type";

        private const string C_ATTR_PR_ID = "PropertyId";

        private const string C_ATTR_PR_NAME = "Name";

        private const string C_ATTR_PR_DESC = "Description";

        private const string C_ATTR_PR_LENGTH = "Length";

        private const string C_ATTR_PR_FILENAME = "Filename";

        private const string C_ATTR_COND_NEG = "Negate";

        private const string C_ATTR_COND_EL = "Elements";

        private const string C_ATTR_COMM_RESP = "Response";

        private const string C_ATTR_PATTERN = "Pattern";

        private const string C_ATTR_MULTIPLE = "Multiple";

        private const string C_ATTR_MULTIPLE_NONE = "none";

        private const string C_ATTR_MULTIPLE_TRUE = "true";

        private const string C_ATTR_MULTIPLE_FALSE = "false";

        private const string C_ATTR_ONELEVEL_SEL_NONE = "none";

        private const string C_TYPE_SW_LEVEL_WARN = "warning";

        private const string C_TYPE_HW_LEVEL_FAULT = "error";

        #endregion

        #endregion

        #region Member Data

        /// <summary>
        /// Shared by parseNode and parseEntry to map element names to kind codes and to look up
        /// element types and sizes; loadStrings and writeProperty each create their own converter
        /// instead.
        /// </summary>
        private IECTypeConverter m_typeConverter = new IECTypeConverter();

        /// <summary>
        /// Replaced with a new SchemaLoader on every importXSD call, so it only ever holds the
        /// loader from the most recent file load.
        /// </summary>
        private SchemaLoader m_schemaLoader;

        private Request m_currcmd;
        
        /// <summary>
        /// Filled by parseDocument. Load and LoadFromFile assign a fresh list before parsing and
        /// return this same instance, so a list already handed to a caller is not cleared or reused
        /// by a later load.
        /// </summary>
        private List<Request> m_cmdsets;

        /// <summary>
        /// Element names built by loadStrings. isValidString checks membership in this list, and
        /// parseEntry uses the result to decide whether an element holds one value or a list of
        /// sub-elements.
        /// </summary>
        private List<string> m_validStrings;

        /// <summary>
        /// Segment options given to every ProtocolNode created in parseNode and every SegmentCursor
        /// created in addSegmentCursors.
        /// </summary>
        private ISegmentOptions m_Pack;

        #endregion

        #region Costruttori

        /// <summary>
        /// Costruttore della classe.
        /// </summary>
        public CommandFileSerializer(ISegmentOptions pkhdlr)
        {
            // Stored before the try block, so the options are kept even if the setup below fails
            // and throws.
            m_Pack = pkhdlr;

            try
            {
                m_currcmd=new Request();
                m_cmdsets = new List<Request>();
                loadStrings();
            }
            catch (Exception e)
            {
                // Any failure during setup, including in loadStrings, surfaces as a plain
                // Exception; only the inner message text is carried over, not the original
                // exception object.
                throw new Exception(PackedStringTable.ReadString(3276) + e.Message);
            }
        }
        #endregion

        //*************************************************************************
        //loadStrings
        //Load Valid Strings
        //*************************************************************************
        #region loadStrings(void)
        /// <summary>
        /// Lettura delle stringe valide.
        /// </summary>
        private void loadStrings()
        {
            // Lettura della stringa valida
            IECTypeConverter typeConverter = new IECTypeConverter();

            // The list is rebuilt from scratch on each call. It gets seven entries, each an
            // integer code read at a consecutive offset from PackedDataReader and turned into a
            // name by IecToString.
            m_validStrings = new List<string>();

            m_validStrings.Add(typeConverter.IecToString(PackedDataReader.ReadInt32(216)));

            m_validStrings.Add(typeConverter.IecToString(PackedDataReader.ReadInt32(220)));

            m_validStrings.Add(typeConverter.IecToString(PackedDataReader.ReadInt32(224)));

            m_validStrings.Add(typeConverter.IecToString(PackedDataReader.ReadInt32(228)));

            m_validStrings.Add(typeConverter.IecToString(PackedDataReader.ReadInt32(232)));

            m_validStrings.Add(typeConverter.IecToString(PackedDataReader.ReadInt32(236)));

            m_validStrings.Add(typeConverter.IecToString(PackedDataReader.ReadInt32(240)));

        }

        #endregion

        /// <summary>
        /// Resolves the schema path by joining the base directory and a table string, then has
        /// SchemaLoader validate the file at that path. Any validation error becomes an exception
        /// with a table prefix, and this happens before LoadFromFile parses anything.
        /// </summary>
        private void importXSD(string sFile)
        {
            try
            {
                m_schemaLoader = new SchemaLoader();

                string sSchema = AppDomain.CurrentDomain.BaseDirectory + PackedStringTable.ReadString(711);

                m_schemaLoader.ValidateDocument(sFile, sSchema);
            }
            catch(Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(734) + e.Message);
            }
        }
        
        /// <summary>
        /// The root's name, with its prefix removed, must equal one expected table string or
        /// parsing stops with an exception. Each child whose integer NodeType is not the value read
        /// from PackedDataReader becomes one Request, appended in document order.
        /// </summary>
        private void parseDocument(XmlNode xcd)
        {
            try
            {
                string sTemp=removePrefix(xcd.Name);
            
                if(sTemp!=PackedStringTable.ReadString(797))
                    throw new Exception(PackedStringTable.ReadString(808));

                foreach(XmlNode xc in xcd.ChildNodes)
                {
                    if ((int)xc.NodeType != PackedDataReader.ReadInt32(244))
                        m_cmdsets.Add(parseProperty(xc));
                }
            }
            catch(Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(851) + e.Message);
            }
        }

        /// <summary>
        /// Builds one Request from a command element. Attributes are matched by exact name in any
        /// order, with no prefix removal, and the element's child elements are handled only after
        /// all attributes have been read.
        /// </summary>
        private Request parseProperty(XmlNode xcd)
        {
            Request cmd = new Request();
            try
            {
                foreach (XmlAttribute xch in xcd.Attributes)
                {
                    string sName = xch.Name;

                    if (sName == PackedStringTable.ReadString(894))
                    {
                        // An empty kind attribute is rejected here, before the lookup below.
                        if (string.Equals(xch.Value, string.Empty))
                            throw new Exception(PackedStringTable.ReadString(1175));

                        // The kind is lowercased before it is compared with each table string.
                        // Each match selects a CommandType read from PackedDataReader, and a value
                        // that matches none of them throws.
                        string sKind = xch.Value.ToLower();

                        if (sKind == PackedStringTable.ReadString(964))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(300);
                        else if (sKind == PackedStringTable.ReadString(977))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(304);
                        else if (sKind == PackedStringTable.ReadString(984))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(308);
                        else if (sKind == PackedStringTable.ReadString(991))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(312);
                        else if (sKind == PackedStringTable.ReadString(1000))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(316);
                        else if (sKind == PackedStringTable.ReadString(1011))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(320);
                        else if (sKind == PackedStringTable.ReadString(1020))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(324);
                        else if (sKind == PackedStringTable.ReadString(1029))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(328);
                        else if (sKind == PackedStringTable.ReadString(1046))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(332);
                        else if (sKind == PackedStringTable.ReadString(1061))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(336);
                        else if (sKind == PackedStringTable.ReadString(1076))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(340);
                        else if (sKind == PackedStringTable.ReadString(1095))
                            cmd.CommandKind = (Request.CommandType)PackedDataReader.ReadInt32(344);
                        else
                            throw new Exception(PackedStringTable.ReadString(1104));
                    }
                    else if (sName == PackedStringTable.ReadString(903))
                    {
                        // iResp starts from a value read from PackedDataReader and keeps it only
                        // if the single-value branch leaves it unchanged.
                        ushort iResp = (ushort)PackedDataReader.ReadInt32(348);
                        ushort[] aValues = null;
                        string[] aParts = null;

                        // When the value contains the separator string, it is treated as a list of
                        // hex keys and IsMulti is set from one packed flag. Otherwise IsMulti is
                        // set from another packed flag and the value is parsed as a single hex
                        // number.
                        if (xch.Value.Contains(PackedStringTable.ReadString(1220)))
                        {
                            cmd.IsMulti = PackedDataReader.ReadInt32(352) != 0;
                            // The separator array's size and contents and the split options all
                            // come from PackedDataReader. Splitting therefore uses those
                            // characters rather than the string tested by Contains.
                            char[] aSeparators = new char[PackedDataReader.ReadInt32(356)];
                            aSeparators[PackedDataReader.ReadInt32(360)] = (char)PackedDataReader.ReadInt32(364);
                            aParts = xch.Value.Split(aSeparators, (StringSplitOptions)PackedDataReader.ReadInt32(368));
                            aValues = new ushort[aParts.Length];

                            // The loop's start and step both come from PackedDataReader. Each
                            // visited part is parsed as hex into the same index of aValues, and
                            // the first part that fails to parse aborts the whole command.
                            for (int i = PackedDataReader.ReadInt32(372); i < aParts.Length; i += PackedDataReader.ReadInt32(376))
                            {
                                if (!CConvert.ToUIntegerHex(aParts[i], ref aValues[i]))
                                    throw new Exception(PackedStringTable.ReadString(1223));
                            }
                        }
                        else
                        {
                            cmd.IsMulti = PackedDataReader.ReadInt32(380) != 0;

                            if (!CConvert.ToUIntegerHex(xch.Value, ref iResp))
                                throw new Exception(PackedStringTable.ReadString(1304));
                        }

                        // Only one of the two fields is assigned for each command: Keys in multi
                        // mode, Cas otherwise.
                        if (cmd.IsMulti)
                            cmd.Keys = aValues;
                        else
                            cmd.Cas = iResp;
                    }
                    else if (sName == PackedStringTable.ReadString(924))
                    {
                        cmd.Domain = xch.Value;
                    }
                    else if (sName == PackedStringTable.ReadString(941))
                    {
                        cmd.Owner = xch.Value;
                    }
                }

                // The two name checks are separate ifs, so both are tested for every child.
                // Conditions are appended in document order, a later record element replaces an
                // earlier one, and children with any other name are skipped without error.
                foreach (XmlNode xc in xcd.ChildNodes)
                {
                    if ((int)xc.NodeType != PackedDataReader.ReadInt32(384))
                    {
                        string sChild = removePrefix(xc.Name);

                        if (sChild == PackedStringTable.ReadString(1375))
                            cmd.Conditions.Add(parseCondition(xc));

                        if (sChild == PackedStringTable.ReadString(1394))
                            cmd.Record = parseNode(xc);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(1411) + e.Message);
            }

            return cmd;
        }

        /// <summary>
        /// Reads a condition element's attributes into local defaults, applies negation, builds the
        /// Condition from either a single value or a list of values, and then attaches an optional
        /// record child.
        /// </summary>
        private Condition parseCondition(XmlNode xcd)
        {
            Condition cond;
            try
            {
                ushort iParsed = 0;
                // The type, the value flag and the placement all start from values read from
                // PackedDataReader. bNegate is nullable so that a missing negate attribute can be
                // told apart from an explicit one.
                Condition.ConditionType eType = (Condition.ConditionType)PackedDataReader.ReadInt32(388);
                string sValue = string.Empty;
                string[] aParts = null;
                ushort[] aValues = null;
                bool bHasValue = PackedDataReader.ReadInt32(392) != 0;
                bool? bNegate = null;
                Condition.Placement ePlacement = (Condition.Placement)PackedDataReader.ReadInt32(396);
                string sText = string.Empty;

                foreach (XmlAttribute xch in xcd.Attributes)
                {
                    string sName = xch.Name;

                    if (sName == PackedStringTable.ReadString(894))
                    {
                        string sType = xch.Value;

                        // Three type strings are recognised. An empty type throws, but any other
                        // unrecognised non-empty type keeps the default type instead of failing,
                        // unlike the kind check in parseProperty.
                        if (sType == PackedStringTable.ReadString(1507))
                            eType = (Condition.ConditionType)PackedDataReader.ReadInt32(400);
                        else if (sType == PackedStringTable.ReadString(1520))
                            eType = (Condition.ConditionType)PackedDataReader.ReadInt32(404);
                        else if (sType == PackedStringTable.ReadString(1533))
                            eType = (Condition.ConditionType)PackedDataReader.ReadInt32(408);
                        else if (sType == "")
                            throw new Exception(PackedStringTable.ReadString(1548));
                    }
                    else if (sName == PackedStringTable.ReadString(903))
                    {
                        // Uses the same split-and-hex scheme as the value attribute in
                        // parseProperty, with its own packed separator, split options and loop
                        // bounds.
                        if (xch.Value.Contains(PackedStringTable.ReadString(1220)))
                        {
                            char[] aSeparators = new char[PackedDataReader.ReadInt32(412)];
                            aSeparators[PackedDataReader.ReadInt32(416)] = (char)PackedDataReader.ReadInt32(420);
                            aParts = xch.Value.Split(aSeparators, (StringSplitOptions)PackedDataReader.ReadInt32(424));
                            aValues = new ushort[aParts.Length];

                            for (int i = PackedDataReader.ReadInt32(428); i < aParts.Length; i += PackedDataReader.ReadInt32(432))
                            {
                                if (!CConvert.ToUIntegerHex(aParts[i], ref aValues[i]))
                                    throw new Exception(PackedStringTable.ReadString(1223));
                            }
                        }
                        else
                        {
                            // iParsed only confirms that the text is hex. The Condition is built
                            // from the original text in sValue, converted through
                            // CConvert.ToComInteger.
                            if (!CConvert.ToUIntegerHex(xch.Value, ref iParsed))
                                throw new Exception(PackedStringTable.ReadString(1304));

                            sValue = xch.Value;
                        }

                        // Set whenever a value attribute is present. If it is false at the end,
                        // the condition is rejected by the check that follows the negation step.
                        bHasValue = PackedDataReader.ReadInt32(436) != 0;
                    }
                    else if (sName == PackedStringTable.ReadString(1462))
                    {
                        string sNegate = xch.Value;

                        // Only two negate strings are accepted, and anything else throws. The two
                        // branches set bNegate from different packed values.
                        if (sNegate == PackedStringTable.ReadString(1599))
                            bNegate = PackedDataReader.ReadInt32(440) != 0;
                        else if (sNegate == PackedStringTable.ReadString(1608))
                            bNegate = PackedDataReader.ReadInt32(444) != 0;
                        else
                            throw new Exception(PackedStringTable.ReadString(1619));
                    }
                    else if (sName == PackedStringTable.ReadString(1475))
                    {
                        string sPlacement = xch.Value;

                        // Three placement strings are accepted, and any other value throws.
                        if (sPlacement == PackedStringTable.ReadString(1732))
                            ePlacement = (Condition.Placement)PackedDataReader.ReadInt32(448);
                        else if (sPlacement == PackedStringTable.ReadString(1011))
                            ePlacement = (Condition.Placement)PackedDataReader.ReadInt32(452);
                        else if (sPlacement == PackedStringTable.ReadString(1743))
                            ePlacement = (Condition.Placement)PackedDataReader.ReadInt32(456);
                        else
                            throw new Exception(PackedStringTable.ReadString(1758));
                    }
                    else if (sName == PackedStringTable.ReadString(1492))
                    {
                        sText = xch.Value;
                    }
                }

                // Negation is applied after all attributes are read, so attribute order does not
                // matter. The type is shifted by a packed offset, and results 0, 1 and 2 are
                // replaced with other packed types; types outside those three cases are left
                // unchanged.
                if (bNegate == true)
                {
                    switch ((int)eType - PackedDataReader.ReadInt32(460))
                    {
                        case 0:
                            eType = (Condition.ConditionType)PackedDataReader.ReadInt32(468);
                            break;
                        case 1:
                            eType = (Condition.ConditionType)PackedDataReader.ReadInt32(464);
                            break;
                        case 2:
                            eType = (Condition.ConditionType)PackedDataReader.ReadInt32(472);
                            break;
                    }
                }

                if (!bHasValue)
                    throw new Exception(PackedStringTable.ReadString(1875));

                // A null aParts means the single-value branch ran, so the scalar constructor is
                // used; otherwise the parsed array is passed.
                if (aParts == null)
                    cond = new Condition(eType, CConvert.ToComInteger(sValue));
                else
                    cond = new Condition(eType, aValues);

                // Text and Where are set only when they were given: an empty text or a zero
                // placement leaves the Condition's own defaults in place.
                if (sText != string.Empty)
                    cond.Text = sText;

                if (ePlacement != 0)
                    cond.Where = ePlacement;

                // Inside a condition only the record element is allowed as a child element. Any
                // other name throws with that name in the message, and a later record replaces an
                // earlier one.
                if (xcd.HasChildNodes)
                {
                    foreach (XmlNode xc in xcd.ChildNodes)
                    {
                        if ((int)xc.NodeType != PackedDataReader.ReadInt32(476))
                        {
                            string sChild = removePrefix(xc.Name);

                            if (string.Equals(sChild, PackedStringTable.ReadString(1394)))
                                cond.Record = parseNode(xc);
                            else
                                throw new Exception(PackedStringTable.ReadString(1938) + sChild + PackedStringTable.ReadString(1981));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(2044) + e.Message);
            }

            return cond;
        }

        /// <summary>
        /// Builds one ProtocolNode from a record element. Attributes set the address, label, body
        /// size and description; container children recurse into child nodes, and all other
        /// children go to parseEntry.
        /// </summary>
        private ProtocolNode parseNode(XmlNode xcd)
        {
            ProtocolNode node;
            try
            {
                node = new ProtocolNode(m_Pack);
                ushort iValue = (ushort)PackedDataReader.ReadInt32(480);
                // Starts from a value read from PackedDataReader. It is replaced when a body-size
                // attribute is present and is then passed to parseEntry as the expected size.
                ushort iBodySize = (ushort)PackedDataReader.ReadInt32(484);

                foreach (XmlAttribute xch in xcd.Attributes)
                {
                    string sName = xch.Name;

                    if (sName == PackedStringTable.ReadString(903))
                    {
                        iValue = (ushort)PackedDataReader.ReadInt32(488);

                        // Address and body size are parsed as hex, matching the uppercase hex that
                        // writeProperty writes for them. The message for a value that fails to
                        // parse includes that value.
                        if (!CConvert.ToUIntegerHex(xch.Value, ref iValue))
                            throw new Exception(PackedStringTable.ReadString(2121) + xch.Value + PackedStringTable.ReadString(2192));

                        node.Address = iValue;
                    }
                    else if (sName == PackedStringTable.ReadString(2099))
                    {
                        node.Label = xch.Value;
                    }
                    else if (sName == PackedStringTable.ReadString(2108))
                    {
                        iValue = (ushort)PackedDataReader.ReadInt32(492);

                        if (!CConvert.ToUIntegerHex(xch.Value, ref iValue))
                            throw new Exception(PackedStringTable.ReadString(2215) + xch.Value + PackedStringTable.ReadString(2192));

                        // Storing the size in iBodySize as well means every entry child of this
                        // node is checked against it. All attributes are read before any child, so
                        // attribute order does not matter.
                        node.BodySize = iBodySize = iValue;
                    }
                    else if (sName == PackedStringTable.ReadString(941))
                    {
                        node.Description = xch.Value;
                    }
                }

                if (xcd.HasChildNodes)
                {
                    foreach (XmlNode xc in xcd.ChildNodes)
                    {
                        if ((int)xc.NodeType != PackedDataReader.ReadInt32(496))
                        {
                            string sChild = removePrefix(xc.Name);

                            // For the two container element names, Kind is taken from the
                            // container's name and each child node is parsed recursively, linked
                            // to this node through Parent and added with AddChild. The continue
                            // keeps the container itself from reaching parseEntry.
                            if (string.Equals(sChild, PackedStringTable.ReadString(2278)) || string.Equals(sChild, PackedStringTable.ReadString(2305)))
                            {
                                node.Kind = (ushort)m_typeConverter.IecToShort(sChild);

                                foreach (XmlNode xsub in xc.ChildNodes)
                                {
                                    if ((int)xsub.NodeType != PackedDataReader.ReadInt32(500))
                                    {
                                        ProtocolNode child = parseNode(xsub);
                                        child.Parent = node;
                                        node.AddChild(child);
                                    }
                                }
                                continue;
                            }

                            // Any other child element is an entry. When there are several entry
                            // children, each one overwrites Kind and each adds its own entries to
                            // the same node.
                            parseEntry(ref node, xc, iBodySize);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(2314) + e.Message);
            }

            return node;
        }

        /// <summary>
        /// Fills a node from one entry element: optional alignment, Kind from the element name, a
        /// size from the length attribute, and one or more text entries.
        /// </summary>
        private void parseEntry(ref ProtocolNode node, XmlNode xcd, ushort iExpectedSize)
        {
            try
            {
                // Nodes of the excluded NodeType contribute nothing and return at once.
                if ((int)xcd.NodeType == PackedDataReader.ReadInt32(504))
                    return;

                string sName = removePrefix(xcd.Name);

                XmlAttribute xalign = xcd.Attributes[PackedStringTable.ReadString(2367)];

                // Convert.ToByte reads the alignment as decimal, unlike the hex parsing used for
                // address and size, and throws on values outside 0 to 255.
                if (xalign != null)
                    node.Alignment = Convert.ToByte(xalign.Value);

                node.Kind = (ushort)m_typeConverter.IecToShort(sName);

                XmlAttribute xlen = xcd.Attributes[PackedStringTable.ReadString(2384)];

                if (xlen != null)
                {
                    // The size is the length times the byte size of the kind's element type. For
                    // example, a length of 4 with an element type of size 2 gives 8, which passes
                    // when the expected size is 8 or 0 and throws when it is 6.
                    ushort iSize = (ushort)(CConvert.ToComInteger(xlen.Value) * m_typeConverter.GetTypeSize(m_typeConverter.GetElementType((int)node.Kind)));

                    // An expected size of 0 skips the check. A mismatch builds a message that
                    // lists the length, the type size, the computed size and the expected size.
                    if (iExpectedSize != 0 && iSize != iExpectedSize)
                    {
                        string[] owrap = new string[PackedDataReader.ReadInt32(508)];
                        owrap[PackedDataReader.ReadInt32(512)] = PackedStringTable.ReadString(2401);
                        owrap[PackedDataReader.ReadInt32(516)] = xlen.Value;
                        owrap[PackedDataReader.ReadInt32(520)] = PackedStringTable.ReadString(2454);
                        int iTypeSize = m_typeConverter.GetTypeSize(m_typeConverter.GetElementType((int)node.Kind));
                        owrap[PackedDataReader.ReadInt32(524)] = iTypeSize.ToString();
                        owrap[PackedDataReader.ReadInt32(528)] = PackedStringTable.ReadString(2457);
                        owrap[PackedDataReader.ReadInt32(532)] = iSize.ToString();
                        owrap[PackedDataReader.ReadInt32(536)] = PackedStringTable.ReadString(2460);
                        owrap[PackedDataReader.ReadInt32(540)] = iExpectedSize.ToString();
                        owrap[PackedDataReader.ReadInt32(544)] = PackedStringTable.ReadString(323);
                        throw new Exception(string.Concat(owrap));
                    }

                    node.BodySize = iSize;
                }

                // If the element name is one of m_validStrings, each of its child nodes, except
                // the excluded NodeType, must be named for the kind's element type, and each
                // child's inner text becomes one entry. Otherwise the element's whole inner text
                // is a single entry.
                if (isValidString(sName))
                {
                    // Enumerating an XmlNode yields its child nodes, so this visits the children
                    // of xcd.
                    foreach (XmlNode xc in xcd)
                    {
                        if ((int)xc.NodeType != PackedDataReader.ReadInt32(548))
                        {
                            string sChild = removePrefix(xc.Name);

                            if (m_typeConverter.IecToShort(sChild) != m_typeConverter.GetElementType(m_typeConverter.IecToShort(sName)))
                            {
                                string[] ohd = new string[PackedDataReader.ReadInt32(552)];
                                ohd[PackedDataReader.ReadInt32(556)] = PackedStringTable.ReadString(2491);
                                ohd[PackedDataReader.ReadInt32(560)] = sChild;
                                ohd[PackedDataReader.ReadInt32(564)] = PackedStringTable.ReadString(2518);
                                ohd[PackedDataReader.ReadInt32(568)] = sName;
                                ohd[PackedDataReader.ReadInt32(572)] = PackedStringTable.ReadString(323);
                                throw new Exception(string.Concat(ohd));
                            }

                            node.AddEntry(xc.InnerText);
                        }
                    }
                }
                else
                {
                    node.AddEntry(xcd.InnerText);
                }
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(2539) + e.Message);
            }
        }

        /// <summary>
        /// Compares exactly, so case matters, against each name from loadStrings. Both possible
        /// results are read from PackedDataReader.
        /// </summary>
        private bool isValidString(string sValue)
        {
            foreach (string sValid in m_validStrings)
            {
                if (string.Equals(sValid, sValue))
                    return PackedDataReader.ReadInt32(576) != 0;
            }

            return PackedDataReader.ReadInt32(580) != 0;
        }

        /// <summary>
        /// Finds the first occurrence of a table separator string. If the index equals a packed
        /// sentinel value the name is returned unchanged; otherwise the text after the index plus a
        /// packed offset is returned.
        /// </summary>
        private string removePrefix(string sValue)
        {
            int iIndex = sValue.IndexOf(PackedStringTable.ReadString(2602));

            if (iIndex == PackedDataReader.ReadInt32(584))
                return sValue;

            string sResult = sValue.Substring(iIndex + PackedDataReader.ReadInt32(588));
            return sResult;
        }

        /// <summary>
        /// Produces the hex text for a request's value attribute. Multi-key requests join their
        /// keys with the same separator string that parseProperty looks for; for example, keys 0x1A
        /// and 0x2 give "1A" and "2" joined by that separator, and a single Cas of 255 gives "FF".
        /// </summary>
        private string requestValueToString(Request cmd)
        {
            if (cmd.IsMulti && cmd.Keys != null)
            {
                string[] aParts = new string[cmd.Keys.Length];
                for (int i = 0; i < cmd.Keys.Length; i++)
                    aParts[i] = cmd.Keys[i].ToString("X");
                return string.Join(PackedStringTable.ReadString(1220), aParts);
            }

            return cmd.Cas.ToString("X");
        }

        /// <summary>
        /// Writes the XML declaration and opens the root element with its prefix, name and
        /// namespace, then adds namespace declarations and one more attribute. The root is left
        /// open: Save and SaveToFile close it after all requests, and its attributes must be
        /// written before any child element.
        /// </summary>
        private void createXmlRoot(ref XmlTextWriter xmlw)
        {
            try
            {
                xmlw.WriteStartDocument();
                xmlw.WriteStartElement(PackedStringTable.ReadString(2605), PackedStringTable.ReadString(797), PackedStringTable.ReadString(2610));
                xmlw.WriteAttributeString(PackedStringTable.ReadString(2621), PackedStringTable.ReadString(2605), null, PackedStringTable.ReadString(2610));
                xmlw.WriteAttributeString(PackedStringTable.ReadString(2621), PackedStringTable.ReadString(2632), null, PackedStringTable.ReadString(2639));
                xmlw.WriteAttributeString(PackedStringTable.ReadString(2632), PackedStringTable.ReadString(2722), null, PackedStringTable.ReadString(2751));
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(2786) + e.Message);
            }
        }

        /// <summary>
        /// Writes one node as a record element with hex address and body size. It then writes the
        /// node's value content according to its kind, recurses into child nodes, and closes the
        /// elements it opened.
        /// </summary>
        private void writeProperty(ref XmlTextWriter xmlw, ProtocolNode prop)
        {
            try
            {
                xmlw.WriteStartElement(PackedStringTable.ReadString(2605), PackedStringTable.ReadString(1394), null);

                ushort iAddress = prop.Address;
                xmlw.WriteAttributeString(PackedStringTable.ReadString(903), iAddress.ToString("X"));

                ushort iBodySize = prop.BodySize;
                xmlw.WriteAttributeString(PackedStringTable.ReadString(2108), iBodySize.ToString("X"));

                IECTypeConverter typeConverter = new IECTypeConverter();
                ushort iKind = prop.Kind;
                bool bWriteFirstEntry = false;

                // Kind minus a packed offset picks the layout. Cases 0, 1, 2, 4, 5, 6 and 8 write
                // a complete container element with one child per entry, named for the element
                // type; cases 3 and 7 write only the first entry.
                switch (iKind - PackedDataReader.ReadInt32(592))
                {
                    case 0:
                    case 1:
                    case 2:
                    case 4:
                    case 5:
                    case 6:
                    case 8:
                        xmlw.WriteStartElement(PackedStringTable.ReadString(2605), typeConverter.IecToString((int)prop.Kind), null);

                        foreach (string sEntry in prop.Entries)
                            xmlw.WriteElementString(PackedStringTable.ReadString(2605), typeConverter.IecToString(typeConverter.GetElementType((int)prop.Kind)), null, sEntry);

                        xmlw.WriteEndElement();
                        break;
                    case 3:
                    case 7:
                        bWriteFirstEntry = true;
                        break;
                    default:
                        // For other kinds a second packed offset is used: case 0 writes an empty
                        // element, cases 1 and 2 open an element without closing it, and any other
                        // kind writes only the first entry.
                        switch (iKind - PackedDataReader.ReadInt32(596))
                        {
                            case 0:
                                xmlw.WriteElementString(PackedStringTable.ReadString(2605), typeConverter.IecToString((int)prop.Kind), null, "");
                                break;
                            case 1:
                            case 2:
                                xmlw.WriteStartElement(PackedStringTable.ReadString(2605), typeConverter.IecToString((int)prop.Kind), null);
                                break;
                            default:
                                bWriteFirstEntry = true;
                                break;
                        }
                        break;
                }

                // The first entry is written only when the entry count exceeds a packed threshold,
                // as an element named for the node's kind.
                if (bWriteFirstEntry && prop.Entries.Count > PackedDataReader.ReadInt32(600))
                    xmlw.WriteElementString(PackedStringTable.ReadString(2605), typeConverter.IecToString((int)prop.Kind), null, prop.Entries[PackedDataReader.ReadInt32(604)]);

                // Children whose Kind equals a packed value are skipped. When children exist, one
                // extra WriteEndElement follows the loop, in addition to the one that closes the
                // record element.
                if (prop.Children.Count > PackedDataReader.ReadInt32(608))
                {
                    foreach (ProtocolNode child in prop.Children)
                    {
                        if (child.Kind != PackedDataReader.ReadInt32(612))
                            writeProperty(ref xmlw, child);
                    }

                    xmlw.WriteEndElement();
                }

                xmlw.WriteEndElement();
            }
            catch (Exception e)
            {
                // The address in this message is written in decimal, not the hex used in the
                // attribute. Because the method is recursive, a failure deep in the tree yields a
                // nested message holding each ancestor's address.
                ushort iAddress = prop.Address;
                throw new Exception(PackedStringTable.ReadString(2857) + iAddress.ToString() + PackedStringTable.ReadString(2912) + e.Message);
            }
        }

        /// <summary>
        /// Appends SegmentCursor children after parsing. Load and LoadFromFile call it once for
        /// each request's record, and a null record returns at once.
        /// </summary>
        private void addSegmentCursors(ProtocolNode prop)
        {
            try
            {
                if (prop == null)
                    return;

                // For nodes of either of two packed kinds, a cursor is added when there are no
                // children. A further cursor is added when the child at index Count minus a packed
                // offset is not already a SegmentCursor.
                if (prop.Kind == PackedDataReader.ReadInt32(616) || prop.Kind == PackedDataReader.ReadInt32(620))
                {
                    if (prop.Children.Count == 0)
                        prop.Children.Add(new SegmentCursor(prop, m_Pack));

                    if (!(prop.Children[prop.Children.Count - PackedDataReader.ReadInt32(624)] is SegmentCursor))
                        prop.Children.Add(new SegmentCursor(prop, m_Pack));
                }

                // Each non-cursor child whose child count exceeds a packed threshold gets a cursor
                // appended and is then processed recursively. Deeper nodes are reached only
                // through children that pass this test.
                foreach (ProtocolNode child in prop.Children)
                {
                    if (!(child is SegmentCursor))
                    {
                        if (child.Children.Count > PackedDataReader.ReadInt32(628))
                        {
                            child.Children.Add(new SegmentCursor(child, m_Pack));
                            addSegmentCursors(child);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(2919) + e.Message);
            }
        }

        /// <summary>
        /// Parses a command document from a caller-owned stream. The schema found in the base
        /// directory is attached to the document's schema set before loading, and the parsed
        /// requests then get their segment cursors.
        /// </summary>
        public List<Request> Load(Stream stream)
        {
            List<Request> result;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With a null resolver, the document cannot make XmlDocument fetch external
                // resources while loading.
                xmlDoc.XmlResolver = null;

                string sSchema = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PackedStringTable.ReadString(711));

                XmlSchema schema = new SchemaLoader().LoadSchema(sSchema);

                xmlDoc.Schemas.Add(schema);

                xmlDoc.Load(stream);

                XmlNode ndRoot = xmlDoc.DocumentElement;

                // A root without children produces no requests, and the returned list is empty.
                m_cmdsets = new List<Request>();
                if (ndRoot.HasChildNodes)
                    parseDocument(ndRoot);

                // Cursors are added only after every request has been parsed, so all records are
                // complete by then.
                foreach (Request cmd in m_cmdsets)
                    addSegmentCursors(cmd.Record);

                result = m_cmdsets;
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(2992) + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Checks the file against the schema through importXSD before the document is loaded, so a
        /// validation failure stops the load before any parsing. It then follows the same parse and
        /// cursor steps as Load.
        /// </summary>
        public List<Request> LoadFromFile(string file)
        {
            List<Request> result;
            try
            {
                importXSD(file);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                xmlDoc.Load(file);

                XmlNode ndRoot = xmlDoc.DocumentElement;

                m_cmdsets = new List<Request>();
                if (ndRoot.HasChildNodes)
                    parseDocument(ndRoot);

                foreach (Request cmd in m_cmdsets)
                    addSegmentCursors(cmd.Record);

                result = m_cmdsets;
            }
            catch (Exception e)
            {
                // Unlike the other wrappers, this message includes the file path between two table
                // strings.
                throw new Exception(PackedStringTable.ReadString(3071) + file + PackedStringTable.ReadString(3126) + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes the requests to a file, creating its directory first if needed. Each request
        /// becomes one element holding a fixed type string, the hex value from
        /// requestValueToString, and its record written by writeProperty.
        /// </summary>
        public void SaveToFile(List<Request> clstCommCmds, string file)
        {
            try
            {
                // Only the empty string is rejected here. A null path fails at Contains instead,
                // and that error is wrapped by this method's catch.
                if (file == string.Empty)
                    throw new Exception(PackedStringTable.ReadString(3131));

                // A path that lacks the separator string gets a table prefix added in front.
                if (!file.Contains(PackedStringTable.ReadString(3172)))
                    file = PackedStringTable.ReadString(3175) + file;

                // The substring length is the index of the last separator, so the directory part
                // excludes that separator and the file name.
                string sDirectory = file.Substring(PackedDataReader.ReadInt32(632), file.LastIndexOf(PackedStringTable.ReadString(3172)));

                if (!Directory.Exists(sDirectory))
                    Directory.CreateDirectory(sDirectory);

                // XmlTextWriter creates the file, or overwrites an existing one, and writes UTF-8,
                // with Encoding.UTF8 adding its byte order mark.
                XmlTextWriter xmlwr = new XmlTextWriter(file, System.Text.Encoding.UTF8);

                xmlwr.Formatting = (Formatting)PackedDataReader.ReadInt32(636);

                createXmlRoot(ref xmlwr);

                // For each request only the type, value and record are written. The type attribute
                // uses the same table string every time, whatever the request's CommandKind.
                foreach (Request cm2send in clstCommCmds)
                {
                    xmlwr.WriteStartElement(PackedStringTable.ReadString(2605), PackedStringTable.ReadString(3180), PackedStringTable.ReadString(2610));
                    xmlwr.WriteAttributeString(PackedStringTable.ReadString(894), PackedStringTable.ReadString(1011));

                    // The value attribute holds the response key or keys in hex, as parseProperty
                    // reads them.
                    string sValue = requestValueToString(cm2send);

                    xmlwr.WriteAttributeString(PackedStringTable.ReadString(903), sValue);

                    // The request's Record is read directly by writeProperty, so every request
                    // must carry a record.
                    writeProperty(ref xmlwr, cm2send.Record);
                    xmlwr.WriteEndElement();
                }

                // Closes the root element that createXmlRoot left open; Flush and Close then write
                // the remaining output and release the file.
                xmlwr.WriteEndElement();

                xmlwr.Flush();

                xmlwr.Close();
            }
            catch(Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(3195) + e.Message);
            }
        }

        /// <summary>
        /// Writes the same structure as SaveToFile to a caller-supplied stream. Only Flush is
        /// called at the end, so the stream is left open and stays with the caller.
        /// </summary>
        public void Save(List<Request> clstCommCmds, Stream stream)
        {
            try
            {
                XmlTextWriter xmlwr = new XmlTextWriter(stream, System.Text.Encoding.UTF8);

                xmlwr.Formatting = (Formatting)PackedDataReader.ReadInt32(640);

                createXmlRoot(ref xmlwr);

                foreach (Request cm2send in clstCommCmds)
                {
                    xmlwr.WriteStartElement(PackedStringTable.ReadString(2605), PackedStringTable.ReadString(3180), PackedStringTable.ReadString(2610));
                    xmlwr.WriteAttributeString(PackedStringTable.ReadString(894), PackedStringTable.ReadString(1011));

                    string sValue = requestValueToString(cm2send);

                    xmlwr.WriteAttributeString(PackedStringTable.ReadString(903), sValue);

                    writeProperty(ref xmlwr, cm2send.Record);
                    xmlwr.WriteEndElement();
                }

                xmlwr.WriteEndElement();

                xmlwr.Flush();
            }
            catch (Exception e)
            {
                throw new Exception(PackedStringTable.ReadString(3195) + e.Message);
            }
        }
    }
    #endregion
}
