using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections.Generic;

using GalbeVan;

namespace App
{
    /// <summary>
    /// Each instance holds exactly one XmlDocument. Writing needs a document element: an instance
    /// made with DocumentInit.Empty has none until LoadFromStream fills it, while one made with
    /// WithTargetInfo already has its ROOT.
    /// </summary>
    public class DriveConfigDocument : IItemGroupOperations
    {
        // XML Tags
        private const string sXMLTAG_ROOT = "ROOT";
        /// <summary>
        /// Type, Version and Date are written as attributes of ROOT, while TargetInfo names the
        /// child element that readElements hands to TargetInfoSerializer.ParseTargetInfoNode. On
        /// load the Type attribute is matched but ignored.
        /// </summary>
        private const string sXMLTAG_TARGET_INFO = "TargetInfo";
        private const string sXMLTAG_TARGET_INFO_TYPE = "Type";
        private const string sXMLTAG_TARGET_INFO_VERSION = "Version";
        private const string sXMLTAG_TARGET_INFO_DATE = "Date";

        /// <summary>
        /// These are the element names of the item tree. Together with TypeMemberInfo, and besides
        /// TargetInfo, they are the only names readElements descends into.
        /// </summary>
        private const string sXMLTAG_ITEMGROUP = "ItemGroup";
        private const string sXMLTAG_ITEMATTRIBUTE = "ItemAttribute";
        private const string sXMLTAG_ITEM = "Item";

        // XML_TAGS shared by ElementTypes
        private const string sXMLTAG_ATTRIBUTEVALUE = "AttributeValue";
        /// <summary>
        /// These child elements hold an element's own data. Name and Value are plain text, while
        /// Type and Size must parse as integers wherever readAttributeValue meets them, or loading
        /// throws.
        /// </summary>
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_NAME = "Name";
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_TYPE = "Type";
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE = "Value";
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_SIZE = "Size";

        /// <summary>
        /// Module, Table and Row are reused as the three ID attributes on every tree element and on
        /// FormatText and FormatString elements, while ConvPairTable carries only Module and Table.
        /// writeXMLElementAttributes parses them, and the XPath lookups filter on them.
        /// </summary>
        private const string sXMLTAG_CONVPAIRTABLE = "ConvPairTable";
        private const string sXMLTAG_CONVPAIRTABLE_TYPE_MODUL = "Module";
        private const string sXMLTAG_CONVPAIRTABLE_TYPE_TABLE = "Table";
        private const string sXMLTAG_CONVPAIRTABLE_TYPE_ROW = "Row";

        /// <summary>
        /// An ItemGroup carries DefaultName, NoIndex and Loaded as extra attributes. An Item
        /// carries DefaultIndex, but only when that index is not empty.
        /// </summary>
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_DEFAULT_NAME = "DefaultName";
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_NO_INDEX = "NoIndex";
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_DEFAULT_INDEX = "DefaultIndex";
        private const string sXMLTAG_ATTRIBUTEVALUE_TYPE_LOADED_FROM_DRIVE = "Loaded";

        /// <summary>
        /// A ConvPair holds Text, Value and VisibleLock children, followed by TextModule, TextTable
        /// and TextRow. The last three names are written as string literals in saveConversionTables
        /// and readConversionTables.
        /// </summary>
        private const string sXMLTAG_CONVPAIRTABLES = "ConvPairTables";
        private const string sXMLTAG_CONVPAIRTABLE_TYPE_CONVPAIR_HEADER = "ConvPair";
        private const string sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_TEXT = "Text";
        private const string sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_VISIBLE_LOCK = "VisibleLock";

        /// <summary>
        /// SpecialDataTypeFormatData is a ROOT child with three sections.
        /// SpecialDataTypeFormatInfos holds one SpecialDataTypeFormatInfo per CodeTable, with
        /// IECType and FormatString attributes; the other two sections are FormatTexts and
        /// FormatStrings.
        /// </summary>
        private const string sXMLTAG_SPECIAL_DATATYPEFORMATDATA = "SpecialDataTypeFormatData";
        private const string sXMLTAG_SPECIAL_DATATYPEFORMATINFOS = "SpecialDataTypeFormatInfos";
        private const string sXMLTAG_SPECIAL_DATATYPEFORMATINFO = "SpecialDataTypeFormatInfo";
        private const string sXMLTAG_SPECIAL_DATATYPEFORMATDATA_TYPE_IECTYPE = "IECType";
        private const string sXMLTAG_SPECIAL_DATATYPEFORMATDATA_TYPE_FORMATSTRING = "FormatString";

        /// <summary>
        /// TypeMemberInfo serves two roles. Under TypeMemberInfos it is a code row with Offset,
        /// Type, TableSize and Name attributes, and inside the item tree it is a DriveElement with
        /// Name and Value children. readElements never reaches the first kind, because it does not
        /// descend into SpecialDataTypeFormatData.
        /// </summary>
        private const string sXMLTAG_SPECIAL_TYPEMEMBERINFOS = "TypeMemberInfos";
        private const string sXMLTAG_SPECIAL_TYPEMEMBERINFO = "TypeMemberInfo";
        private const string sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_OFFSET = "Offset";
        private const string sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_TYPE = "Type";
        private const string sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_TABLE_SIZE = "TableSize";
        private const string sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_NAME = "Name";

        /// <summary>
        /// Each FormatText and FormatString element carries Module, Table, Row and Value attributes
        /// and has no children.
        /// </summary>
        private const string sXMLTAG_SPECIAL_FORMAT_TEXTS = "FormatTexts";
        private const string sXMLTAG_SPECIAL_FORMAT_TEXT = "FormatText";
        private const string sXMLTAG_SPECIAL_FORMAT_TEXT_TYPE_FORMAT_STRINGS = "FormatStrings";
        private const string sXMLTAG_SPECIAL_FORMAT_TEXT_TYPE_FORMAT_STRING = "FormatString";
        /// <summary>
        /// This prefix marks a hex-encoded byte array in a Value text. For example, the bytes 0x0A
        /// and 0xFF are stored as Byte[]:0AFF, and readAttributeValue parses that text back into
        /// the same two bytes.
        /// </summary>
        private const string BYTE_ARR = "Byte[]:";

        /// <summary>
        /// Each comment string is stored in the Text attribute of its own Comment element under
        /// Comments.
        /// </summary>
        private const string sXMLTAG_COMMENTS = "Comments";
        private const string sXMLTAG_COMMENT = "Comment";

        /// <summary>
        /// Empty leaves the XmlDocument without any node, which suits a later load. WithTargetInfo
        /// builds the declaration and ROOT with its target info.
        /// </summary>
        public enum DocumentInit
        {
            Empty          = 0,
            WithTargetInfo = 1
        }

        /// <summary>
        /// The chosen value is stored in m_oModuleType and written as the root Type attribute
        /// through Convert.ToString, which gives the member name, so PARAM is written as PARAM
        /// rather than 1. Loading does not read it back.
        /// </summary>
        public enum ConfigOrigin
        {
            UNDEFINED = 0,
            PARAM     = 1,
            FAULT     = 2,
            MONITOR   = 3,
            USER_SET  = 4
        }

