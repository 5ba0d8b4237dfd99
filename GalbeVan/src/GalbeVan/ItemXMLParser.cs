/*
 * Converts a tree of ItemGroup, Item, ItemAttribute and AttributeValue elements, plus
 * conversion-pair tables, special data type formats and comment strings, to and from an XML
 * document under a ROOT element. In WRITE mode the constructor builds the declaration and ROOT
 * with type, version, timestamp and target info; Parse then appends the tree and the other
 * sections, and WriteXML saves it indented. In READ mode OpenXML loads a file and walks it
 * recursively to rebuild the tree, writing version, date, target info, formats and comments onto
 * the drive. The Add* methods append single nodes, finding the parent by XPath on its module,
 * table and row attributes.
 */
using System;
using System.Xml;
using System.Linq;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Text;

using RendaNia;
using RendaNia.EventReporting;


namespace GalbeVan
{
    /// <summary>
    /// This class is for opening and saving files formated as an XML file.
    /// </summary>
    public class ItemXMLParser : ITreeFillListener
    {
        /// <summary>
        /// Kind of document written into ROOT's Type attribute by the WRITE-mode constructor; it is
        /// written as the member name, for example "PARAM", not as a number.
        /// </summary>
        public enum DocumentType
        {
            UNDEFINED,
            PARAM,
            FAULT,
            MONITOR,
            USER_SET
        };

        /// <summary>
        /// Only WRITE changes what the constructor does; every other value, including the aliases,
        /// leaves the document empty until OpenXML loads one.
        /// </summary>
        public enum Mode
        {
            READ,
            WRITE,
            // Other names the callers use for the same modes.
            Receive = READ,
            /// <summary>
            /// These aliases share the underlying value of READ or WRITE, so a switch on WRITE also
            /// matches SAVING, and any READ alias behaves exactly like READ.
            /// </summary>
            UploadFromDriveType = READ,
            SAVING = WRITE
        };

        /// <summary>
        /// Element and attribute names shared by the writing and reading sides; changing one breaks
        /// reading of files written with the old name, because the reader matches names exactly.
        /// </summary>
        const string m_rootName = "ROOT";
        const string m_targetInfoName = "TargetInfo";

        /// <summary>
        /// m_identifierName and m_typeName hold the same text, so the ROOT attribute and the Type
        /// child of Item nodes share one name.
        /// </summary>
        const string m_identifierName = "Type";
        const string m_versionName = "Version";
        const string m_dateName = "Date";

        const string m_itemGroupName = "ItemGroup";
        const string m_itemAttributeName = "ItemAttribute";
        const string m_itemName = "Item";
        const string m_attributeValueName = "AttributeValue";

        const string m_nameName = "Name";
        const string m_typeName = "Type";
        const string m_valueName = "Value";
        const string m_sizeName = "Size";

        const string m_convpairTableName = "ConvPairTable";
        const string m_moduleName = "Module";
        const string m_tableName = "Table";
        const string m_rowName = "Row";
        const string m_defaultName = "DefaultName";
        const string m_noIndex = "NoIndex";
        const string m_defaultIndex = "DefaultIndex";
        const string m_loaded = "Loaded";

        const string m_convPairTablesName = "ConvPairTables";
        const string m_convPairName = "ConvPair";
        const string m_textName = "Text";
        const string m_convPairVisibleLockName = "VisibleLock";
        
        /// <summary>
        /// The indentation mirrors the nesting written by AddSpecialDataTypeFormats: the data node
        /// holds three section roots, and the first holds info nodes that each carry a member-info
        /// list.
        /// </summary>
        const string m_SDTFDName = "SpecialDataTypeFormatData";
            const string m_SDTFIRootName = "SpecialDataTypeFormatInfos";
                const string m_SDTFIName = "SpecialDataTypeFormatInfo";
                const string m_SDTFIIECTypeName = "IECType";
                const string m_SDTFIFormatStringName = "FormatString";
            const string m_TMIRootName = "TypeMemberInfos";
                const string m_TMIName = "TypeMemberInfo";
                const string m_TMIOffsetName = "Offset";
                const string m_TMITypeName = "Type";
                const string m_TMITableSizeName = "TableSize";
                const string m_TMINameName = "Name";
            const string m_formatTextsRootName = "FormatTexts";
                const string m_formatTextName = "FormatText";
             const string m_formatStringsRootName = "FormatStrings";
                const string m_formatStringName = "FormatString";

        /// <summary>
        /// Prefix that marks a Value text as hexadecimal bytes; FindChildren checks for it, and
        /// XAddAttribute writes it before the hex digits.
        /// </summary>
        const string m_byteArrayIdentifierName = "Byte[]:";

        const string m_CommentsRootName = "Comments";
        const string m_CommentNodeName = "Comment";
        
        /// <summary>
        /// Stored from the constructor argument; the value written into the file comes from the
        /// constructor parameter directly.
        /// </summary>
        private DocumentType m_documentType = DocumentType.UNDEFINED;
        /// <summary>
        /// The single document every method reads or writes; it is created empty in the constructor
        /// and filled either by InitializeXMLDocument or by Load in OpenXML.
        /// </summary>
        private XmlDocument m_document;
        /// <summary>
        /// Set only by OpenXML; the reading methods write version, date, target info and warnings
        /// to it, so they must not run before OpenXML assigns it.
        /// </summary>
        private Drive m_drive;

        /// <summary>
        /// Set by ProcessChildNodes when a TargetInfo node is met and checked at the end of
        /// ParseDataFromXML; nothing resets it, so it stays true for later OpenXML calls on the
        /// same instance.
        /// </summary>
        private bool m_targetInfoFound;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="mode">read or write mode</param>
        /// <param name="targetInfo">target info written to a new document</param>
        /// <param name="type">document type</param>
        /// <param name="version">document version</param>
        public ItemXMLParser(Mode mode, TargetInfo targetInfo, DocumentType type, string version)
        {
            // The document object is created in every mode; in READ mode it stays without a root
            // element until OpenXML loads a file into it.
            m_documentType = type;
            m_document = new XmlDocument();

            // Only WRITE builds a ROOT element, and Parse relies on that element existing, so
            // Parse is meant for instances made in WRITE mode.
            switch (mode)
            {
                case Mode.WRITE:
                    InitializeXMLDocument(targetInfo, type, version);
                    break;
                default: break;
            }
        }

