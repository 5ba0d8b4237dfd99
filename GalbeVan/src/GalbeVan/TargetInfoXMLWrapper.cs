/*
 * Serializes a TargetInfo to a TargetInfo XML element whose attributes are named after NodeNames
 * members, and parses such an element back. There are two writers: one appends a node to an
 * XmlDocument tree, the other streams through an XmlTextWriter. They differ: only the streaming
 * one writes DescriptionNumber, and they choose version attributes by different model-type tests.
 * Reading loads a file, finds the first TargetInfo element, and maps each recognized attribute
 * onto TargetInfo and two identification objects, choosing one of them at the end by model type.
 * Because enum names are the attribute names, renaming a NodeNames member changes both output and
 * parsing.
 */
using System;
using System.Xml;

namespace GalbeVan
{
    public class TargetInfoXMLWrapper
    {
        public TargetInfoXMLWrapper()
        {

        }

        /// <summary>
        /// Member names are used verbatim through ToString and Enum.Parse, so they are the XML
        /// names. TargetInfo names the element itself, and the rest name its attributes.
        /// </summary>
        public enum NodeNames
        {
            TargetInfo,
            DriveModelType,
            DriveName,
            Brand,
            DriveType,
            MCode,
            DeviceType,
            ApplicationID,
            ApplicationRevision,
            IdentificationFile,
            DescriptionNumber,
            SWPackageID,
            SWPackageVersion,
            APISWID,
            APISWVersion
        }