        // CTOR
        public DriveConfigDocument(DocumentInit eMode, TargetInfo oTargetInfo, ConfigOrigin eTargetModule, string oTargetModuleVersion)
        {
            m_oModuleType = eTargetModule;
            m_oXmlDoc     = new XmlDocument();

            switch (eMode)
            {
                case DocumentInit.WithTargetInfo:
                    this.CreateNewModeXML(oTargetInfo, m_oModuleType, oTargetModuleVersion);
                    break;

                // Any mode other than WithTargetInfo leaves the document empty, so DocumentElement
                // stays null until LoadFromStream fills it.
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the document skeleton: the XML declaration first, then ROOT with its Type,
        /// Version and Date attributes and the target info.
        /// </summary>
        private void CreateNewModeXML(TargetInfo oTargetInfo, ConfigOrigin eTargetModule, string oTargetModuleVersion)
        {
            //Root-Element
            XmlNode oRootNode = m_oXmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            // The declaration is appended before ROOT so that it is the first node of the saved
            // file, as XML requires of a declaration.
            XmlNode oRootAppendChild = m_oXmlDoc.AppendChild(oRootNode);

            XmlElement oRootElement = m_oXmlDoc.CreateElement(sXMLTAG_ROOT);
            oRootElement.SetAttribute(sXMLTAG_TARGET_INFO_TYPE, Convert.ToString(eTargetModule));
            oRootElement.SetAttribute(sXMLTAG_TARGET_INFO_VERSION, oTargetModuleVersion);
            // The "d" pattern is the current culture's short date, so the stored text depends on
            // the machine's culture settings. readAttribute copies it back unparsed, as a plain
            // string.
            oRootElement.SetAttribute(sXMLTAG_TARGET_INFO_DATE, DateTime.Now.ToString("d"));

            TargetInfoSerializer oTargetInfoSerializer = new TargetInfoSerializer();
            // TargetInfoSerializer receives the document and the root element by reference.
            // Whatever it adds to the root is already in place when ROOT is attached to the
            // document in the next step. readRootElement later refuses any file whose tree yields
            // no TargetInfo element.
            oTargetInfoSerializer.AppendTargetInfoToXml(oTargetInfo, ref m_oXmlDoc, ref oRootElement);

            XmlNode oRootAppendChildElement = m_oXmlDoc.AppendChild(oRootElement);
        }

        /// <summary>
        /// Appends the content sections to the existing ROOT in this order: the item tree starting
        /// at oItemGroup, ConvPairTables, SpecialDataTypeFormatData, then Comments, which is left
        /// out when the list is null or empty. ROOT must already exist; with an empty document the
        /// root is null and the first append fails. Each call adds a further full set of sections.
        /// </summary>
        public void WriteContent(ItemGroup oItemGroup, ConvPairTables oConvPairTables, CodeRegistry oCodeRegistry, List<string> oCommentList)
        {
            try
            {
                //Root-Element
                XmlElement xmlRootElement = m_oXmlDoc.DocumentElement;

                //ItemGroup(s) schreiben
                this.WriteItemGroup(ref xmlRootElement, oItemGroup);

                // oConvPairTables and oCodeRegistry are enumerated without a null check, and any
                // exception they cause is wrapped by the catch below.
                this.saveConversionTables(oConvPairTables);

                // SpecialDataTypes save
                this.saveSpecialDataTypes(oCodeRegistry);

                // Comments save
                this.saveComments(oCommentList);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is a German prefix
                // followed by the original message. The original exception is not attached as
                // InnerException.
                throw new Exception("Fehler im parametrierten Datenmodell:\n" + ex.Message);
            }
        }

        /// <summary>
        /// oStreamXML is a file path, and XmlTextWriter creates or overwrites that file.
        /// Encoding.UTF8 makes the writer emit a byte order mark before the declaration.
        /// </summary>
        public void SaveToFile(string oStreamXML)
        {
            XmlTextWriter xWriter = null;

            try
            {
                xWriter = new XmlTextWriter(oStreamXML, Encoding.UTF8);
                xWriter.Formatting = Formatting.Indented;
                m_oXmlDoc.Save(xWriter);
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim speichern der XML-Datei:\n" + ex.Message);
            }
            finally
            {
                if (xWriter != null)
                {
                    // Closing in finally releases the file even when Save throws, and the wrapped
                    // exception still propagates.
                    xWriter.Close();
                }
            }
        }

        /// <summary>
        /// Serializes the document the same way as SaveToFile, but into memory, and returns the
        /// bytes, which start with the UTF-8 byte order mark.
        /// </summary>
        public byte[] ToByteArray()
        {
            try
            {
                MemoryStream oStream   = new MemoryStream();
                XmlTextWriter xWriter = new XmlTextWriter(oStream, Encoding.UTF8);

                xWriter.Formatting = Formatting.Indented;
                m_oXmlDoc.Save(xWriter);

                // Close flushes the writer's buffered output into the stream before ToArray reads
                // it. ToArray still works on a closed MemoryStream.
                xWriter.Close();

                return oStream.ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim speichern der XML-Datei:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the document content with the parsed stream and fills the drive from it.
        /// rootGroup receives the top-level ItemGroup and convPairTables is replaced by a new
        /// ConvPairTables. The drive's SDTFormatManager gets the CodeRegistry, and its Comments get
        /// the list.
        /// </summary>
        public void LoadFromStream(Stream oFileStream, Drive driveToUse, ref ItemGroup rootGroup, ref ConvPairTables convPairTables)
        {
            // driveToUse must be set before parsing, because readAttribute, readElements and
            // readSpecialDataTypes write into it or read from it.
            this.driveToUse = driveToUse;

            try
            {
                // parse file
                m_oXmlDoc.XmlResolver = null;
                // With XmlResolver cleared just above, Load does not fetch external DTDs or
                // entities that the file references. PreserveWhitespace is false by default, so
                // indentation does not appear as child nodes for the readers below.
                m_oXmlDoc.Load(oFileStream);

                // This list stays null unless readComments finds a Comments element and replaces
                // it.
                List<String> comments = null;

                this.driveToUse.SDTFormatManager = readRootElement(ref rootGroup, ref convPairTables, ref comments); // Root-Element
                this.driveToUse.Comments = comments;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing TargetInfo, surfaces as an Exception with
                // this German prefix placed before the inner message.
                throw new Exception("Fehler beim lesen der XML-Datei:\n" + ex.Message);
            }
        }

        // private methods
        private XmlNode getItemAttributeNode(ItemGroup oItemGroup)
        {
            string strTemp;
            XmlNode oNode;

            // The path selects the first ItemGroup under ROOT whose Module, Table and Row
            // attributes match the group's IDs. If no such group was written, the result is null.
            strTemp = sXMLTAG_ROOT + "//" + sXMLTAG_ITEMGROUP
                    + "[@" + sXMLTAG_CONVPAIRTABLE_TYPE_MODUL + "='" + oItemGroup.Module.ToString() + "'"
                    + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_TABLE + "='" + oItemGroup.Table.ToString() + "'"
                    + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_ROW + "='" + oItemGroup.Row.ToString() + "']";

            // SelectSingleNode evaluates the path from the document node, so ROOT must be the
            // document element, and the double slash matches ItemGroups at any depth. For a group
            // with Module 5, Table 2 and Row 7, the path is ROOT//ItemGroup[@Module='5' and
            // @Table='2' and @Row='7'].
            oNode   = m_oXmlDoc.SelectSingleNode(strTemp);

            return oNode;
        }

        /// <summary>
        /// The signature matches a ValidationEventHandler. It throws for every event it receives,
        /// warnings included, because e.Severity is not checked.
        /// </summary>
        public void OnValidationError(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            throw new Exception("Validation Error: " + e.Message);
        }

        // reading Root-Element
        private CodeRegistry readRootElement(ref ItemGroup rootGroup, ref ConvPairTables convPairTables, ref List<String> oCommentList)
        {
            // Reads the loaded document in a fixed order: root attributes, item tree, conversion
            // tables, special data types, then comments. Conversion tables come before special
            // data types because the CodeRegistry is built on top of them. A root without child
            // nodes skips every section, and the TargetInfo check below then throws.
            CodeRegistry specialDataTypeFormatMangerResult = null;
            XmlNode rootNode = m_oXmlDoc.DocumentElement;

            this.readAttribute(rootNode);

            if (rootNode.HasChildNodes)
            {
                this.readElements(null, rootNode, ref rootGroup);

                this.readConversionTables(rootNode, ref convPairTables); // read conversion tables

                specialDataTypeFormatMangerResult = this.readSpecialDataTypes(rootNode, convPairTables);

                this.readComments(rootNode, ref oCommentList);
            }

            // _targetInfoRead is set only by readElements, when it meets a TargetInfo element. A
            // file whose tree lacks one therefore fails here, even after everything else has been
            // read.
            if (!_targetInfoRead)
            {
                throw new Exception("Load-Fehler: FactoryParameter-Datei hat kein TargetInfo");
            }

            return specialDataTypeFormatMangerResult;
        }

        /// <summary>
        /// Copies Version and Date from the root element into the drive's properties as plain
        /// strings. Type is matched but ignored, and any other attribute name is skipped.
        /// </summary>
        private void readAttribute(XmlNode oNodeWithAttributes)
        {
            try
            {
                foreach (XmlAttribute oXmlAttr in oNodeWithAttributes.Attributes)
                {
                    switch (oXmlAttr.Name)
                    {
                        case sXMLTAG_TARGET_INFO_TYPE:
                            break;

                        case sXMLTAG_TARGET_INFO_VERSION:
                            driveToUse.DriveProperties.Version = oXmlAttr.Value;
                            break;

                        case sXMLTAG_TARGET_INFO_DATE:
                            driveToUse.DriveProperties.Date = oXmlAttr.Value;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Fehler beim traversieren der Root-Attribute:\n" + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds one XML node as a model element and then, recursively, its relevant children.
        /// parentElement is the model element of the enclosing node, or null at ROOT and below
        /// nodes that produce no parent. oItemGroup receives each ItemGroup met with a null parent,
        /// so with several top-level groups the last one wins. Each call has its own locals, so a
        /// missing child or attribute never inherits a sibling's value.
        /// </summary>
        private void readElements(GalbeVan.Element parentElement, XmlNode oNodeWithElements, ref GalbeVan.ItemGroup oItemGroup)
        {
            // The IDs default to 65535 (ushort.MaxValue) and keep that value when the element
            // lacks the matching attribute. For example, an Item without a Row attribute is
            // constructed with row 65535.
            int    moduleID   = (int)ushort.MaxValue;
            int    tableID    = (int)ushort.MaxValue;
            int    rowID      = (int)ushort.MaxValue;
            string strName    = string.Empty;
            int    var1       = (int)ushort.MaxValue;
            int    var2       = (int)ushort.MaxValue;
            object value      = null;

            GalbeVan.ItemGroup oNewItemGroup = null;
            GalbeVan.ItemAttribute oNewAttribute  = null;
            GalbeVan.Item oNewItem       = null;

            DriveElement oNewField = null;
            GalbeVan.Element oNewParentElement  = null;

            string strNode = oNodeWithElements.Name;

            // ROOT carries Type, Version and Date rather than IDs, so its attributes are not
            // parsed here; readAttribute has already handled them.
            if (!strNode.Equals(sXMLTAG_ROOT))
            {
                this.writeXMLElementAttributes(oNodeWithElements.Attributes, ref moduleID, ref tableID, ref rowID);
            }

            switch (strNode)
            {
                case sXMLTAG_ROOT:
                    break;

                // The target info is parsed by TargetInfoSerializer and stored in the drive's
                // communication settings. This is the only place that sets _targetInfoRead.
                case sXMLTAG_TARGET_INFO:
                    TargetInfoSerializer oTargetInfoSerializer = new TargetInfoSerializer();
                    TargetInfo oRecoveredTargetInfo = oTargetInfoSerializer.ParseTargetInfoNode(oNodeWithElements);
                    this.driveToUse.CommunicationSettings.TargetInfoReadFromXML = oRecoveredTargetInfo;
                    _targetInfoRead = true;
                    break;

                case sXMLTAG_ITEMGROUP:
                    // The new group takes its IDs from the attributes parsed above. DefaultName
                    // falls back to empty, and NoIndex and Loaded fall back to false when they are
                    // missing or unparsable.
                    oNewItemGroup = new ItemGroup(driveToUse, moduleID, tableID, rowID);

                    oNewItemGroup.DefaultName    = this.getDefaultName(oNodeWithElements.Attributes);
                    oNewItemGroup.NoIndex        = this.getNoIndex(oNodeWithElements.Attributes);
                    oNewItemGroup.GroupLoadedFromDrive = this.getGroupLoadedFromDrive(oNodeWithElements.Attributes);

                    oNewParentElement = oNewItemGroup;

                    // A group with no model parent is the root of the tree and is handed back to
                    // the caller through oItemGroup.
                    if (parentElement == null)
                    {
                        oItemGroup = oNewItemGroup;
                    }
                    else
                    {
                        this.checkParentElementAndAddChildElement(ref parentElement, oNewItemGroup);
                    }
                    break;

                case sXMLTAG_ITEMATTRIBUTE:
                    // An ItemAttribute needs child nodes, because its Name and Value live in child
                    // elements.
                    if (!oNodeWithElements.HasChildNodes)
                    {
                        throw new Exception("Attributes must have children");
                    }
                    // read the from the attribute contained information
                    readAttributeValue(oNodeWithElements.ChildNodes, ref strName, ref var1, ref var2, ref value);

                    // If no Name child was present, strName is still the empty string it started
                    // with.
                    oNewAttribute = new ItemAttribute(driveToUse, moduleID, tableID, rowID, strName);

                    // Empty Value text leaves the attribute's Value as the constructor set it. A
                    // missing Value child leaves value null, and this ToString call then throws. A
                    // byte array gives the text System.Byte[], which is not empty, so the array is
                    // assigned.
                    if (value.ToString() != "")
                    {
                        oNewAttribute.Value = value;
                    }

                    oNewParentElement = oNewAttribute;

                    // With a null parent, as for an ItemAttribute directly under ROOT, the helper
                    // matches none of its branches and does nothing.
                    this.checkParentElementAndAddChildElement(ref parentElement, oNewAttribute);
                    break;

                case sXMLTAG_ITEM: // Item captured
                    if (!oNodeWithElements.HasChildNodes)
                    {
                        throw new Exception("Items must have children");
                    }

                    // The Item's IDs come from its attributes, and DefaultIndex comes from the
                    // DefaultIndex attribute, empty when absent.
                    oNewItem = new Item(driveToUse, moduleID, tableID, rowID);

                    oNewItem.DefaultIndex = this.getDefaulIndex(oNodeWithElements.Attributes);

                    // A Type or Size child that does not parse as an integer makes this call
                    // throw.
                    this.readAttributeValue(oNodeWithElements.ChildNodes, ref strName, ref var1, ref var2, ref value);

                    oNewParentElement = oNewItem;

                    this.checkParentElementAndAddChildElement(ref parentElement, oNewItem);
                    break;

                case sXMLTAG_SPECIAL_TYPEMEMBERINFO:
                    if (!oNodeWithElements.HasChildNodes)
                    {
                        throw new Exception("Cirrus format mananger has no childnodes");
                    }
 
                    // read the from the attribute contained information
                    this.readAttributeValue(oNodeWithElements.ChildNodes, ref strName, ref var1, ref var2, ref value);

                    // A TypeMemberInfo inside the tree becomes a DriveElement holding the Name
                    // text and the Value. That value is a byte array when the text had the Byte[]:
                    // prefix and a string otherwise. The DriveElement is not made a parent, so
                    // nothing below it is read as a model element.
                    oNewField = new DriveElement(driveToUse, moduleID, tableID, rowID, strName, value);

                    this.checkParentElementAndAddChildElement(ref parentElement, oNewField);
                    break;
            }

            // Children are read with the element built here as their parent, which is null for
            // ROOT, TargetInfo and TypeMemberInfo nodes. Only tree element names and TargetInfo
            // recurse. Name, Value and Type children, and the ConvPairTables,
            // SpecialDataTypeFormatData and Comments sections, are skipped here and read by their
            // own methods.
            if (oNodeWithElements.HasChildNodes)
            {
                parentElement = oNewParentElement;

                foreach (System.Xml.XmlNode oNode in oNodeWithElements.ChildNodes)
                {
                    if (
                         this.checkForNodesWithSpecialAttributeStructure(oNode)
                       || (oNode.Name.Equals (sXMLTAG_TARGET_INFO))
                       )
                    {
                        this.readElements(parentElement, oNode, ref oItemGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for the element names that readElements turns into model elements:
        /// ItemGroup, Item, ItemAttribute and TypeMemberInfo. Every other name returns false.
        /// </summary>
        private bool checkForNodesWithSpecialAttributeStructure(XmlNode oNode)
        {
            switch(oNode.Name)
            {
                case sXMLTAG_ITEMGROUP:
                    return true;

                case sXMLTAG_ITEM: // Item captured
                    return true;

                case sXMLTAG_ITEMATTRIBUTE:
                    return true;

                case sXMLTAG_SPECIAL_TYPEMEMBERINFO:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the given children and overwrites a ref parameter only when its matching element
        /// appears. Absent elements therefore keep the caller's values, and a repeated element
        /// keeps its last occurrence. Unknown element names are ignored.
        /// </summary>
        private void readAttributeValue(XmlNodeList oNodes, ref string strName, ref int type, ref int size, ref object oValue)
        {
            foreach (XmlNode oNode in oNodes)
            {
                switch (oNode.Name)
                {
                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_NAME:
                        strName = oNode.InnerText;
                        break;

                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_TYPE:
                        // int.TryParse sets type to 0 on failure, but the throw follows at once,
                        // so that zero never reaches the caller.
                        if (!int.TryParse(oNode.InnerText, out type))
                        {
                            throw new Exception("Parserfehler beim Traversieren der internen Werte");
                        }
                        break;

                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_SIZE:
                        if (!int.TryParse(oNode.InnerText, out size))
                        {
                            throw new Exception("Parserfehler beim Traversieren der internen Werte");
                        }
                        break;

                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE:
                        // The prefix test uses Contains, so a Byte[]: marker anywhere in the text
                        // selects the byte array branch, and Replace then removes every occurrence
                        // of it.
                        if (oNode.InnerText.Contains(BYTE_ARR))
                        {
                            string strByteWithoutByteArray = oNode.InnerText.Replace("Byte[]:", "");
                            // Two hex digits form one byte, and the length is halved with integer
                            // division, so an odd trailing digit is dropped: Byte[]:0AF gives one
                            // byte, 0x0A. A character that is not a hex digit makes Byte.Parse
                            // throw a FormatException.
                            byte[] saveByteArray = new byte[strByteWithoutByteArray.Length / 2];

                            for (int i = 0; i < saveByteArray.Length; i += 1)
                            {
                                saveByteArray[i] = Byte.Parse(strByteWithoutByteArray.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                            }

                            oValue = saveByteArray;
                        }
                        else
                        {
                            // Without the prefix, the raw text is kept as a string, which is an
                            // empty string for an empty Value element.
                            oValue = oNode.InnerText;    // Wert
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Tests the parent's runtime type in the order ItemGroup, Item, ItemAttribute,
        /// DriveElement, calls IsRelatedTo on the first match and discards its result. This call is
        /// the only link readElements makes between a parent and a child. A null parent matches
        /// none of the branches, so nothing is called.
        /// </summary>
        private void checkParentElementAndAddChildElement(ref GalbeVan.Element parentElement, GalbeVan.Element element)
        {
            if (parentElement as ItemGroup != null)
            {
                bool b = ((ItemGroup)parentElement).IsRelatedTo(element);
            }
            else if (parentElement as Item != null)
            {
                bool b = ((Item)parentElement).IsRelatedTo(element);
            }
            else if (parentElement as ItemAttribute != null)
            {
                bool b = ((ItemAttribute)parentElement).IsRelatedTo(element);
            }
            else if (parentElement as DriveElement != null)
            {
                bool b = ((DriveElement)parentElement).IsRelatedTo(element);
            }
        }

        /// <summary>
        /// Parses the Module, Table and Row attributes into the ref parameters and leaves a
        /// parameter untouched when its attribute is missing, so the caller's default of 65535
        /// survives. A value that is not an integer throws, with the field named in the message;
        /// other attribute names are ignored.
        /// </summary>
        private void writeXMLElementAttributes(XmlAttributeCollection oNodeAttributeCollection, ref int fenlevioModuleID, ref int fenlevioTableID, ref int fenlevioRowID)
        {
            foreach (XmlAttribute oXmlAttr in oNodeAttributeCollection)
            {
                switch (oXmlAttr.Name)
                {
                    case sXMLTAG_CONVPAIRTABLE_TYPE_MODUL:
                        if (!int.TryParse(oXmlAttr.Value, out fenlevioModuleID))
                        {
                            throw new Exception("XmlElementAttribute - fenlevioModuleID");
                        }
                        break;
                    case sXMLTAG_CONVPAIRTABLE_TYPE_TABLE:
                        if (!int.TryParse(oXmlAttr.Value, out fenlevioTableID))
                        {
                            throw new Exception("XmlElementAttribute - fenlevioTableID");
                        }
                        break;
                    case sXMLTAG_CONVPAIRTABLE_TYPE_ROW:
                        if (!int.TryParse(oXmlAttr.Value, out fenlevioRowID))
                        {
                            throw new Exception("XmlElementAttribute - fenlevioRowID");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the first DefaultName attribute's value, or an empty string when there is none.
        /// </summary>
        private string getDefaultName(XmlAttributeCollection rAttributes)
        {
            foreach (XmlAttribute oXmlAttribute in rAttributes)
            {
                switch (oXmlAttribute.Name)
                {
                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_DEFAULT_NAME:
                        return oXmlAttribute.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// bool.TryParse accepts True or False in any letter case, which matches the bool.ToString
        /// text that WriteItemGroup writes. A missing or unparsable NoIndex gives false.
        /// </summary>
        private bool getNoIndex(XmlAttributeCollection rAttributes)
        {
            foreach (XmlAttribute oXmlAttribute in rAttributes)
            {
                switch (oXmlAttribute.Name)
                {
                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_NO_INDEX:
                        bool benoIndex = false;
                        if (bool.TryParse(oXmlAttribute.Value, out benoIndex))
                        {
                            return benoIndex;
                        }
                        return false;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Follows the same rules as getNoIndex, but for the Loaded attribute: a missing or
        /// unparsable value gives false.
        /// </summary>
        private bool getGroupLoadedFromDrive(XmlAttributeCollection rAttributes)
        {
            foreach (XmlAttribute oXmlAttribute in rAttributes)
            {
                switch (oXmlAttribute.Name)
                {
                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_LOADED_FROM_DRIVE:
                        bool beGroupLoadedFromDrive = false;
                        
                        if (bool.TryParse(oXmlAttribute.Value, out beGroupLoadedFromDrive))
                        {
                            return beGroupLoadedFromDrive;
                        }

                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the DefaultIndex attribute's value, or an empty string when it is absent, which
        /// WriteItem in turn treats as having no index.
        /// </summary>
        private string getDefaulIndex(XmlAttributeCollection rAttributes)
        {
            foreach (XmlAttribute oXmlAttribute in rAttributes)
            {
                switch (oXmlAttribute.Name)
                {
                    case sXMLTAG_ATTRIBUTEVALUE_TYPE_DEFAULT_INDEX:
                        return oXmlAttribute.Value;
                }
            }

            return string.Empty;
        }

        // ToXMLString
        public void WriteChildren(ref XmlElement item2, GalbeVan.Element oItem)
        {
            foreach (GalbeVan.Element element in oItem.Children)
            {
                if (element is GalbeVan.Item)
                {
                    WriteItem(ref item2, element);
                }
                else if (element is GalbeVan.ItemGroup)
                {
                    WriteItemGroup(ref item2, element);
                }
                else if (element is GalbeVan.ItemAttribute)
                {
                    WriteItemAttribute(ref item2, element);
                }
                else if (element is DriveElement)
                {
                    WriteItemField(ref item2, element);
                }
            }
        }

        /// <summary>
        /// Writes an Item element with a Type child, the three ID attributes, DefaultIndex when it
        /// is not empty, and then its children.
        /// </summary>
        public void WriteItem(ref XmlElement item, GalbeVan.Element oItem)
        {
            GalbeVan.Item realItem = (GalbeVan.Item)oItem;
            string _itemValue = "";

            // When the drive's target info read from XML reports a password, an item whose ItemID
            // is 3553 has its ItemValue emptied while this item and its children are written. The
            // saved value is put back after the element has been appended.
            if (realItem.Drive.CommunicationSettings.TargetInfoReadFromXML.HasPassword())
            {
                if (realItem.ItemID == 3553)
                {
                    _itemValue = realItem.ItemValue;

                    realItem.ItemValue = "";
                }
            }

            // The Type child is added before the children so that it is always the first child
            // node; on load, an Item without any child node is rejected.
            XmlElement item2 = m_oXmlDoc.CreateElement(sXMLTAG_ITEM);
            XmlElement item2type = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_TYPE);
            XmlText item2textChild = m_oXmlDoc.CreateTextNode(realItem.Type.ToString());

            XmlNode item2typeAppendChild = item2type.AppendChild(item2textChild);
            XmlNode item2AppendItem2TypeChild = item2.AppendChild(item2type);

            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, realItem.Module.ToString());
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, realItem.Table.ToString());
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW, realItem.Row.ToString());

            // DefaultIndex is written only when it is not empty, so reading back an Item without
            // the attribute again yields an empty string.
            if (realItem.DefaultIndex != string.Empty)
            {
                item2.SetAttribute(sXMLTAG_ATTRIBUTEVALUE_TYPE_DEFAULT_INDEX, realItem.DefaultIndex);
            }

            this.WriteChildren(ref item2, oItem);
            XmlNode item2AppendChild = item.AppendChild(item2);

            if (realItem.Drive.CommunicationSettings.TargetInfoReadFromXML.HasPassword())
            {
                if (realItem.ItemID == 3553)
                {
                    realItem.ItemValue = _itemValue;
                }
            }
        }

        /// <summary>
        /// Writes an ItemGroup element with its IDs and its DefaultName, NoIndex and Loaded
        /// attributes, with the booleans written as True or False. The element is appended to its
        /// parent only after all its descendants have been written below it.
        /// </summary>
        public void WriteItemGroup(ref XmlElement item, GalbeVan.Element oItem)
        {
            GalbeVan.ItemGroup realItem = (GalbeVan.ItemGroup)oItem;

            XmlElement item2 = m_oXmlDoc.CreateElement(sXMLTAG_ITEMGROUP);

            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL,                      realItem.Module.ToString() );
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE,                      realItem.Table.ToString () );
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW,                        realItem.Row.ToString   () );
            item2.SetAttribute(sXMLTAG_ATTRIBUTEVALUE_TYPE_DEFAULT_NAME,              realItem.DefaultName       );
            item2.SetAttribute(sXMLTAG_ATTRIBUTEVALUE_TYPE_NO_INDEX,                  realItem.NoIndex.ToString ());
            item2.SetAttribute(sXMLTAG_ATTRIBUTEVALUE_TYPE_LOADED_FROM_DRIVE,         realItem.GroupLoadedFromDrive.ToString ());

            this.WriteChildren(ref item2, oItem);

            XmlNode item2AppendChild = item.AppendChild(item2);
        }

        /// <summary>
        /// Writes an ItemAttribute as Name and Value children plus the three IDs, then its
        /// children. readElements reads these back through readAttributeValue and recursion.
        /// </summary>
        public void WriteItemAttribute(ref XmlElement item, GalbeVan.Element oItem)
        {
            GalbeVan.ItemAttribute realItem = (GalbeVan.ItemAttribute)oItem;

            XmlElement item2 = m_oXmlDoc.CreateElement(sXMLTAG_ITEMATTRIBUTE);
            XmlElement item2type = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_NAME);
            XmlText item2textChild = m_oXmlDoc.CreateTextNode(realItem.Name);

            XmlNode item2typeAppendChild = item2type.AppendChild(item2textChild);
            XmlNode item2AppendItem2TypeChild = item2.AppendChild(item2type);

            XmlElement item2Value = m_oXmlDoc.CreateElement("Value");
            string strvalue = "";
            // A null Value is written as empty text, which readElements later leaves unassigned.
            if (realItem.Value != null)
            {
                // A byte array becomes the prefix plus two uppercase hex digits per byte; for
                // example, bytes 1 and 171 give Byte[]:01AB.
                if (realItem.Value is byte[])
                {
                    strvalue += "Byte[]:";
                    byte[] saveByteArray = realItem.Value as byte[];

                    for (int i = 0; i < saveByteArray.Length; i += 1)
                    {
                        strvalue += saveByteArray[i].ToString("X2");
                    }
                }
                else
                {
                    strvalue = realItem.Value.ToString();
                    double numval;
                    // Any value whose text parses as a double is rewritten through
                    // double.ToString, so 007 becomes 7. Parsing and formatting both use the
                    // current culture, so with a period as decimal separator, 3.50 becomes 3.5.
                    if (double.TryParse(strvalue, out numval))
                        strvalue = numval.ToString();
                }
            }
            XmlText item2valueChild = m_oXmlDoc.CreateTextNode(strvalue);

            XmlNode item2ValueAppendChild = item2Value.AppendChild(item2valueChild);
            XmlNode item2AppendItem2ValueChild = item2.AppendChild(item2Value);

            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, realItem.Module.ToString());
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, realItem.Table.ToString());
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW, realItem.Row.ToString());

            this.WriteChildren(ref item2, oItem);

            XmlNode item2AppendChild = item.AppendChild(item2);
        }

        /// <summary>
        /// Writes a DriveElement as a TypeMemberInfo element with Name and Value children and the
        /// three IDs. It writes no children of its own, so the recursion ends here.
        /// </summary>
        public void WriteItemField(ref XmlElement item, GalbeVan.Element oItem)
        {
            DriveElement realItem = (DriveElement)oItem;

            XmlElement item2 = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_TYPEMEMBERINFO);
            XmlElement item2name = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_NAME);
            XmlText item2nameChild = m_oXmlDoc.CreateTextNode(realItem.Label);

            XmlNode item2nameAppendChild = item2name.AppendChild(item2nameChild);
            XmlNode item2AppendItem2NameChild = item2.AppendChild(item2name);

            XmlElement item2Value = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE);
            XmlText item2valueChild = m_oXmlDoc.CreateTextNode(fieldValueText(realItem.Value));

            XmlNode item2ValueAppendChild = item2Value.AppendChild(item2valueChild);
            XmlNode item2AppendItem2ValueChild = item2.AppendChild(item2Value);

            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, realItem.Module.ToString());
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, realItem.Table.ToString());
            item2.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW, realItem.Row.ToString());

            XmlNode item2AppendChild = item.AppendChild(item2);
        }

        /// <summary>
        /// Adds an ItemGroup element for oItemGroup below the element of oParentGroup, found by its
        /// IDs, or below ROOT when oParentGroup is null. Only the three IDs are written, so reading
        /// the group back gives an empty DefaultName and false for both NoIndex and Loaded.
        /// </summary>
        public void MergeGroups(ItemGroup oParentGroup, ItemGroup oItemGroup)
        {
            XmlNode node;

            XmlElement item = m_oXmlDoc.CreateElement(sXMLTAG_ITEMGROUP);

            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, oItemGroup.Module.ToString());
            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, oItemGroup.Table.ToString());
            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW,   oItemGroup.Row.ToString());

            if (oParentGroup != null)
            {
                // If no ItemGroup element carries the parent's IDs, node is null and the append
                // below throws a NullReferenceException.
                node = this.getItemAttributeNode(oParentGroup);
            }
            else
            {
                node = m_oXmlDoc.DocumentElement;
            }

            XmlNode itemAppendChild = node.AppendChild(item);
        }

        /// <summary>
        /// Adds an Item element with a Type child and the item's IDs below the first ItemGroup
        /// element that matches oItemGroup's IDs. The Type child gives the element the child node
        /// that readElements requires of every Item.
        /// </summary>
        public void AssignItem(ItemGroup oItemGroup, Item oItem)
        {
            XmlNode node = this.getItemAttributeNode(oItemGroup);

            XmlElement item = m_oXmlDoc.CreateElement(sXMLTAG_ITEM);
            XmlElement itemType = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_TYPE);
            XmlText itemTextChild = m_oXmlDoc.CreateTextNode(oItem.Type.ToString());

            XmlNode itemTypeAppendChild = itemType.AppendChild(itemTextChild);
            XmlNode itemAppendItemTypeChild = item.AppendChild(itemType);

            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, oItem.Module.ToString());
            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, oItem.Table.ToString());
            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW,   oItem.Row.ToString());

            XmlNode itemAppendChild = node.AppendChild(item);
        }

        /// <summary>
        /// Looks up the group's element by its IDs and appends the attribute element there.
        /// </summary>
        public void AddItemAttribute(GalbeVan.ItemGroup oDctItemGroup, GalbeVan.ItemAttribute oItem)
        {
            XmlNode node = this.getItemAttributeNode(oDctItemGroup);

            this.appendItemAttribute(node, oItem);
        }

        /// <summary>
        /// Finds the first Item element at any depth below ROOT whose three ID attributes match
        /// oDctItem, and appends the attribute there. A null result fails inside
        /// appendItemAttribute.
        /// </summary>
        public void AddItemAttribute(GalbeVan.Item oDctItem, GalbeVan.ItemAttribute oItem)
        {
            string strNode = sXMLTAG_ROOT + "//" + sXMLTAG_ITEM
                           + "[@" + sXMLTAG_CONVPAIRTABLE_TYPE_MODUL + "='" + oDctItem.Module.ToString() + "'"
                           + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_TABLE + "='" + oDctItem.Table.ToString() + "'"
                           + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_ROW + "='" + oDctItem.Row.ToString() + "']";

            XmlNode node = m_oXmlDoc.SelectSingleNode(strNode);

            this.appendItemAttribute(node, oItem);
        }

        /// <summary>
        /// Writes an ItemAttribute element with Name and Value children and the three IDs under
        /// node. The value is written with plain ToString, without the Byte[]: hex form or the
        /// number rewriting that WriteItemAttribute applies, so a byte array is stored as the text
        /// System.Byte[].
        /// </summary>
        private void appendItemAttribute(XmlNode node, GalbeVan.ItemAttribute oItem)
        {
            XmlElement item = m_oXmlDoc.CreateElement(sXMLTAG_ITEMATTRIBUTE);
            XmlElement itemType = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_NAME);
            XmlText itemTextChild = m_oXmlDoc.CreateTextNode(oItem.Name);

            XmlNode itemTypeAppendChild = itemType.AppendChild(itemTextChild);
            XmlNode itemAppendItemTypeChild = item.AppendChild(itemType);

            XmlElement itemValue = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE);
            string strValue = string.Empty;

            if (oItem.Value != null)
            {
                strValue = oItem.Value.ToString();
            }

            XmlText itemValueChild = m_oXmlDoc.CreateTextNode(strValue);

            XmlNode itemValueAppendChild = itemValue.AppendChild(itemValueChild);
            XmlNode itemAppendItemValueChild = item.AppendChild(itemValue);

            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL,   oItem.Module.ToString());
            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE,   oItem.Table.ToString());
            item.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW,     oItem.Row.ToString());

            XmlNode itemAppendChild = node.AppendChild(item);
        }

        /// <summary>
        /// The text of a field value: a null value is empty text, and byte arrays are hex-encoded
        /// with the "Byte[]:" prefix, as in WriteItemAttribute.
        /// </summary>
        private static string fieldValueText(object value)
        {
            // BitConverter.ToString gives dash-separated uppercase pairs such as 0A-FF. Removing
            // the dashes yields Byte[]:0AFF, the same form as the X2 loop in WriteItemAttribute.
            return value is byte[] ? BYTE_ARR + BitConverter.ToString((byte[])value).Replace("-", "") : Convert.ToString(value);
        }

        /// <summary>
        /// Appends a TypeMemberInfo element for oItem below the ItemAttribute element that matches
        /// oDctItemAttribute. The path first selects the attribute's parent, an ItemGroup or an
        /// Item, by the parent's IDs. It then selects the parent's direct ItemAttribute child by
        /// the attribute's IDs and its Name text.
        /// </summary>
        public void AddFieldReference(ItemAttribute oDctItemAttribute, DriveElement oItem)
        {
            string strXPath = string.Empty;

            if (oDctItemAttribute.Parent is ItemGroup)
            {
                strXPath = sXMLTAG_ITEMGROUP;
            }

            if (oDctItemAttribute.Parent is Item)
            {
                strXPath = sXMLTAG_ITEM;
            }

            // If the parent is neither an ItemGroup nor an Item, the path has an empty step
            // before the parent's ID filter. SelectSingleNode then throws an XPath exception.
            string strCompleteXPath = sXMLTAG_ROOT + "//" + strXPath
                                    + "[@" + sXMLTAG_CONVPAIRTABLE_TYPE_MODUL + "='" + oDctItemAttribute.Parent.Module.ToString () + "'"
                                    + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_TABLE + "='" + oDctItemAttribute.Parent.Table.ToString  () + "'"
                                    + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_ROW + "='" + oDctItemAttribute.Parent.Row.ToString    () + "']/" + sXMLTAG_ITEMATTRIBUTE
                                    + "[@" + sXMLTAG_CONVPAIRTABLE_TYPE_MODUL + "='" + oDctItemAttribute.Module.ToString () + "'"
                                    + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_TABLE + "='" + oDctItemAttribute.Table.ToString  () + "'"
                                    + " and @" + sXMLTAG_CONVPAIRTABLE_TYPE_ROW + "='" + oDctItemAttribute.Row.ToString    () + "'"
                                    + " and " + sXMLTAG_ATTRIBUTEVALUE_TYPE_NAME + "='" + oDctItemAttribute.Name + "']";

            // For a parent ItemGroup with IDs 1, 0, 0 and an attribute with IDs 1, 2, 3 named
            // Speed, the path is ROOT//ItemGroup[@Module='1' and @Table='0' and
            // @Row='0']/ItemAttribute[@Module='1' and @Table='2' and @Row='3' and Name='Speed']. A
            // name containing an apostrophe ends the string literal early and makes the XPath
            // invalid.
            XmlNode _XMLNodeAttribute = m_oXmlDoc.SelectSingleNode(strCompleteXPath);

            XmlElement itemType = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_TYPEMEMBERINFO);
            XmlElement itemTypeType2 = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_NAME);
            XmlText itemTextChild2 = m_oXmlDoc.CreateTextNode(oItem.Label);

            XmlNode itemTypeAppendChild2 = itemTypeType2.AppendChild(itemTextChild2);
            XmlNode itemAppendItemTypeChild2 = itemType.AppendChild(itemTypeType2);

            XmlElement itemValue2 = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE);
            XmlText itemValueChild2 = m_oXmlDoc.CreateTextNode(fieldValueText(oItem.Value));

            XmlNode itemValueAppendChild2 = itemValue2.AppendChild(itemValueChild2);
            XmlNode itemAppendItemValueChild2 = itemType.AppendChild(itemValue2);

            itemType.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, oItem.Module.ToString());
            itemType.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, oItem.Table.ToString());
            itemType.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW, oItem.Row.ToString());