        private void InitializeXMLDocument(TargetInfo targetInfo, DocumentType type, string version)
        {
            // The declaration must be appended before ROOT so that it is the first node of the
            // saved file.
            XmlNode docNode = m_document.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            m_document.AppendChild(docNode);

            XmlElement rootNode = m_document.CreateElement(m_rootName);
            // ROOT carries the document type name, the caller's version string and the local time,
            // e.g. "2-digit month, day, 24-hour time" in the yyyy-MM-dd HH:mm:ss pattern, which
            // GetGeneralFileInfo later copies to the drive.
            rootNode.SetAttribute(m_identifierName, type.ToString());
            rootNode.SetAttribute(m_versionName, version);
            rootNode.SetAttribute(m_dateName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            
            // The wrapper adds the target info under rootNode before rootNode joins the document,
            // so ProcessChildNodes can later find it as a TargetInfo child of ROOT.
            TargetInfoXMLWrapper tiw = new TargetInfoXMLWrapper();
            tiw.AddTargetInfo(targetInfo, ref m_document, ref rootNode);

            // ROOT is attached last, after its attributes and target info are in place.
            m_document.AppendChild(rootNode);
        }


        // ITreeFillListener

        /// <summary>
        /// Parses data for the xml doc.
        /// </summary>
        /// <param name="rootgroup">ItemGroup object data in a tree form</param>
        /// <param name="convPairTables">Conv pair tables.</param>
        public void Parse(ItemGroup rootgroup, ConvPairTables convPairTables,
            SpecialDataTypeFormatManager SDTFManager, List<string> comments)
        {
            // The four sections are appended to ROOT in this order: element tree, ConvPairTables,
            // SpecialDataTypeFormatData, then Comments; the reader finds each section by name, so
            // the order is not needed for reading.
            try
            {
                // DocumentElement is the ROOT built by the WRITE-mode constructor; the whole
                // element tree starts with rootgroup written as an ItemGroup directly under it.
                XmlElement rootNode = m_document.DocumentElement;
                XAddGroup(ref rootNode, rootgroup);

                // AddSpecialDataTypeFormats dereferences SDTFManager and AddConvPairTables
                // dereferences convPairTables, so both must be non-null, while comments may be
                // null.
                AddConvPairTables(convPairTables);
                AddSpecialDataTypeFormats(SDTFManager);
                AddComments(comments);
            }
            catch (Exception e)
            {
                // Only the caught message is kept in the new exception, so the original exception
                // type and stack trace do not reach the caller.
                throw new Exception("Failed to parse data for the XML-document. " + e.Message);
            }
        }


        /// <summary>
        /// Parses data for the xml doc, without comments.
        /// </summary>
        public void Parse(ItemGroup rootgroup, ConvPairTables convPairTables, SpecialDataTypeFormatManager SDTFManager)
        {
            // A null comment list makes AddComments write no Comments section at all.
            Parse(rootgroup, convPairTables, SDTFManager, null);
        }

        /// <summary>
        /// Writes current data to an XML-file.
        /// </summary>
        public void WriteXML(String filePath)
        {
            // Held outside the try so the finally block can close the file even when Save throws.
            XmlTextWriter writer = null;

            try
            {
                // Opening the writer creates or overwrites the file at filePath with UTF-8
                // encoding, before any content is written.
                writer = new XmlTextWriter(filePath, Encoding.UTF8);
                //use indents
                writer.Formatting = Formatting.Indented;
                //write document to the file
                m_document.Save(writer);
            }
            catch (Exception e)
            {
                // As in Parse, any failure is rethrown as a plain Exception carrying only the
                // inner message.
                throw new Exception("Failed to write parameters to XML-file. " + e.Message);
            }
            finally
            {
                // The writer is null when its constructor threw, so it is closed only if it was
                // opened.
                if (writer != null)
                { writer.Close(); }
            }
        }



        /// <summary>
        /// Opens the XML file.
        /// Parses the XML data to ItemGroup named rootGroup
        /// </summary>
        public void OpenXML(String filePath, Drive drive, ref ItemGroup rootGroup, ref ConvPairTables convPairTables)
        {
            // The drive must be stored before parsing, because GetGeneralFileInfo,
            // ProcessChildNodes and GetSpecialDataTypeFormats all write to or read from m_drive.
            m_drive = drive;

            try
            {
                // Load replaces the document's current content, so a WRITE-mode document built
                // earlier is discarded.
                m_document.Load(filePath);

                // Stays null when the file has no Comments section, and the drive then receives
                // null rather than an empty list.
                List<string> comments = null;
                // The parsed tree and conversion tables come back through the ref parameters,
                // while the formats manager is returned and stored on the drive.
                m_drive.SDTFormatManager = ParseDataFromXML(ref rootGroup, ref convPairTables, ref comments);
                m_drive.Comments = comments;               
            }
            catch (Exception e)
            {
                throw new Exception("Failed to open and parse XML-file. " + e.Message);
            }
        }


        private XmlNode FindParentGroupNode(ItemGroup parent)
        {
            // Matches the first ItemGroup anywhere in the document whose Module, Table and Row
            // attributes equal the parent's, e.g. module 1, table 2, row 0 gives
            // //ItemGroup[@Module='1' and @Table='2' and @Row='0'].
            string xPathString = "//" + m_itemGroupName + "[@" + m_moduleName + "='" + parent.Module.ToString() + "' and @" +
                         m_tableName + "='" + parent.Table.ToString() + "' and @" +
                         m_rowName + "='" + parent.Row.ToString() + "']";

            // SelectSingleNode yields the first match in document order, or null when no group has
            // these indices.
            XmlNode parentNode = m_document.SelectSingleNode(xPathString);

            return parentNode;
        }

        public void SchemaValidationEventHandler(Object sender, ValidationEventArgs args)
        {
            // Any validation event, whatever its severity, becomes an exception, so a warning
            // stops validation just like an error.
            throw new Exception("Document is not valid. Message: " + args.Message);
        }

        #region Open XML document

        private SpecialDataTypeFormatManager ParseDataFromXML(ref ItemGroup rootGroup, ref ConvPairTables convPairTables,
            ref List<string> comments)
        {
            // Stays null when ROOT has no children; otherwise it is the manager built from the
            // SpecialDataTypeFormatData section.
            SpecialDataTypeFormatManager returnManager = null;
            XmlNode rootNode = m_document.DocumentElement;

            // ROOT's attributes are read before its children so the drive's version and date are
            // set even when ROOT is empty.
            GetGeneralFileInfo(rootNode);

            // An empty ROOT skips all section reading, including the required ConvPairTables
            // check, but still fails the target info check below.
            if (rootNode.HasChildNodes)
            {
                // A null parent marks ROOT's level, so each ItemGroup directly below it is stored
                // as rootGroup instead of being added to a parent.
                ProcessChildNodes(null, rootNode, ref rootGroup);

                // Conversion tables must be read first because the formats manager is constructed
                // with them.
                GetConvPairTables(rootNode, ref convPairTables);
                returnManager = GetSpecialDataTypeFormats(rootNode, convPairTables);
                // Comments are read last; a file without a Comments section leaves the list null.
                GetComments(rootNode, ref comments);
            }

            // A file counts as valid only if ProcessChildNodes met a TargetInfo node somewhere in
            // the walked tree.
            if (!m_targetInfoFound)
            { throw new Exception("Target info was not found."); }

            return returnManager;
        }


        private void GetGeneralFileInfo(XmlNode rootNode)
        {
            try
            {
                // Unknown attribute names are ignored, and a missing Version or Date leaves the
                // drive's current value.
                foreach (XmlAttribute att in rootNode.Attributes)
                {
                    switch (att.Name)
                    {
                        // The document type attribute is read past without being used.
                        case m_identifierName: break;
                        case m_versionName:
                            m_drive.DriveProperties.Version = att.Value;
                            break;
                        case m_dateName:
                            m_drive.DriveProperties.Date = att.Value;
                            break;
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure while assigning to the drive properties is rethrown with this prefix
                // and the inner message.
                throw new Exception("Failed to get general file info. " + e.Message);
            }
        }


        /// <summary>
        /// recursive function, that uses the parent parameter as the parameter for the items in the next depth level
        /// </summary>
        /// <param name="parent">parent element of the node's element</param>
        /// <param name="node">XML node to process</param>
        private void ProcessChildNodes(Element parent, XmlNode node, ref ItemGroup rootGroup)
        {
            // Indices default to zero when the node lacks a Module, Table or Row attribute.
            int module = 0;
            int table = 0;
            int row = 0;
            string name = string.Empty;
            int type = 0;
            int size = 0;

            Object objectValue = null;

            ItemGroup itemGroup = null;
            ItemAttribute itemAttribute = null;
            Item item = null;
            AttributeValue attrValue = null;

            Element nextParent = null;

            // Recursion goes one node per call: the switch builds the model element for this node,
            // then the loop below descends into the children with that element as their parent.
            string nodeName = node.Name;
            // ROOT has no index attributes, so index parsing is skipped only for it; TargetInfo
            // also passes through it but ignores the result.
            if (!nodeName.Equals(m_rootName))
            {
                GetMTRFromAttributes(node.Attributes, ref module, ref table, ref row);
            }

            switch (nodeName)
            {
                // ROOT creates no element, so nextParent stays null and ROOT's direct ItemGroup
                // children are handled as the tree root.
                case m_rootName:
                    //do nothing, just go through the child nodes 
                    break;
                // The target info replaces the drive's communication info and sets the flag
                // checked in ParseDataFromXML; nextParent stays null, so nothing below it is
                // attached to a parent.
                case m_targetInfoName:
                    TargetInfoXMLWrapper tiw = new TargetInfoXMLWrapper();
                    TargetInfo targetInfo = tiw.GetTargetInfo(node);
                    m_drive.CommunicationSettings.Info = targetInfo;
                    m_targetInfoFound = true;
                    break;
                // Default name, NoIndex and Loaded come from attributes written by XAddGroup;
                // missing or unparsable flags read as false and a missing name as empty.
                case m_itemGroupName:
                    itemGroup = new ItemGroup(m_drive, module, table, row);
                    itemGroup.DefaultName = GetDefaultName(node.Attributes);
                    itemGroup.NoIndex = GetNoIndex(node.Attributes);
                    itemGroup.GroupLoadedFromDrive = GetLoaded(node.Attributes);
                    nextParent = itemGroup;

                    // Every ItemGroup met with a null parent is assigned to rootGroup, so with
                    // several such groups the last one read is returned.
                    if (parent == null)
                    {
                        rootGroup = itemGroup;
                    }
                    else
                    {
                        AddChildToParent(ref parent, itemGroup);
                    }
                    break;
                // The Name and Value children are read by FindChildren; the Value child, when
                // present, may be hex bytes or plain text.
                case m_itemAttributeName:
                    if (!node.HasChildNodes)
                    { throw new Exception("Name node missing from the ItemAttribute children!"); }

                    FindChildren(node.ChildNodes, ref name, ref type, ref size, ref objectValue);
                    itemAttribute = new ItemAttribute(m_drive, module, table, row, name);

                    // The value is assigned only when its text is not empty, so an empty Value
                    // element leaves the attribute's default; a byte array always has non-empty
                    // text and is assigned.
                    if (objectValue.ToString() != "")
                    { itemAttribute.Value = objectValue; }

                    nextParent = itemAttribute;

                    AddChildToParent(ref parent, itemAttribute);

                    break;
                // An Item node is rebuilt from its indices and DefaultIndex; its children are
                // parsed by the recursion below.
                case m_itemName:
                    if (!node.HasChildNodes)
                    { throw new Exception("Type and / or value node(s) missing from the Item children!"); }

                    // The item is created from the indices only; the name, type, size and value
                    // read by FindChildren are not passed to it.
                    item = new Item(m_drive, module, table, row);
                    item.DefaultIndex = GetDefaultIndex(node.Attributes);
                    FindChildren(node.ChildNodes, ref name, ref type, ref size, ref objectValue);

                    nextParent = item;

                    AddChildToParent(ref parent, item);
                    break;
                // An AttributeValue is a leaf: nextParent stays null, so any element children it
                // had would be attached to nothing.
                case m_attributeValueName:
                    if (!node.HasChildNodes)
                    { throw new Exception("Name, type, size and / or value node(s) missing from the Item children!"); }

                    FindChildren(node.ChildNodes, ref name, ref type, ref size, ref objectValue);
                    // Name and value are passed as read; the value is either a string or a byte
                    // array from a hex Value.
                    attrValue = new AttributeValue(m_drive, module, table, row, name, objectValue);

                    AddChildToParent(ref parent, attrValue);
                    break;
            };

            // Children are walked even for leaf nodes, but only element or TargetInfo children
            // trigger a further call.
            if (node.HasChildNodes)
            {
                // The element built in this call becomes the parent for every child; for ROOT,
                // TargetInfo and AttributeValue it is null.
                parent = nextParent;

                foreach (XmlNode child in node.ChildNodes)
                {
                    // Name, Type, Size and Value children were already consumed by FindChildren,
                    // and sections like ConvPairTables are read elsewhere, so only these names
                    // recurse.
                    if (IsElement(child) || child.Name.Equals(m_targetInfoName))
                    {
                        ProcessChildNodes(parent, child, ref rootGroup);
                    }
                }
            }
        }

        private bool IsElement(XmlNode node)
        {
            // True for exactly the four node names that map to tree elements; TargetInfo is
            // checked separately by the caller.
            switch (node.Name)
            {
                case m_itemGroupName: return true;
                case m_itemName: return true;
                case m_itemAttributeName: return true;
                case m_attributeValueName: return true;
            }

            return false;
        }

        private void FindChildren(XmlNodeList children, ref string name, ref int type, ref int size, ref object value)
        {
            // Children are matched by name in any order; a repeated name overwrites the earlier
            // result, and unknown names are skipped.
            for (int j = 0; j < children.Count; j++)
            {
                XmlNode child = children[j];
                switch (child.Name)
                {
                    case m_nameName:
                        name = child.InnerText;
                        break;
                    // A Type or Size child with non-integer text throws instead of silently
                    // becoming zero.
                    case m_typeName:
                        if (!int.TryParse(child.InnerText, out type))
                        {
                            throw new Exception("Failed to parse type value!");
                        }
                        break;
                    case m_sizeName:
                        if (!int.TryParse(child.InnerText, out size))
                        {
                            throw new Exception("Failed to parse size value!");
                        }
                        break;
                    // The prefix may appear anywhere in the text, and every occurrence is removed
                    // before decoding.
                    case m_valueName:
                        if (child.InnerText.Contains(m_byteArrayIdentifierName))
                        {
                            // Example: "Byte[]:0AFF" leaves "0AFF", giving two bytes, 0x0A and
                            // 0xFF.
                            string byteString = child.InnerText.Replace(m_byteArrayIdentifierName, "");
                            // Each byte takes two hex digits, so an odd trailing digit is dropped,
                            // e.g. "ABC" gives one byte, 0xAB.
                            byte[] byteArray = new byte[byteString.Length / 2];
                            for (int idx = 0; idx < byteArray.Length; idx++)
                            {
                                // byte.Parse with HexNumber accepts upper or lower case digits and
                                // throws on any non-hex pair.
                                byteArray[idx] = byte.Parse(byteString.Substring(idx * 2, 2), System.Globalization.NumberStyles.HexNumber);
                            }
                            value = byteArray;
                        }
                        else
                        {
                            // Text without the prefix is stored as a string, so numeric values
                            // come back as their written text, not as numbers.
                            value = child.InnerText;

                        }
                        break;
                };
            }
        }

        /// <summary>
        /// adds a child the parent.
        /// </summary>
        /// <param name="parent">parent element</param>
        /// <param name="child">child element to add</param>
        private void AddChildToParent(ref Element parent, Element child)
        {
            // A null parent or an unknown element type matches no branch and the child is silently
            // not attached.
            if (parent is ItemGroup)
            {
                ((ItemGroup)parent).AddElement(child);
            }
            else if (parent is Item)
            {
                ((Item)parent).AddElement(child);
            }
            else if (parent is ItemAttribute)
            {
                ((ItemAttribute)parent).AddElement(child);
            }
            else if (parent is AttributeValue)
            {
                ((AttributeValue)parent).AddElement(child);
            }
        }

        private void GetMTRFromAttributes(XmlAttributeCollection attributes, ref int module, ref int table, ref int row)
        {
            // Shared by the tree and the conversion tables; only the attributes present are
            // parsed, others keep the caller's zero.
            foreach (XmlAttribute att in attributes)
            {
                switch (att.Name)
                {
                    case m_moduleName:
                        if (!int.TryParse(att.Value, out module))
                        {
                            throw new Exception("Failed to parse Module-index!");
                        }
                        break;
                    case m_tableName:
                        if (!int.TryParse(att.Value, out table))
                        {
                            throw new Exception("Failed to parse Table-index!");
                        }
                        break;
                    case m_rowName:
                        if (!int.TryParse(att.Value, out row))
                        {
                            throw new Exception("Failed to parse Row-index!");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the first DefaultName attribute value, or an empty string when the node has
        /// none.
        /// </summary>
        private string GetDefaultName(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute att in attributes)
            {
                switch (att.Name)
                {
                    case m_defaultName:
                        return att.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// bool.TryParse accepts "True" or "False" in any case, which matches the bool.ToString
        /// output written by XAddGroup; any other text reads as false.
        /// </summary>
        private bool GetNoIndex(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute att in attributes)
            {
                switch (att.Name)
                {
                    case m_noIndex:
                        bool value = false;
                        // An unparsable value returns false immediately instead of searching for
                        // another attribute with the same name.
                        if (bool.TryParse(att.Value, out value))
                        { return value; }
                        return false;
                }
            }

            return false;
        }

        private bool GetLoaded(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute att in attributes)
            {
                switch (att.Name)
                {
                    case m_loaded:
                        bool value = false;
                        if (bool.TryParse(att.Value, out value))
                        { return value; }
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns empty when absent, the same value XAddItem treats as "do not write the
        /// attribute".
        /// </summary>
        private string GetDefaultIndex(XmlAttributeCollection attributes)
        {
            foreach (XmlAttribute att in attributes)
            {
                switch (att.Name)
                {
                    case m_defaultIndex:
                        return att.Value;
                }
            }

            return string.Empty;
        }

        #endregion Open XML document


        #region Add ItemGroup
        /// <summary>
        /// Recursive method, adds all tree elements and its attributes to the parent node
        /// </summary>
        /// <param name="parentNode">Parent</param>
        /// <param name="parent">method adds children to this node</param>
        public void XAddElements(ref XmlElement parentNode, Element parent)
        {
            // Writes each child in tree order; the type checks decide which writer runs, and any
            // other element type is skipped.
            foreach (Element e in parent.Children)
            {
                if (e is Item)
                {
                    XAddItem(ref parentNode, e);
                }
                else if (e is ItemGroup)
                {
                    XAddGroup(ref parentNode, e);
                }
                else if (e is ItemAttribute)
                {
                    XAddAttribute(ref parentNode, e);
                }
                else if (e is AttributeValue)
                {
                    XAddAttributeValue(ref parentNode, e);
                }
            }
        }

        public void XAddItem(ref XmlElement parentNode, Element element)
        {
            Item item;

            item = (Item)element;

            // Holds the item's value only while the export runs under the condition below.
            string previousValue = "0";
            // When the target info's GetPasswordAlloved returns true and the item's ItemID is 832,
            // the item's ItemValue reads "0" during export and is restored afterwards.
            if (item.Drive.CommunicationSettings.Info.GetPasswordAlloved() && item.ItemID == 832)
            {
                previousValue = item.ItemValue;
                item.ItemValue = "0";
            }            

            //item element
            XmlElement itemNode = m_document.CreateElement(m_itemName);

            XmlElement typeNode = m_document.CreateElement(m_typeName);
            XmlText typeNodeText = m_document.CreateTextNode(((int)item.Type).ToString());
            typeNode.AppendChild(typeNodeText);

            itemNode.AppendChild(typeNode);
            itemNode.SetAttribute(m_moduleName, item.Module.ToString());
            itemNode.SetAttribute(m_tableName, item.Table.ToString());
            itemNode.SetAttribute(m_rowName, item.Row.ToString());

            // The attribute is written only when non-empty, so GetDefaultIndex returns an empty
            // string for both cases on reading.
            if (item.DefaultIndex != string.Empty)
            {
                itemNode.SetAttribute(m_defaultIndex, item.DefaultIndex);
            }

            XAddElements(ref itemNode, element);

            parentNode.AppendChild(itemNode);

            // The same condition is evaluated again; when it holds, the value saved above is put
            // back on the item.
            if (item.Drive.CommunicationSettings.Info.GetPasswordAlloved() && item.ItemID == 832)
            {
                item.ItemValue = previousValue;
            }
        }

        public void XAddGroup(ref XmlElement parentNode, Element element)
        {
            // The cast throws if the element is not an ItemGroup; the tree dispatcher only sends
            // ItemGroups here, but Parse passes its root group directly.
            ItemGroup group = (ItemGroup)element;

            XmlElement groupNode = m_document.CreateElement(m_itemGroupName);

            groupNode.SetAttribute(m_moduleName, group.Module.ToString());
            groupNode.SetAttribute(m_tableName, group.Table.ToString());
            groupNode.SetAttribute(m_rowName, group.Row.ToString());
            // Unlike AddItemGroup, this writes the default name, NoIndex and Loaded flags, which
            // ProcessChildNodes reads back.
            groupNode.SetAttribute(m_defaultName, group.DefaultName);
            groupNode.SetAttribute(m_noIndex, group.NoIndex.ToString());
            groupNode.SetAttribute(m_loaded, group.GroupLoadedFromDrive.ToString());

            XAddElements(ref groupNode, element);

            parentNode.AppendChild(groupNode);
        }


        public void XAddAttribute(ref XmlElement parentNode, Element element)
        {
            ItemAttribute attribute = (ItemAttribute)element;

            // Layout is Name child, Value child, then index attributes, then any AttributeValue
            // children written by the recursion.
            XmlElement attributeNode = m_document.CreateElement(m_itemAttributeName);

            XmlElement nameNode = m_document.CreateElement(m_nameName);
            XmlText nameNodeText = m_document.CreateTextNode(attribute.Name);
            nameNode.AppendChild(nameNodeText);
            attributeNode.AppendChild(nameNode);

            XmlElement valueNode = m_document.CreateElement(m_valueName);

            string attValue = string.Empty;

            // A null value leaves the Value text empty, which ProcessChildNodes reads as "keep the
            // default value".
            if (attribute.Value != null)
            {
                if (attribute.Value is byte[])
                {
                    // Byte arrays are written as the prefix followed by two uppercase hex digits
                    // per byte, e.g. {0x0A, 0xFF} becomes "Byte[]:0AFF".
                    attValue += m_byteArrayIdentifierName;

                    byte[] byteValue = attribute.Value as byte[];

                    for (int idx = 0; idx < byteValue.Length; idx++)
                    {
                        // Repeated string concatenation builds the text byte by byte, producing a
                        // new string for every byte.
                        attValue += byteValue[idx].ToString("X2");
                    }
                }
                else
                {
                    // Other values are written as their ToString text.
                    attValue = attribute.Value.ToString();

                    double temp;
                    // Text that parses as a double under the current culture is rewritten in its
                    // shortest form, e.g. "1.50" becomes "1.5" and "007" becomes "7".
                    if (double.TryParse(attValue, out temp))
                    {
                        attValue = temp.ToString();
                    }
                }

            }

            XmlText valueNodeText = m_document.CreateTextNode(attValue);
            valueNode.AppendChild(valueNodeText);
            attributeNode.AppendChild(valueNode);

            attributeNode.SetAttribute(m_moduleName, attribute.Module.ToString());
            attributeNode.SetAttribute(m_tableName, attribute.Table.ToString());
            attributeNode.SetAttribute(m_rowName, attribute.Row.ToString());

            XAddElements(ref attributeNode, element);

            parentNode.AppendChild(attributeNode);
        }


        public void XAddAttributeValue(ref XmlElement parentNode, Element element)
        {
            AttributeValue attValue = (AttributeValue)element;

            // Written without the recursion used for other elements, since an AttributeValue has
            // no children in the tree.
            XmlElement attributeValueNode = m_document.CreateElement(m_attributeValueName);

            XmlElement nameNode = m_document.CreateElement(m_nameName);
            XmlText nameNodeText = m_document.CreateTextNode(attValue.Name);
            nameNode.AppendChild(nameNodeText);
            attributeValueNode.AppendChild(nameNode);

            XmlElement valueNode = m_document.CreateElement(m_valueName);
            // The value is written with ToString and needs to be non-null; unlike XAddAttribute,
            // byte arrays get no hex encoding here.
            XmlText valueNodeText = m_document.CreateTextNode(attValue.Value.ToString());
            valueNode.AppendChild(valueNodeText);
            attributeValueNode.AppendChild(valueNode);

            attributeValueNode.SetAttribute(m_moduleName, attValue.Module.ToString());
            attributeValueNode.SetAttribute(m_tableName, attValue.Table.ToString());
            attributeValueNode.SetAttribute(m_rowName, attValue.Row.ToString());

            parentNode.AppendChild(attributeValueNode);
        }
        #endregion Add ItemGroup

        #region Add TreeElement
        
        public void AddItemGroup(ItemGroup parent, ItemGroup group)
        {
            // Only the three index attributes are written, without the default name and flags that
            // XAddGroup adds.
            XmlElement groupNode = m_document.CreateElement(m_itemGroupName);

            groupNode.SetAttribute(m_moduleName, group.Module.ToString());
            groupNode.SetAttribute(m_tableName, group.Table.ToString());
            groupNode.SetAttribute(m_rowName, group.Row.ToString());

            XmlNode parentNode;

            //if parent==null, XML is empty
            if (parent != null)
            {
                // The parent group has to exist in the document already, located by its indices
                // through FindParentGroupNode.
                parentNode = FindParentGroupNode(parent);
            }
            else
            {
                // With no parent the group goes directly under ROOT, so the document must already
                // have a root element.
                parentNode = m_document.DocumentElement;
            }

            parentNode.AppendChild(groupNode);
        }

        public void AddItem(ItemGroup parent, Item item)
        {
            // Same lookup as FindParentGroupNode, written out inline; the parent group must
            // already be in the document.
            string xPathString = "//" + m_itemGroupName + "[@" + m_moduleName + "='" + parent.Module.ToString() + "' and @" +
                                 m_tableName + "='" + parent.Table.ToString() + "' and @" +
                                 m_rowName + "='" + parent.Row.ToString() + "']";

            // When several groups share these indices, the first one in document order receives
            // the item.
            XmlNode parentNode = m_document.SelectSingleNode(xPathString);

            //item element
            XmlElement itemNode = m_document.CreateElement(m_itemName);

            XmlElement typeNode = m_document.CreateElement(m_typeName);
            XmlText typeNodeText = m_document.CreateTextNode(((int)item.Type).ToString());
            typeNode.AppendChild(typeNodeText);

            itemNode.AppendChild(typeNode);
            itemNode.SetAttribute(m_moduleName, item.Module.ToString());
            itemNode.SetAttribute(m_tableName, item.Table.ToString());
            itemNode.SetAttribute(m_rowName, item.Row.ToString());

            // Only the Type child and index attributes are written; DefaultIndex and children are
            // not.
            parentNode.AppendChild(itemNode);
        }


        public void AddAttribute(ItemGroup parent, ItemAttribute attribute)
        {
            string xPathString = "//" + m_itemGroupName + "[@" + m_moduleName + "='" + parent.Module.ToString() + "' and @" +
                                 m_tableName + "='" + parent.Table.ToString() + "' and @" +
                                 m_rowName + "='" + parent.Row.ToString() + "']";

            XmlNode parentNode = m_document.SelectSingleNode(xPathString);

            //attribute element
            XmlElement attributeNode = m_document.CreateElement(m_itemAttributeName);

            XmlElement nameNode = m_document.CreateElement(m_nameName);
            XmlText nameNodeText = m_document.CreateTextNode(attribute.Name);
            nameNode.AppendChild(nameNodeText);

            attributeNode.AppendChild(nameNode);

            XmlElement valueNode = m_document.CreateElement(m_valueName);

            // Values are written with plain ToString, without the byte-array and number formatting
            // that XAddAttribute applies.
            string value = string.Empty;
            if (attribute.Value != null)
            {
                value = attribute.Value.ToString();
            }

            XmlText valueNodeText = m_document.CreateTextNode(value);
            valueNode.AppendChild(valueNodeText);

            attributeNode.AppendChild(valueNode);
            attributeNode.SetAttribute(m_moduleName, attribute.Module.ToString());
            attributeNode.SetAttribute(m_tableName, attribute.Table.ToString());
            attributeNode.SetAttribute(m_rowName, attribute.Row.ToString());

            parentNode.AppendChild(attributeNode);
        }


        public void AddAttribute(Item parent, ItemAttribute attribute)
        {
            // Here the parent is located as an Item node by its indices, rather than an ItemGroup.
            string xPathString = "//" + m_itemName + "[@" + m_moduleName + "='" + parent.Module.ToString() + "' and @" +
                                 m_tableName + "='" + parent.Table.ToString() + "' and @" +
                                 m_rowName + "='" + parent.Row.ToString() + "']";

            XmlNode parentNode = m_document.SelectSingleNode(xPathString);

            //attribute element
            XmlElement attributeNode = m_document.CreateElement(m_itemAttributeName);

            XmlElement nameNode = m_document.CreateElement(m_nameName);
            XmlText nameNodeText = m_document.CreateTextNode(attribute.Name);
            nameNode.AppendChild(nameNodeText);

            attributeNode.AppendChild(nameNode);

            XmlElement valueNode = m_document.CreateElement(m_valueName);

            string value = string.Empty;
            if (attribute.Value != null)
            {
                value = attribute.Value.ToString();
            }

            XmlText valueNodeText = m_document.CreateTextNode(value);
            valueNode.AppendChild(valueNodeText);

            attributeNode.AppendChild(valueNode);
            attributeNode.SetAttribute(m_moduleName, attribute.Module.ToString());
            attributeNode.SetAttribute(m_tableName, attribute.Table.ToString());
            attributeNode.SetAttribute(m_rowName, attribute.Row.ToString());

            parentNode.AppendChild(attributeNode);
        }


        public void AddAttributeValue(ItemAttribute parent, AttributeValue attributeValue)
        {
            // The element name for the outer XPath step follows the attribute's own parent type,
            // so the search looks under the right kind of node.
            string parentName = string.Empty;
            if (parent.Parent is ItemGroup)
            {
                parentName = m_itemGroupName;
            }
            if (parent.Parent is Item)
            {
                parentName = m_itemName;
            }


            // Two-step path: the parent node by indices, then its direct ItemAttribute child whose
            // indices match and whose Name child text equals the attribute name, quoted by
            // ToXPathLiteral.
            string xPathString = "//" + parentName + "[@" + m_moduleName + "='" + parent.Parent.Module.ToString() + "' and @" +
                                 m_tableName + "='" + parent.Parent.Table.ToString() + "' and @" +
                                 m_rowName + "='" + parent.Parent.Row.ToString() + "']" +
                                "/" + m_itemAttributeName + "[@" + m_moduleName + "='" + parent.Module.ToString() + "' and @" +
                                 m_tableName + "='" + parent.Table.ToString() + "' and @" +
                                 m_rowName + "='" + parent.Row.ToString() + "' and " + m_nameName + "=" +
                                 ToXPathLiteral(parent.Name) + "]";

            // Null when no such attribute node exists; the attribute must already have been added
            // to the document.
            XmlNode parentNode = m_document.SelectSingleNode(xPathString);

            //attribute value element
            XmlElement attributeValueNode = m_document.CreateElement(m_attributeValueName);

            XmlElement nameNode = m_document.CreateElement(m_nameName);
            XmlText nameNodeText = m_document.CreateTextNode(attributeValue.Name);
            nameNode.AppendChild(nameNodeText);

            attributeValueNode.AppendChild(nameNode);

            XmlElement valueNode = m_document.CreateElement(m_valueName);
            XmlText valueNodeText = m_document.CreateTextNode(attributeValue.Value.ToString());
            valueNode.AppendChild(valueNodeText);

            attributeValueNode.AppendChild(valueNode);
            attributeValueNode.SetAttribute(m_moduleName, attributeValue.Module.ToString());
            attributeValueNode.SetAttribute(m_tableName, attributeValue.Table.ToString());
            attributeValueNode.SetAttribute(m_rowName, attributeValue.Row.ToString());

            parentNode.AppendChild(attributeValueNode);
        }

        /// <summary>
        /// Produces an XPath string literal for any text, since XPath literals cannot escape a
        /// quote inside themselves.
        /// </summary>
        private static string ToXPathLiteral(string text)
        {
            if (text == null)
            { return "''"; }
            // Without an apostrophe, single quotes suffice, e.g. abc gives 'abc'.
            if (!text.Contains("'"))
            { return "'" + text + "'"; }
            // With an apostrophe but no double quote, double quotes are used, e.g. it's gives
            // "it's".
            if (!text.Contains("\""))
            { return "\"" + text + "\""; }

            // With both quote kinds, the text is split at each apostrophe and rejoined by concat,
            // e.g. ab'c"d gives concat('ab', "'", 'c"d').
            return "concat('" + text.Replace("'", "', \"'\", '") + "')";
        }
        #endregion Add TreeElement

        #region Conversions

        // Conversions

        private void AddConvPairTables(ConvPairTables convPairTables)
        {
            // Each call appends a new ConvPairTables section under ROOT.
            XmlNode rootNode = m_document.DocumentElement;

            XmlElement convPairTablesNode = m_document.CreateElement(m_convPairTablesName);
            rootNode.AppendChild(convPairTablesNode);

            // The lookup returns the first ConvPairTables element in document order, which is the
            // one just appended when the document has no other.
            String xPathString = "//" + m_convPairTablesName;

            XmlNode convPairs = m_document.SelectSingleNode(xPathString);



            // One ConvPairTable element per table, holding Module and Table attributes; the reader
            // uses GetMTRFromAttributes, so a missing Row stays zero.
            foreach (ConvPairTable cpt in convPairTables.GetConvPairTables())
            {
                XmlElement convPairTableNode = m_document.CreateElement(m_convpairTableName);
                convPairTableNode.SetAttribute(m_moduleName, cpt.Module.ToString());
                convPairTableNode.SetAttribute(m_tableName, cpt.Table.ToString());

                foreach (ConversionPair cp in cpt.GetPairs())
                {
                    XmlElement convPairNode = m_document.CreateElement(m_convPairName);

                    XmlElement textNode = m_document.CreateElement(m_textName);
                    XmlText textNodeText = m_document.CreateTextNode(cp.Text);
                    textNode.AppendChild(textNodeText);
                    convPairNode.AppendChild(textNode);

                    XmlElement valueNode = m_document.CreateElement(m_valueName);
                    XmlText valueNodeText = m_document.CreateTextNode(cp.Value.ToString());
                    valueNode.AppendChild(valueNodeText);
                    convPairNode.AppendChild(valueNode);

                    XmlElement visibleLockNode = m_document.CreateElement(m_convPairVisibleLockName);
                    XmlText visibleLockNodeText = m_document.CreateTextNode(cp.VisibleLock);
                    visibleLockNode.AppendChild(visibleLockNodeText);
                    convPairNode.AppendChild(visibleLockNode);

                    // The text indices are written as TextModule, TextTable and TextRow children,
                    // which GetConvPairTables matches by the same literal names.
                    XmlElement textModuleNode = m_document.CreateElement("TextModule");
                    XmlText textModuleNodeText = m_document.CreateTextNode(cp.TextModule.ToString());
                    textModuleNode.AppendChild(textModuleNodeText);
                    convPairNode.AppendChild(textModuleNode);

                    textModuleNode = m_document.CreateElement("TextTable");
                    textModuleNodeText = m_document.CreateTextNode(cp.TextTable.ToString());
                    textModuleNode.AppendChild(textModuleNodeText);
                    convPairNode.AppendChild(textModuleNode);

                    textModuleNode = m_document.CreateElement("TextRow");
                    textModuleNodeText = m_document.CreateTextNode(cp.TextRow.ToString());
                    textModuleNode.AppendChild(textModuleNodeText);
                    convPairNode.AppendChild(textModuleNode);

                    convPairTableNode.AppendChild(convPairNode);
                }

                convPairs.AppendChild(convPairTableNode);
            }
        }

        /// <summary>
        /// Rebuilds the tables from the first ConvPairTables element anywhere in the document and
        /// replaces the caller's object; the section is required.
        /// </summary>
        private void GetConvPairTables(XmlNode node, ref ConvPairTables convPairTables)
        {
            String xPathString = "//" + m_convPairTablesName;

            XmlNode convPairs = m_document.SelectSingleNode(xPathString);

            // Without this section the whole open fails, unlike the format and comment sections,
            // which are optional.
            if (convPairs != null)
            {
                convPairTables = new ConvPairTables();

                // Every child is treated as a table, whatever its name.
                foreach (XmlNode cptNode in convPairs.ChildNodes)
                {
                    int module = 0;
                    int table = 0;
                    int row = 0;

                    // Row is parsed but the table is built from module and table only.
                    GetMTRFromAttributes(cptNode.Attributes, ref module, ref table, ref row);

                    ConvPairTable convPairTable = new ConvPairTable(module, table);

                    foreach (XmlNode pairNode in cptNode.ChildNodes)
                    {
                        String text = string.Empty;
                        String visibleLock = string.Empty;
                        int value = 0;

                        int textModule = 0;
                        int textTable = 0;
                        int textRow = 0;

                        // Pair children are matched by name in any order; missing ones leave zero
                        // or empty text.
                        foreach (XmlNode pairChildNode in pairNode.ChildNodes)
                        {
                            if (pairChildNode.Name.Equals(m_textName))
                            {
                                text = pairChildNode.InnerText;
                            }
                            if (pairChildNode.Name.Equals(m_valueName))
                            {
                                // Convert.ToInt32 throws a FormatException on empty or non-numeric
                                // text and an OverflowException beyond the Int32 range.
                                value = Convert.ToInt32(pairChildNode.InnerText);
                            }
                            if (pairChildNode.Name.Equals(m_convPairVisibleLockName))
                            {
                                visibleLock = pairChildNode.InnerText;
                            }

                            if (pairChildNode.Name.Equals("TextModule"))
                            {
                                textModule = Convert.ToInt32(pairChildNode.InnerText);
                            }
                            if (pairChildNode.Name.Equals("TextTable"))
                            {
                                textTable = Convert.ToInt32(pairChildNode.InnerText);
                            }
                            if (pairChildNode.Name.Equals("TextRow"))
                            {
                                textRow = Convert.ToInt32(pairChildNode.InnerText);
                            }
                        }

                        // One pair is added for every child node of a table.
                        convPairTable.AddPair(value, textModule, textTable, textRow, text, visibleLock);
                    }

                    convPairTables.AddConvPairTable(convPairTable);
                }
            }
            else
            {
                // The message of this exception reaches the caller through OpenXML's wrapper.
                throw new Exception("ConvPairTables missing from the XML-document.");
            }
        }

        #endregion Conversions

        #region Comments

        private void AddComments(List<string> comments)
        {
            // Null and empty lists both write no Comments section, so both read back as a null
            // list.
            if (comments == null || comments.Count == 0)
            { return; }

            XmlElement commentsNode = m_document.CreateElement(m_CommentsRootName);

            foreach (var comment in comments)
            {
                XmlElement commentNode = m_document.CreateElement(m_CommentNodeName);
                // Each comment is stored as a Text attribute, not as element text.
                commentNode.SetAttribute(m_textName, comment);
                commentsNode.AppendChild(commentNode);
            }

            // Appended to ROOT after all other sections, so it is the last child of ROOT in a file
            // written by Parse.
            m_document.DocumentElement.AppendChild(commentsNode);
        }

        private void GetComments(XmlNode node, ref List<string> comments)
        {
            // The first Comments element anywhere in the document is used.
            String xPathString = "//" + m_CommentsRootName;

            XmlNode commentsRootNode = m_document.SelectSingleNode(xPathString);
            if (commentsRootNode != null)
            {
                // A present but empty section yields an empty list, not null.
                comments = new List<string>();

                foreach (XmlNode commentNode in commentsRootNode.ChildNodes)
                {
                    // Only Comment children with a Text attribute contribute, and each Text
                    // attribute found adds one entry.
                    if (commentNode.Name == m_CommentNodeName)
                    {
                        foreach (XmlAttribute att in commentNode.Attributes)
                        {
                            if (att.Name == m_textName)
                            {
                                comments.Add(att.Value);
                            }
                        }
                    }
                }
            }
        }

        #endregion Comments

        #region SpecialDataTypeFormats

        /// <summary>
        /// Writes three sections under a new SpecialDataTypeFormatData node: format infos with
        /// their member lists, format texts, and format strings.
        /// </summary>
        private void AddSpecialDataTypeFormats(SpecialDataTypeFormatManager SDTFManager)
        {
            string xPathString = string.Empty;
            XmlNode found = null;

            XmlNode rootNode = m_document.DocumentElement;
            // The node is appended to ROOT first so the XPath lookup below can find it in the
            // document.
            XmlElement SDTFDNode = m_document.CreateElement(m_SDTFDName);
            rootNode.AppendChild(SDTFDNode);

            // Each lookup returns the first element of that name in document order, which is the
            // node just appended when the document holds no earlier one.
            xPathString = "//" + m_SDTFDName;
            XmlNode SDTFDataNode = m_document.SelectSingleNode(xPathString);


            XmlElement SDTFIRootNode = m_document.CreateElement(m_SDTFIRootName);
            SDTFDataNode.AppendChild(SDTFIRootNode);

            xPathString = "//" + m_SDTFIRootName;
            found = m_document.SelectSingleNode(xPathString);

            // Each default format info becomes one element with IECType and FormatString
            // attributes and a TypeMemberInfos child, which must be its first child for
            // GetSDTFIsFromXML.
            foreach (SpecialDataTypeFormatInfo SDTFI in SDTFManager.SpecialDataTypeDefaultFormatInformation)
            {
                XmlElement SDTFINode = m_document.CreateElement(m_SDTFIName);
                SDTFINode.SetAttribute(m_SDTFIIECTypeName, SDTFI.IECType.ToString());
                SDTFINode.SetAttribute(m_SDTFIFormatStringName, SDTFI.FormatString);

                XmlElement TMIRoot = m_document.CreateElement(m_TMIRootName);

                // Members are written even when the list is empty, giving an empty TypeMemberInfos
                // element that still satisfies the reader.
                foreach(TypeMemberInfo TMI in SDTFI.Members)
                {
                    XmlElement TMIChild = m_document.CreateElement(m_TMIName);
                    TMIChild.SetAttribute(m_TMIOffsetName, TMI.Offset.ToString());
                    TMIChild.SetAttribute(m_TMITypeName, TMI.Type.ToString());
                    TMIChild.SetAttribute(m_TMITableSizeName, TMI.TableSize.ToString());
                    TMIChild.SetAttribute(m_nameName, TMI.MemberName);

                    TMIRoot.AppendChild(TMIChild);
                }
                SDTFINode.AppendChild(TMIRoot);
                
                found.AppendChild(SDTFINode);
            }

            #region Formatter Texts

            // Formatter texts and strings each get a section with Module, Table, Row and Value
            // attributes, read back by GetFormatTextsFromXML and GetFormatStringsFromXML.
            XmlElement formatterTextsNode = m_document.CreateElement(m_formatTextsRootName);
            SDTFDNode.AppendChild(formatterTextsNode);

            xPathString = "//" + m_formatTextsRootName;
            found = m_document.SelectSingleNode(xPathString);

            foreach (FormatterText FTx in SDTFManager.FormatterTexts)
            {
                XmlElement FtNode = m_document.CreateElement(m_formatTextName);
                FtNode.SetAttribute(m_moduleName, FTx.Module.ToString());
                FtNode.SetAttribute(m_tableName, FTx.Table.ToString());
                FtNode.SetAttribute(m_rowName, FTx.Row.ToString());
                FtNode.SetAttribute(m_valueName, FTx.Value);
                

                found.AppendChild(FtNode);
            }


            #endregion Formatter Texts

            #region Formatter Strings

            // Same layout as the formatter texts, under FormatStrings.
            XmlElement formatterStringNode = m_document.CreateElement(m_formatStringsRootName);
            SDTFDNode.AppendChild(formatterStringNode);

            xPathString = "//" + m_formatStringsRootName;
            found = m_document.SelectSingleNode(xPathString);

            foreach (FormatterString FTx in SDTFManager.FormatterStrings)
            {
                XmlElement FtNode = m_document.CreateElement(m_formatStringName);
                FtNode.SetAttribute(m_moduleName, FTx.Module.ToString());
                FtNode.SetAttribute(m_tableName, FTx.Table.ToString());
                FtNode.SetAttribute(m_rowName, FTx.Row.ToString());
                FtNode.SetAttribute(m_valueName, FTx.Value);

                found.AppendChild(FtNode);
            }


            #endregion Formatter Strings

        }

        /// <summary>
        /// Always returns a manager built on the conversion tables, filled from the file when its
        /// section exists and left empty otherwise.
        /// </summary>
        private SpecialDataTypeFormatManager GetSpecialDataTypeFormats(XmlNode node, ConvPairTables CPTables)
        {
            // The manager is created before the section is searched, so a missing section still
            // yields a usable manager.
            SpecialDataTypeFormatManager SDTFManager = new SpecialDataTypeFormatManager(CPTables);
            String xPathString = "//" + m_SDTFDName;

            XmlNode SDTFDataNode = m_document.SelectSingleNode(xPathString);

            // Children are processed in file order; each of the three known sections fills one
            // part of the manager.
            if (SDTFDataNode != null)
            {
                foreach (XmlNode childNode in SDTFDataNode.ChildNodes)
                {
                    if (childNode.Name.Equals(m_SDTFIRootName))
                    {
                        GetSDTFIsFromXML(childNode, ref SDTFManager);
                    }
                    else if (childNode.Name.Equals(m_formatTextsRootName))
                    {
                        GetFormatTextsFromXML(childNode, ref SDTFManager);
                    }
                    else if (childNode.Name.Equals(m_formatStringsRootName))
                    {
                        GetFormatStringsFromXML(childNode, ref SDTFManager);
                    }
                    else
                    {
                        // Any other child name aborts the open, so extra nodes in this section are
                        // not tolerated.
                        throw new Exception("Unexpected node " + childNode.Name + " found.");
                    }
                }
            }
            else
            {
                // A missing section is not an error: a warning event naming the drive is logged
                // and reading continues.
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("ITEM2"), m_drive.DriveName, RendaNia.EventReporting.DCTEvent.EventType.WARNING));
            }
            
            return SDTFManager;
        }

        /// <summary>
        /// Every child is treated as a format info and needs IECType, FormatString and a first
        /// child named TypeMemberInfos; a missing attribute fails when its Value is read.
        /// </summary>
        private void GetSDTFIsFromXML(XmlNode node, ref SpecialDataTypeFormatManager SDTFManager)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                int type = 0;

                // The IEC type text must parse as an integer, otherwise the open aborts.
                if (!int.TryParse(childNode.Attributes[m_SDTFIIECTypeName].Value, out type))
                {
                    throw new Exception("Failed to parse IEC type.");
                }

                List<TypeMemberInfo> membersTemp = new List<TypeMemberInfo>();


                // Only the first child is examined, so the member list must come before any other
                // child node.
                if (childNode.HasChildNodes && childNode.ChildNodes[0].Name.Equals(m_TMIRootName))
                {
                    foreach (XmlNode child in childNode.ChildNodes[0].ChildNodes)
                    {
                        string value = string.Empty;
                        int offset = 0;
                        value = child.Attributes[m_TMIOffsetName].Value;
                        if (!int.TryParse(value, out offset))
                        {
                            throw new Exception("Failed to parse offset from the value " + value + ".");
                        }

                        int TMIType = 0;
                        value = child.Attributes[m_TMITypeName].Value;
                        if (!int.TryParse(value, out TMIType))
                        {
                            throw new Exception("Failed to parse type from the value " + value + ".");
                        }

                        int tableSize = 0;
                        value = child.Attributes[m_TMITableSizeName].Value;
                        if (!int.TryParse(value, out tableSize))
                        {
                            throw new Exception("Failed to parse table size from the value " + value + ".");
                        }

                        // The member name is taken as written, with no parsing; Offset, Type and
                        // TableSize must each be integer text.
                        string memberName = child.Attributes[m_TMINameName].Value;

                        TypeMemberInfo TMI = new TypeMemberInfo(offset, TMIType, tableSize, memberName);
                        membersTemp.Add(TMI);
                    }
                }
                else
                {
                    throw new Exception("Type member infos are missing.");
                }


                // The format string is read after the members and passed together with the manager
                // to the info's constructor.
                String formatStr = childNode.Attributes[m_SDTFIFormatStringName].Value;
                SpecialDataTypeFormatInfo SDTFI = new SpecialDataTypeFormatInfo(type, membersTemp, formatStr, SDTFManager);

                // Infos are appended to the manager's existing list rather than replacing it.
                SDTFManager.SpecialDataTypeDefaultFormatInformation.Add(SDTFI);
            }
        }

        /// <summary>
        /// Builds a fresh list from the FormatTexts section and assigns it to the manager,
        /// replacing any earlier texts.
        /// </summary>
        private void GetFormatTextsFromXML(XmlNode node, ref SpecialDataTypeFormatManager SDTFManager)
        {
            List<FormatterText> formatTexts = new List<FormatterText>();

            foreach (XmlNode childNode in node.ChildNodes)
            {
                string value = string.Empty;
                int module = 0;

                // Module, Table, Row and Value attributes are all required; missing indices fail
                // on the null attribute and non-integer text throws with the bad value in the
                // message.
                value = childNode.Attributes[m_moduleName].Value;
                if (!int.TryParse(value, out module))
                {
                    throw new Exception("Failed to parse module from the value " + value + ".") ;
                }

                int table = 0;

                value = childNode.Attributes[m_tableName].Value;
                if (!int.TryParse(value, out table))
                {
                    throw new Exception("Failed to parse table from the value " + value + ".");
                }

                int row = 0;

                value = childNode.Attributes[m_rowName].Value;
                if (!int.TryParse(value, out row))
                {
                    throw new Exception("Failed to parse row from the value " + value + ".");
                }

                // The Value attribute is kept as text without conversion.
                string val = childNode.Attributes[m_valueName].Value;

                FormatterText FTx = new FormatterText(module, table, row, val);

                formatTexts.Add(FTx);
            }

            // Assigned only after every child parsed, so a failure leaves the manager's previous
            // texts in place.
            SDTFManager.FormatterTexts = formatTexts;
        }

        /// <summary>
        /// Mirrors GetFormatTextsFromXML for the FormatStrings section, producing FormatterString
        /// objects.
        /// </summary>
        private void GetFormatStringsFromXML(XmlNode node, ref SpecialDataTypeFormatManager SDTFManager)
        {
            List<FormatterString> formatters = new List<FormatterString>();

            foreach (XmlNode childNode in node.ChildNodes)
            {
                string value = string.Empty;
                int module = 0;

                value = childNode.Attributes[m_moduleName].Value;
                if (!int.TryParse(value, out module))
                {
                    throw new Exception("Failed to parse module from the value " + value + ".");
                }

                int table = 0;

                value = childNode.Attributes[m_tableName].Value;
                if (!int.TryParse(value, out table))
                {
                    throw new Exception("Failed to parse table from the value " + value + ".");
                }

                int row = 0;

                value = childNode.Attributes[m_rowName].Value;
                if (!int.TryParse(value, out row))
                {
                    throw new Exception("Failed to parse row from the value " + value + ".");
                }

                string val = childNode.Attributes[m_valueName].Value;

                FormatterString FTx = new FormatterString(module, table, row, val);

                formatters.Add(FTx);
            }

            // As with the texts, the whole list is replaced once all children have parsed.
            SDTFManager.FormatterStrings = formatters;
        }

        #endregion SpecialDataTypeFormats
    }
}