        /// <summary>
        /// The new element is created by xmlDocument and appended as the last child of xmlElement.
        /// xmlElement must therefore belong to that same document, or AppendChild throws
        /// ArgumentException. Neither reference is reassigned.
        /// </summary>
        public void AddTargetInfo(TargetInfo targetInfo, ref XmlDocument xmlDocument, ref XmlElement xmlElement)
        {

            // create new target info node
            XmlElement targetInfoNode = xmlDocument.CreateElement(NodeNames.TargetInfo.ToString());

            targetInfoNode.SetAttribute(NodeNames.DriveModelType.ToString(), targetInfo.DriveModelType.ToString());
            targetInfoNode.SetAttribute(NodeNames.DriveName.ToString(), targetInfo.DriveName);
            targetInfoNode.SetAttribute(NodeNames.Brand.ToString(), targetInfo.Brand);
            targetInfoNode.SetAttribute(NodeNames.DriveType.ToString(), targetInfo.DriveType);
            targetInfoNode.SetAttribute(NodeNames.MCode.ToString(), targetInfo.MCode);
            targetInfoNode.SetAttribute(NodeNames.DeviceType.ToString(), targetInfo.DeviceType.ToString());

            // Only model types 0x0A and 0x14 take this branch, and 0x64 takes the next one. Any
            // other value, 0x01 included, gets no version attributes here.
            if (targetInfo.DriveModelType == 0x0A || targetInfo.DriveModelType == 0x14) //MICROMASTER
            {
                targetInfoNode.SetAttribute(NodeNames.ApplicationID.ToString(), targetInfo.MicroVersionInfos.ApplicationID);
                targetInfoNode.SetAttribute(NodeNames.ApplicationRevision.ToString(), targetInfo.MicroVersionInfos.ApplicationRevision);
                targetInfoNode.SetAttribute(NodeNames.APISWID.ToString(), targetInfo.MicroVersionInfos.APISWID);
                targetInfoNode.SetAttribute(NodeNames.APISWVersion.ToString(), targetInfo.MicroVersionInfos.APISWVersion);

                // The byte array is written as Base64, and only when it is present; GetTargetInfo
                // decodes it into both identification objects.
                if (targetInfo.MicroVersionInfos.MicroAppId != null)
                    targetInfoNode.SetAttribute(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MicroVersionInfos.MicroAppId));
            }
            else if (targetInfo.DriveModelType == 0x64) //Mondeo
            {
                targetInfoNode.SetAttribute(NodeNames.ApplicationID.ToString(), targetInfo.MondeoVersionInfos.ApplicationID);
                targetInfoNode.SetAttribute(NodeNames.ApplicationRevision.ToString(), targetInfo.MondeoVersionInfos.ApplicationRevision);
                targetInfoNode.SetAttribute(NodeNames.SWPackageID.ToString(), targetInfo.MondeoVersionInfos.SWPackageID);
                targetInfoNode.SetAttribute(NodeNames.SWPackageVersion.ToString(), targetInfo.MondeoVersionInfos.SWPackageVersion);

                if (targetInfo.MondeoVersionInfos.DefineVDB != null)
                    targetInfoNode.SetAttribute(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MondeoVersionInfos.DefineVDB));
            }
            // add to node tree
            xmlElement.AppendChild(targetInfoNode);
        }

        /// <summary>
        /// Streams the same element through the writer, which must be at a point where a child
        /// element may start. The start and end calls are balanced here, so the caller continues at
        /// the same nesting level.
        /// </summary>
        public void AddTargetInfo(TargetInfo targetInfo, ref XmlTextWriter writer)
        {

            // create new target info node
            writer.WriteStartElement("TargetInfo");
            writer.WriteAttributeString(NodeNames.DriveModelType.ToString(), targetInfo.DriveModelType.ToString());
            writer.WriteAttributeString(NodeNames.DriveName.ToString(), targetInfo.DriveName);
            writer.WriteAttributeString(NodeNames.Brand.ToString(), targetInfo.Brand);
            writer.WriteAttributeString(NodeNames.DriveType.ToString(), targetInfo.DriveType);
            writer.WriteAttributeString(NodeNames.MCode.ToString(), targetInfo.MCode);
            writer.WriteAttributeString(NodeNames.DeviceType.ToString(), targetInfo.DeviceType.ToString());
            writer.WriteAttributeString(NodeNames.DescriptionNumber.ToString(), targetInfo.DescriptionNumber.ToString());

            // Unlike the tree variant, every model type except 0x64 writes the MicroVersionInfos
            // attributes, including 0x01 and unrecognized values.
            if (targetInfo.DriveModelType != 0x64)
            {
                writer.WriteAttributeString(NodeNames.ApplicationID.ToString(), targetInfo.MicroVersionInfos.ApplicationID);
                writer.WriteAttributeString(NodeNames.ApplicationRevision.ToString(), targetInfo.MicroVersionInfos.ApplicationRevision);
                writer.WriteAttributeString(NodeNames.APISWID.ToString(), targetInfo.MicroVersionInfos.APISWID);
                writer.WriteAttributeString(NodeNames.APISWVersion.ToString(), targetInfo.MicroVersionInfos.APISWVersion);

                if (targetInfo.MicroVersionInfos.MicroAppId != null)
                    writer.WriteAttributeString(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MicroVersionInfos.MicroAppId));
            }
            else
            {
                writer.WriteAttributeString(NodeNames.ApplicationID.ToString(), targetInfo.MondeoVersionInfos.ApplicationID);
                writer.WriteAttributeString(NodeNames.ApplicationRevision.ToString(), targetInfo.MondeoVersionInfos.ApplicationRevision);
                writer.WriteAttributeString(NodeNames.SWPackageID.ToString(), targetInfo.MondeoVersionInfos.SWPackageID);
                writer.WriteAttributeString(NodeNames.SWPackageVersion.ToString(), targetInfo.MondeoVersionInfos.SWPackageVersion);

                if (targetInfo.MondeoVersionInfos.DefineVDB != null)
                    writer.WriteAttributeString(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MondeoVersionInfos.DefineVDB));
            }
            // add to node tree
            writer.WriteEndElement();
        }

        public TargetInfo GetTargetInfo(string filePath)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, Load does not fetch external resources the file refers to, such as
            // a DTD or external entities.
            xmlDocument.XmlResolver = null;
            
            // A missing file or malformed XML makes Load throw, and that exception reaches the
            // caller unchanged.
            xmlDocument.Load(filePath);
            // The XPath matches TargetInfo elements at any depth and returns the first one in
            // document order; if there is none, the result is null.
            XmlNode node = xmlDocument.SelectSingleNode("//TargetInfo");

            if (node == null)
                return null;

            return GetTargetInfo(node);
        }

        public TargetInfo GetTargetInfo(XmlNode node)
        {
            TargetInfo tInfo = new TargetInfo();
            // Both identification objects are filled in parallel because attribute order is not
            // fixed, so DriveModelType may arrive after the version attributes. The choice between
            // them is made after the loop.
            MicroIdentification microIdentification = new MicroIdentification();
            MondeoIdentification mondeoIdentification = new MondeoIdentification();
            int result;
            ushort resBytesize;

            
            foreach (XmlAttribute attr in node.Attributes)
            {
                NodeNames key;
                try
                {
                    // Enum.Parse is case-sensitive and throws for names outside NodeNames, so
                    // unknown attributes are skipped. An attribute named TargetInfo parses but
                    // matches no case and is ignored.
                    key = (NodeNames)Enum.Parse(typeof(NodeNames), attr.Name);
                }
                catch (Exception)
                {
                    continue;
                }

                switch (key)
                {
                    case NodeNames.DriveModelType:
                        // DriveModelType and DeviceType must parse, or the whole read fails. A bad
                        // DescriptionNumber, by contrast, is silently left at its earlier value.
                        if (!Int32.TryParse(attr.Value, out result))
                            throw new Exception(attr.Value + " is not valid DriveModelType value.");
                        tInfo.DriveModelType = result;
                        break;
                    case NodeNames.DriveName:
                        tInfo.DriveName = attr.Value;
                        break;
                    case NodeNames.Brand:
                        tInfo.Brand = attr.Value;
                        break;
                    case NodeNames.DriveType:
                        tInfo.DriveType = attr.Value;
                        break;
                    case NodeNames.MCode:
                        tInfo.MCode = attr.Value;
                        break;
                    case NodeNames.DescriptionNumber:
                        if (Int32.TryParse(attr.Value, out result))
                            tInfo.DescriptionNumber = result;
                        break;
                    case NodeNames.DeviceType:
                        // UInt16 parsing also fails for values outside 0 to 65535, such as 70000,
                        // and that failure throws.
                        if (!UInt16.TryParse(attr.Value, out resBytesize))
                            throw new Exception(attr.Value + " is not valid DeviceType value.");

                        tInfo.DeviceType = resBytesize;
                        break;
                    case NodeNames.ApplicationID:
                        microIdentification.ApplicationID = attr.Value;
                        mondeoIdentification.ApplicationID = attr.Value;
                        break;
                    case NodeNames.ApplicationRevision:
                        microIdentification.ApplicationRevision = attr.Value;
                        mondeoIdentification.ApplicationRevision = attr.Value;
                        break;
                    case NodeNames.APISWID:
                        microIdentification.APISWID = attr.Value;
                        break;
                    case NodeNames.APISWVersion:
                        microIdentification.APISWVersion = attr.Value;
                        break;
                    case NodeNames.SWPackageID:
                        mondeoIdentification.SWPackageID = attr.Value;
                        break;
                    case NodeNames.SWPackageVersion:
                        mondeoIdentification.SWPackageVersion = attr.Value;
                        break;
                    case NodeNames.IdentificationFile:
                        // Invalid Base64 throws FormatException out of the loop. Decoding twice
                        // gives each object its own array.
                        microIdentification.MicroAppId = Convert.FromBase64String(attr.Value);
                        mondeoIdentification.DefineVDB = Convert.FromBase64String(attr.Value);
                        break;
                }
            }

            // Model type 0x64 keeps mondeoIdentification. 0x01 gets a fresh MCAIdentification,
            // which drops all parsed version attributes. Any other value gets microIdentification,
            // including whatever TargetInfo starts with when the attribute is absent.
            if (tInfo.DriveModelType == 0x64)
                tInfo.VersionInfos = mondeoIdentification;
            else if (tInfo.DriveModelType == 0x01)
                tInfo.VersionInfos = new MCAIdentification();
            else
                tInfo.VersionInfos = microIdentification;

            return tInfo;
        }
    }
}