            // If no matching ItemAttribute exists, _XMLNodeAttribute is null and this append
            // throws a NullReferenceException.
            XmlNode itemAppendChild2 = _XMLNodeAttribute.AppendChild(itemType);
        }

        /// <summary>
        /// Appends a ConvPairTables element to ROOT and fills it with one ConvPairTable per
        /// TextGroup, carrying FirstKey as Module and SecondKey as Table. Each table holds one
        /// ConvPair per TextEntry.
        /// </summary>
        private void saveConversionTables(ConvPairTables oConvPairTables)
        {
            XmlNode rootNode = m_oXmlDoc.DocumentElement;
            XmlElement moduleElement = m_oXmlDoc.CreateElement(sXMLTAG_CONVPAIRTABLES);

            XmlNode moduleElementChild = rootNode.AppendChild(moduleElement);

            string strNode = sXMLTAG_ROOT + "/" + sXMLTAG_CONVPAIRTABLES;

            // The section is found again by path rather than through moduleElement. The path
            // returns the first ConvPairTables child of ROOT, so if one already existed, the new
            // tables go into that earlier element and the new one stays empty.
            XmlNode node = m_oXmlDoc.SelectSingleNode(strNode);

            foreach (TextGroup oConvPairTable in oConvPairTables.GetAllPairs())
            {
                XmlElement tableElement = m_oXmlDoc.CreateElement(sXMLTAG_CONVPAIRTABLE);

                tableElement.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, oConvPairTable.FirstKey.ToString());
                tableElement.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, oConvPairTable.SecondKey.ToString());

                foreach (TextEntry oConvPair in oConvPairTable.GetEntries())
                {
                    // This writes the child order Text, Value, VisibleLock, TextModule, TextTable,
                    // TextRow. readConversionTables matches the children by name and does not
                    // depend on that order.
                    XmlElement itemTypeConvPair = m_oXmlDoc.CreateElement(sXMLTAG_CONVPAIRTABLE_TYPE_CONVPAIR_HEADER);

                    XmlElement itemText = m_oXmlDoc.CreateElement(sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_TEXT);
                    XmlText itemTextChild = m_oXmlDoc.CreateTextNode(oConvPair.Text);

                    XmlNode itemTextAppendChild = itemText.AppendChild(itemTextChild);
                    XmlNode itemAppendItemTextChild = itemTypeConvPair.AppendChild(itemText);

                    XmlElement itemValue = m_oXmlDoc.CreateElement(sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE);
                    XmlText itemValueChild = m_oXmlDoc.CreateTextNode(oConvPair.Value.ToString());

                    XmlNode itemValueAppendChild = itemValue.AppendChild(itemValueChild);
                    XmlNode itemAppendItemValueChild = itemTypeConvPair.AppendChild(itemValue);

                    XmlElement itemVisibleLock = m_oXmlDoc.CreateElement(sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_VISIBLE_LOCK);
                    XmlText itemVisibleLockChild = m_oXmlDoc.CreateTextNode(oConvPair.VisibleLock);

                    XmlNode itemVisibleLockAppendChild = itemVisibleLock.AppendChild(itemVisibleLockChild);
                    XmlNode itemAppendItemVisibleLockChild = itemTypeConvPair.AppendChild(itemVisibleLock);

                    XmlElement itemModule = m_oXmlDoc.CreateElement("TextModule");
                    XmlText itemModuleChild = m_oXmlDoc.CreateTextNode(oConvPair.TextModule.ToString());

                    XmlNode itemModuleAppendChild = itemModule.AppendChild(itemModuleChild);
                    XmlNode itemAppendItemModuleChild = itemTypeConvPair.AppendChild(itemModule);

                    XmlElement itemTable = m_oXmlDoc.CreateElement("TextTable");
                    XmlText itemTableChild = m_oXmlDoc.CreateTextNode(oConvPair.TextTable.ToString());

                    XmlNode itemTableAppendChild = itemTable.AppendChild(itemTableChild);
                    XmlNode itemAppendItemTableChild = itemTypeConvPair.AppendChild(itemTable);

                    XmlElement itemRow = m_oXmlDoc.CreateElement("TextRow");
                    XmlText itemRowChild = m_oXmlDoc.CreateTextNode(oConvPair.TextRow.ToString());

                    XmlNode itemRowAppendChild = itemRow.AppendChild(itemRowChild);
                    XmlNode itemAppendItemRowChild = itemTypeConvPair.AppendChild(itemRow);

                    XmlNode tableElementChild = tableElement.AppendChild(itemTypeConvPair);
                }

                XmlNode convPairElementChild = node.AppendChild(tableElement);
            }
        }

        /// <summary>
        /// Rebuilds the conversion tables from ROOT/ConvPairTables into a new ConvPairTables, which
        /// replaces the caller's object. A file without that element fails the whole load through
        /// the throw below.
        /// </summary>
        private void readConversionTables(XmlNode oNode, ref ConvPairTables rConvPairTables)
        {
            string strNode = sXMLTAG_ROOT + "/" + sXMLTAG_CONVPAIRTABLES;
            XmlNode oNodeConvPairTables = m_oXmlDoc.SelectSingleNode(strNode);

            if (oNodeConvPairTables != null)
            {
                rConvPairTables = new ConvPairTables();

                foreach (XmlNode oNodeConvPairTable in oNodeConvPairTables.ChildNodes)
                {
                    // A table element has no Row attribute, so rowId keeps 65535; only the module
                    // and table IDs reach the TextGroup.
                    int moduleId = (int)ushort.MaxValue;
                    int tableId = (int)ushort.MaxValue;
                    int rowId = (int)ushort.MaxValue;

                    this.writeXMLElementAttributes(oNodeConvPairTable.Attributes, ref moduleId, ref tableId, ref rowId);

                    TextGroup oConvPairTable = new TextGroup(moduleId, tableId);

                    foreach (XmlNode oNodeConvPairs in oNodeConvPairTable.ChildNodes)
                    {
                        string strText = string.Empty;
                        string strVisibleLock = string.Empty;

                        // Fields missing from a ConvPair keep 65535 or the empty string.
                        // Convert.ToInt32 throws a FormatException for text that is not an
                        // integer, including empty text.
                        int value = (int)ushort.MaxValue;
                        int textModul = (int)ushort.MaxValue;
                        int textTable = (int)ushort.MaxValue;
                        int textRow = (int)ushort.MaxValue;

                        foreach (XmlNode oNodeConvPair in oNodeConvPairs.ChildNodes)
                        {
                            if (oNodeConvPair.Name.Equals(sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_TEXT))
                            {
                                strText = oNodeConvPair.InnerText;
                            }
                            else if (oNodeConvPair.Name.Equals(sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE))
                            {
                                value = Convert.ToInt32(oNodeConvPair.InnerText);
                            }
                            else if (oNodeConvPair.Name.Equals(sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_VISIBLE_LOCK))
                            {
                                strVisibleLock = oNodeConvPair.InnerText;
                            }
                            else if (oNodeConvPair.Name.Equals("TextModule"))
                            {
                                textModul = Convert.ToInt32(oNodeConvPair.InnerText);
                            }
                            else if (oNodeConvPair.Name.Equals("TextTable"))
                            {
                                textTable = Convert.ToInt32(oNodeConvPair.InnerText);
                            }
                            else if (oNodeConvPair.Name.Equals("TextRow"))
                            {
                                textRow = Convert.ToInt32(oNodeConvPair.InnerText);
                            }
                        }

                        oConvPairTable.SetEntry(value, textModul, textTable, textRow, strText, strVisibleLock);
                    }

                    rConvPairTables.SetPair(oConvPairTable);
                }
            }
            else
            {
                throw new Exception("Fehler beim Lesen der Umsetzungstabellen");
            }
        }

        /// <summary>
        /// Adds a Comments element at the end of ROOT with one Comment per string, in list order. A
        /// null or empty list adds nothing, so a later load leaves the drive's comment list null.
        /// </summary>
        private void saveComments(List<string> oCommentList)
        {
            if (oCommentList == null || oCommentList.Count == 0)
            {
                return;
            }

            XmlElement moduleElement = m_oXmlDoc.CreateElement(sXMLTAG_COMMENTS);

            foreach (String sComment in oCommentList)
            {
                XmlElement itemTypeComment = m_oXmlDoc.CreateElement(sXMLTAG_COMMENT);
                itemTypeComment.SetAttribute(sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_TEXT, sComment);
                XmlNode moduleElementChild = moduleElement.AppendChild(itemTypeComment);
            }

            XmlNode rootNode = m_oXmlDoc.DocumentElement.AppendChild(moduleElement);
        }

        /// <summary>
        /// Replaces the ref list only when ROOT has a Comments child, so the caller's null survives
        /// otherwise. Each Comment child contributes the value of its Text attribute. A Comment
        /// without that attribute adds nothing, and other child names are ignored.
        /// </summary>
        private void readComments(XmlNode oNode, ref List<String> rConvPairTables)
        {
            XmlNode oNodeComments = m_oXmlDoc.SelectSingleNode(sXMLTAG_ROOT + "/" + sXMLTAG_COMMENTS);

            if (oNodeComments != null)
            {
                rConvPairTables = new List<String>();

                foreach (XmlNode oNodeComment in oNodeComments.ChildNodes)
                {
                    if (oNodeComment.Name == sXMLTAG_COMMENT)
                    {
                        foreach (XmlAttribute oAttribute in oNodeComment.Attributes)
                        {
                            if (oAttribute.Name == sXMLTAG_CONVPAIRTABLE_CONVPAIR_TYPE_TEXT)
                            {
                                rConvPairTables.Add(oAttribute.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends SpecialDataTypeFormatData to ROOT with three sections built from oCodeRegistry:
        /// SpecialDataTypeFormatInfos from Tables, FormatTexts from MapEntries and FormatStrings
        /// from RuleEntries. The first and the last two sections are located again by a path that
        /// returns the first match. If ROOT already had a SpecialDataTypeFormatData, the earlier
        /// element therefore receives those entries.
        /// </summary>
        private void saveSpecialDataTypes(CodeRegistry oCodeRegistry)
        {
            String strFormattedString      = string.Empty;
            XmlNode xmlFormatElementNode = null;

            XmlNode rootNode = m_oXmlDoc.DocumentElement;
            XmlElement specialDataTypeFormatElement = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_DATATYPEFORMATDATA);

            XmlNode specialDataTypeFormatElementChild = rootNode.AppendChild(specialDataTypeFormatElement);

            strFormattedString = sXMLTAG_ROOT + "/" + sXMLTAG_SPECIAL_DATATYPEFORMATDATA;
            XmlNode xmlSpecialDataTypeFormatElementNode = m_oXmlDoc.SelectSingleNode(strFormattedString);

            // save formatInfos
            XmlElement formatInfoElement = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_DATATYPEFORMATINFOS);
            XmlNode formatInfoElementChild = xmlSpecialDataTypeFormatElementNode.AppendChild(formatInfoElement);

            strFormattedString = sXMLTAG_ROOT + "/" + sXMLTAG_SPECIAL_DATATYPEFORMATDATA + "/" + sXMLTAG_SPECIAL_DATATYPEFORMATINFOS;
            xmlFormatElementNode = m_oXmlDoc.SelectSingleNode(strFormattedString);

            foreach (CodeTable oCodeTable in oCodeRegistry.Tables)
            {
                XmlElement item4Xml = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_DATATYPEFORMATINFO);
                // IECType takes the table's Id and FormatString takes its Label, and
                // readFormatInfos reads them back in that same pairing.
                item4Xml.SetAttribute(sXMLTAG_SPECIAL_DATATYPEFORMATDATA_TYPE_IECTYPE, oCodeTable.Id.ToString());
                item4Xml.SetAttribute(sXMLTAG_SPECIAL_DATATYPEFORMATDATA_TYPE_FORMATSTRING, oCodeTable.Label);

                // TypeMemberInfos becomes the info element's only child, and so its first one,
                // which is what readFormatInfos requires.
                XmlElement item4TypeFormatInfoTypeMemberInfo = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_TYPEMEMBERINFOS);

                foreach (CodeRow oCodeRow in oCodeTable.Rows)
                {
                    XmlElement item4XmlTypeMemberInfo = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_TYPEMEMBERINFO);

                    // The row fields map as follows: Start to Offset, Code to Type, Scale to
                    // TableSize and Text to Name.
                    item4XmlTypeMemberInfo.SetAttribute(sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_OFFSET, oCodeRow.Start.ToString());
                    item4XmlTypeMemberInfo.SetAttribute(sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_TYPE, oCodeRow.Code.ToString());
                    item4XmlTypeMemberInfo.SetAttribute(sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_TABLE_SIZE, oCodeRow.Scale.ToString());
                    item4XmlTypeMemberInfo.SetAttribute(sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_NAME, oCodeRow.Text);

                    XmlNode item4AppendTypeInfoTypeMemberInfo = item4TypeFormatInfoTypeMemberInfo.AppendChild(item4XmlTypeMemberInfo);
                }

                XmlNode item4AppendTypeFormatInfoTypeMemberInfo = item4Xml.AppendChild(item4TypeFormatInfoTypeMemberInfo);
                XmlNode item4AppendFormatInfoTypeInfo = xmlFormatElementNode.AppendChild(item4Xml);
            }

            // end save formatInfos

            // save formatTexts
            XmlElement formatFormatTextsElement = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_FORMAT_TEXTS);
            XmlNode item4AppendFormatTextToSpecialElement = specialDataTypeFormatElement.AppendChild(formatFormatTextsElement);

            strFormattedString = sXMLTAG_ROOT + "/" + sXMLTAG_SPECIAL_DATATYPEFORMATDATA + "/" + sXMLTAG_SPECIAL_FORMAT_TEXTS;
            xmlFormatElementNode = m_oXmlDoc.SelectSingleNode(strFormattedString);

            foreach (MapEntry oMapEntry in oCodeRegistry.MapEntries)
            {
                XmlElement item4Xml = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_FORMAT_TEXT);

                // Key, Index and Version are written as Module, Table and Row. readFormatTexts
                // passes the three parsed numbers to the MapEntry constructor in that order.
                item4Xml.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, oMapEntry.Key.ToString());
                item4Xml.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, oMapEntry.Index.ToString());
                item4Xml.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW, oMapEntry.Version.ToString());
                item4Xml.SetAttribute(sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE, oMapEntry.Value);

                XmlNode item4AppendCompleteText = xmlFormatElementNode.AppendChild(item4Xml);
            }

            // end save formatTexts

            // save formatStrings
            XmlElement formatFormatStringsElement = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_FORMAT_TEXT_TYPE_FORMAT_STRINGS);
            XmlNode item4AppendFormatStringsToSpecialElement = specialDataTypeFormatElement.AppendChild(formatFormatStringsElement);

            strFormattedString = sXMLTAG_ROOT + "/" + sXMLTAG_SPECIAL_DATATYPEFORMATDATA + "/" + sXMLTAG_SPECIAL_FORMAT_TEXT_TYPE_FORMAT_STRINGS;
            xmlFormatElementNode = m_oXmlDoc.SelectSingleNode(strFormattedString);

            foreach (RuleEntry oRuleEntry in oCodeRegistry.RuleEntries)
            {
                XmlElement item4Xml = m_oXmlDoc.CreateElement(sXMLTAG_SPECIAL_FORMAT_TEXT_TYPE_FORMAT_STRING);

                item4Xml.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_MODUL, oRuleEntry.Key.ToString());
                item4Xml.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_TABLE, oRuleEntry.Index.ToString());
                item4Xml.SetAttribute(sXMLTAG_CONVPAIRTABLE_TYPE_ROW, oRuleEntry.Version.ToString());
                item4Xml.SetAttribute(sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE, oRuleEntry.Value);

                XmlNode item4AppendFormatString = xmlFormatElementNode.AppendChild(item4Xml);
            }

            // end save formatStrings
        }

        /// <summary>
        /// Builds a CodeRegistry on top of the loaded conversion tables and fills it from
        /// ROOT/SpecialDataTypeFormatData. Without that element, only a warning with the drive's
        /// name is logged, and the registry is returned as constructed.
        /// </summary>
        private CodeRegistry readSpecialDataTypes(XmlNode oNode1, ConvPairTables oConvPairTables)
        {
            CodeRegistry oCodeRegistryResult = new CodeRegistry(oConvPairTables);

            string strFormatData = sXMLTAG_ROOT + "/" + sXMLTAG_SPECIAL_DATATYPEFORMATDATA;
            XmlNode oNodeFormatData = m_oXmlDoc.SelectSingleNode(strFormatData);

            if (oNodeFormatData != null)
            {
                // Every child must be one of the three known section names; any other node,
                // including an XML comment node, throws. A repeated FormatTexts or FormatStrings
                // section replaces the entries of an earlier one, while repeated format info
                // sections add to Tables.
                foreach (XmlNode oNodeFormat in oNodeFormatData.ChildNodes)
                {
                    if (oNodeFormat.Name.Equals(sXMLTAG_SPECIAL_DATATYPEFORMATINFOS))
                    {
                        this.readFormatInfos(oNodeFormat, ref oCodeRegistryResult);
                    }
                    else if (oNodeFormat.Name.Equals(sXMLTAG_SPECIAL_FORMAT_TEXTS))
                    {
                        this.readFormatTexts(oNodeFormat, ref oCodeRegistryResult);
                    }
                    else if (oNodeFormat.Name.Equals(sXMLTAG_SPECIAL_FORMAT_TEXT_TYPE_FORMAT_STRINGS))
                    {
                        this.readFormatStrings(oNodeFormat, ref oCodeRegistryResult);
                    }
                    else
                    {
                        throw new Exception("Unbekanntes Element '" + oNodeFormat.Name + "'");
                    }
                }
            }
            else
            {
                Logger.Log(new LogEntry(TextFormatter.Translate("SpecialDataTypeFormatData fehlt"), driveToUse.DriveName, LogEntry.LogLevel.Warning));
            }

            return oCodeRegistryResult;
        }

        /// <summary>
        /// Turns each SpecialDataTypeFormatInfo into a CodeTable and adds it to the registry's
        /// Tables. A missing attribute makes the indexer return null, so the .Value access throws a
        /// NullReferenceException. A non-integer IECType, Offset, Type or TableSize throws with the
        /// attribute named in the message.
        /// </summary>
        private void readFormatInfos(XmlNode oNodeFormatInfos, ref CodeRegistry rCodeRegistry)
        {
            foreach (XmlNode oNodeFormatInfo in oNodeFormatInfos.ChildNodes)
            {
                int id = (int)ushort.MaxValue;

                if (!int.TryParse(oNodeFormatInfo.Attributes[sXMLTAG_SPECIAL_DATATYPEFORMATDATA_TYPE_IECTYPE].Value, out id))
                {
                    throw new Exception("Read Attributes - IECType");
                }

                List<CodeRow> oRows = new List<CodeRow>();

                // The TypeMemberInfos element must be the first child of the info, as
                // saveSpecialDataTypes writes it; an info without any children fails as well.
                if (!oNodeFormatInfo.HasChildNodes || !oNodeFormatInfo.ChildNodes[0].Name.Equals(sXMLTAG_SPECIAL_TYPEMEMBERINFOS))
                {
                    throw new Exception("Read Elements - TypeMemberInfos");
                }

                foreach (XmlNode oNodeTypeMemberInfo in oNodeFormatInfo.ChildNodes[0].ChildNodes)
                {
                    string strValue = string.Empty;

                    int offset = (int)ushort.MaxValue;
                    strValue = oNodeTypeMemberInfo.Attributes[sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_OFFSET].Value;
                    if (!int.TryParse(strValue, out offset))
                    {
                        throw new Exception("Read Attributes - Offset '" + strValue + "'");
                    }

                    int type = (int)ushort.MaxValue;
                    strValue = oNodeTypeMemberInfo.Attributes[sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_TYPE].Value;
                    if (!int.TryParse(strValue, out type))
                    {
                        throw new Exception("Read Attributes - Type '" + strValue + "'");
                    }

                    int tableSize = (int)ushort.MaxValue;
                    strValue = oNodeTypeMemberInfo.Attributes[sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_TABLE_SIZE].Value;
                    if (!int.TryParse(strValue, out tableSize))
                    {
                        throw new Exception("Read Attributes - TableSize '" + strValue + "'");
                    }

                    string strName = oNodeTypeMemberInfo.Attributes[sXMLTAG_SPECIAL_TYPEMEMBERINFO_TYPE_NAME].Value;

                    // Each TypeMemberInfo becomes a CodeRow built from Offset, Type, TableSize and
                    // Name in that order, and the rows keep their document order.
                    CodeRow oCodeRow = new CodeRow(offset, type, tableSize, strName);
                    oRows.Add(oCodeRow);
                }

                string strLabel = oNodeFormatInfo.Attributes[sXMLTAG_SPECIAL_DATATYPEFORMATDATA_TYPE_FORMATSTRING].Value;

                // The CodeTable also receives the registry itself and is appended to Tables, so
                // earlier tables stay in place.
                CodeTable oCodeTable = new CodeTable(id, oRows, strLabel, rCodeRegistry);
                rCodeRegistry.Tables.Add(oCodeTable);
            }
        }

        /// <summary>
        /// Reads each FormatText's Module, Table, Row and Value attributes into a MapEntry. All
        /// four must be present and the first three must be integers, or loading throws. The
        /// finished list replaces MapEntries as a whole.
        /// </summary>
        private void readFormatTexts(XmlNode oNodeFormatTexts, ref CodeRegistry rCodeRegistry)
        {
            List<MapEntry> oMapEntries = new List<MapEntry>();

            foreach (XmlNode oNodeFormatText in oNodeFormatTexts.ChildNodes)
            {
                string strValue = string.Empty;

                int moduleId = (int)ushort.MaxValue;
                strValue = oNodeFormatText.Attributes[sXMLTAG_CONVPAIRTABLE_TYPE_MODUL].Value;
                if (!int.TryParse(strValue, out moduleId))
                {
                    throw new Exception("Read Attributes - Module '" + strValue + "'");
                }

                int tableId = (int)ushort.MaxValue;
                strValue = oNodeFormatText.Attributes[sXMLTAG_CONVPAIRTABLE_TYPE_TABLE].Value;
                if (!int.TryParse(strValue, out tableId))
                {
                    throw new Exception("Read Attributes - Table '" + strValue + "'");
                }

                int rowId = (int)ushort.MaxValue;
                strValue = oNodeFormatText.Attributes[sXMLTAG_CONVPAIRTABLE_TYPE_ROW].Value;
                if (!int.TryParse(strValue, out rowId))
                {
                    throw new Exception("Read Attributes - Row '" + strValue + "'");
                }

                string strText = oNodeFormatText.Attributes[sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE].Value;

                MapEntry oMapEntry = new MapEntry(moduleId, tableId, rowId, strText);
                oMapEntries.Add(oMapEntry);
            }

            rCodeRegistry.MapEntries = oMapEntries;
        }

        /// <summary>
        /// Follows the same scheme as readFormatTexts, but for FormatString elements, producing
        /// RuleEntry objects whose list replaces RuleEntries as a whole.
        /// </summary>
        private void readFormatStrings(XmlNode oNodeFormatStrings, ref CodeRegistry rCodeRegistry)
        {
            List<RuleEntry> oRuleEntries = new List<RuleEntry>();

            foreach (XmlNode oNodeFormatString in oNodeFormatStrings.ChildNodes)
            {
                string strValue = string.Empty;

                int moduleId = (int)ushort.MaxValue;
                strValue = oNodeFormatString.Attributes[sXMLTAG_CONVPAIRTABLE_TYPE_MODUL].Value;
                if (!int.TryParse(strValue, out moduleId))
                {
                    throw new Exception("Read Attributes - Module '" + strValue + "'");
                }

                int tableId = (int)ushort.MaxValue;
                strValue = oNodeFormatString.Attributes[sXMLTAG_CONVPAIRTABLE_TYPE_TABLE].Value;
                if (!int.TryParse(strValue, out tableId))
                {
                    throw new Exception("Read Attributes - Table '" + strValue + "'");
                }

                int rowId = (int)ushort.MaxValue;
                strValue = oNodeFormatString.Attributes[sXMLTAG_CONVPAIRTABLE_TYPE_ROW].Value;
                if (!int.TryParse(strValue, out rowId))
                {
                    throw new Exception("Read Attributes - Row '" + strValue + "'");
                }

                string strFormatString = oNodeFormatString.Attributes[sXMLTAG_ATTRIBUTEVALUE_TYPE_VALUE].Value;

                RuleEntry oRuleEntry = new RuleEntry(moduleId, tableId, rowId, strFormatString);
                oRuleEntries.Add(oRuleEntry);
            }

            rCodeRegistry.RuleEntries = oRuleEntries;
        }

        /// <summary>
        /// This is the single document that every write, edit and read method of this instance
        /// works on.
        /// </summary>
        private XmlDocument    m_oXmlDoc;
        /// <summary>
        /// This is the origin chosen at construction; in this file it only feeds the root Type
        /// attribute.
        /// </summary>
        private ConfigOrigin   m_oModuleType;
        /// <summary>
        /// Only LoadFromStream sets this field, and the reading helpers it calls rely on it being
        /// non-null.
        /// </summary>
        private Drive          driveToUse;
        /// <summary>
        /// readElements sets this flag when it reads a TargetInfo element, and readRootElement
        /// checks it once the whole document has been read.
        /// </summary>
        private bool           _targetInfoRead;
    }
}
