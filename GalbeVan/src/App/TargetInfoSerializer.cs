/*
 * Converts between TargetInfo objects and XML. Two writers emit a TargetInfo element: one builds
 * an XmlElement and appends it into an existing document, the other streams the element through an
 * XmlTextWriter. The Resolve overloads read a file or stream, locate DCT/SWDevice and hand it to
 * ParseTargetInfoNode, which fills a new TargetInfo from that node's attributes. Attribute names
 * come from the NodeNames member names in both directions, through ToString when writing and
 * Enum.Parse when reading, so renaming a member changes the file format. DriveModelType decides
 * which version-info object supplies or receives the application and package attributes.
 */
using System;
using System.IO;
using System.Xml;
using GalbeVan;

namespace App
{
	public class TargetInfoSerializer : ITargetResolver
	{
		#region NodeName Enum Class
		/// <summary>
		/// Each member name is used verbatim as an XML attribute name, and TargetInfo is also used
		/// as the element name in AppendTargetInfoToXml; parsing matches these names
		/// case-sensitively.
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
			CustomerCode,
			SegmentLabel,
			SWPackageID,
			SWPackageVersion,
			APISWID,
			APISWVersion
		}
		#endregion



		/// <summary>
		/// Creates a new XmlNode (TargetInfo node) containing the data of a TargetInfo object.
		/// </summary>
		/// <param name="targetInfo">TargetInfo object hodling the data to write to file</param>
		/// <param name="xmlDoc">XmlDoc where newly created Node will be appended</param>
		/// <param name="commandParam">Parent node to which newly created node will be appended</param>
		public void AppendTargetInfoToXml(TargetInfo targetInfo, ref XmlDocument xmlDoc, ref XmlElement commandParam)
		{
            // The element is created from xmlDoc so it belongs to the same document as
            // commandParam; AppendChild rejects a node owned by a different document.
            XmlElement el = xmlDoc.CreateElement(NodeNames.TargetInfo.ToString());
			el.SetAttribute(NodeNames.DriveModelType.ToString(), targetInfo.DriveModelType.ToString());
			el.SetAttribute(NodeNames.DriveName.ToString(), targetInfo.DriveName);
			el.SetAttribute(NodeNames.Brand.ToString(), targetInfo.Brand);
			el.SetAttribute(NodeNames.DriveType.ToString(), targetInfo.DriveType);
			el.SetAttribute(NodeNames.MCode.ToString(), targetInfo.MCode);
			el.SetAttribute(NodeNames.DeviceType.ToString(), targetInfo.DeviceType.ToString());

            // Micro and Funic drives share MicroVersionInfos; a model type that is neither of
            // these nor Mondeo gets none of the version attributes from this method.
            if (targetInfo.DriveModelType == TargetInfo.MICRO_MODEL_TYPE || targetInfo.DriveModelType == TargetInfo.FUNIC_MODEL_TYPE)
            { 
                el.SetAttribute(NodeNames.ApplicationID.ToString(), targetInfo.MicroVersionInfos.DisplayName);
			    el.SetAttribute(NodeNames.ApplicationRevision.ToString(), targetInfo.MicroVersionInfos.Caption);
			    el.SetAttribute(NodeNames.SWPackageID.ToString(), targetInfo.MicroVersionInfos.Heading);
			    el.SetAttribute(NodeNames.SWPackageVersion.ToString(), targetInfo.MicroVersionInfos.Footer);
                // The binary identification data is Base64-encoded so it fits in an attribute
                // value; ParseTargetInfoNode decodes it back. When the array is null the attribute
                // is simply omitted.
                if (targetInfo.MicroVersionInfos.MicroAppId != null)
                {
                    el.SetAttribute(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MicroVersionInfos.MicroAppId));
                }
            }
            else if (targetInfo.DriveModelType == TargetInfo.MONDEO_MODEL_TYPE)
            {
			    el.SetAttribute(NodeNames.ApplicationID.ToString(), targetInfo.MondeoVersionInfos.DisplayName);
			    el.SetAttribute(NodeNames.ApplicationRevision.ToString(), targetInfo.MondeoVersionInfos.StringSetting05);
			    el.SetAttribute(NodeNames.SWPackageID.ToString(), targetInfo.MondeoVersionInfos.StringSetting01);
			    el.SetAttribute(NodeNames.SWPackageVersion.ToString(), targetInfo.MondeoVersionInfos.StringSetting02);
                if (targetInfo.MondeoVersionInfos.DefineVDB != null)
                {
                    el.SetAttribute(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MondeoVersionInfos.DefineVDB));
                }
            }
			commandParam.AppendChild(el);
		}



		/// <summary>
		/// Writes a new XmlNode (TargetInfo node) containing the data of a TargetInfo object.
		/// </summary>
		/// <param name="targetInfo">TargetInfo object hodling the data to write to file</param>
		/// <param name="myXmlTextWriter">XmlTextWriter to which newly created node will be written</param>
		public void WriteTargetInfoToXmlWriter(TargetInfo targetInfo, ref XmlTextWriter myXmlTextWriter)
		{
			// start element
			myXmlTextWriter.WriteStartElement(TargetInfo.NODE_NAME_TARGET_INFO);

			myXmlTextWriter.WriteAttributeString(NodeNames.DriveModelType.ToString(), targetInfo.DriveModelType.ToString());
			myXmlTextWriter.WriteAttributeString(NodeNames.DriveName.ToString(), targetInfo.DriveName);
			myXmlTextWriter.WriteAttributeString(NodeNames.Brand.ToString(), targetInfo.Brand);
			myXmlTextWriter.WriteAttributeString(NodeNames.DriveType.ToString(), targetInfo.DriveType);
			myXmlTextWriter.WriteAttributeString(NodeNames.MCode.ToString(), targetInfo.MCode);
			myXmlTextWriter.WriteAttributeString(NodeNames.DeviceType.ToString(), targetInfo.DeviceType.ToString());
			myXmlTextWriter.WriteAttributeString(NodeNames.DescriptionNumber.ToString(), targetInfo.DescriptionNumber.ToString());
			
            // Unlike AppendTargetInfoToXml, every model type other than Mondeo, including Micro,
            // Funic and OtisLift, takes its version attributes from MicroVersionInfos here.
            if (targetInfo.DriveModelType != TargetInfo.MONDEO_MODEL_TYPE)
            {
                myXmlTextWriter.WriteAttributeString(NodeNames.ApplicationID.ToString(), targetInfo.MicroVersionInfos.DisplayName);
                myXmlTextWriter.WriteAttributeString(NodeNames.ApplicationRevision.ToString(), targetInfo.MicroVersionInfos.Caption);
                myXmlTextWriter.WriteAttributeString(NodeNames.SWPackageID.ToString(), targetInfo.MicroVersionInfos.Heading);
                myXmlTextWriter.WriteAttributeString(NodeNames.SWPackageVersion.ToString(), targetInfo.MicroVersionInfos.Footer);
                if (targetInfo.MicroVersionInfos.MicroAppId != null)
                {
                    myXmlTextWriter.WriteAttributeString(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MicroVersionInfos.MicroAppId));
                }
            }
            else
            {
                myXmlTextWriter.WriteAttributeString(NodeNames.ApplicationID.ToString(), targetInfo.MondeoVersionInfos.DisplayName);
                myXmlTextWriter.WriteAttributeString(NodeNames.ApplicationRevision.ToString(), targetInfo.MondeoVersionInfos.StringSetting05);
                myXmlTextWriter.WriteAttributeString(NodeNames.SWPackageID.ToString(), targetInfo.MondeoVersionInfos.StringSetting01);
                myXmlTextWriter.WriteAttributeString(NodeNames.SWPackageVersion.ToString(), targetInfo.MondeoVersionInfos.StringSetting02);
                if (targetInfo.MondeoVersionInfos.DefineVDB != null)
                {
                    myXmlTextWriter.WriteAttributeString(NodeNames.IdentificationFile.ToString(), Convert.ToBase64String(targetInfo.MondeoVersionInfos.DefineVDB));
                }
            }

			// Closes the element opened at the top; all attributes must be written before this
			// call and before any child content.
			myXmlTextWriter.WriteEndElement();
		}



		/// <summary>
		/// Opens the file read-only while still letting other readers open it, and the finally
		/// block disposes the stream even when parsing throws. The result is null when the document
		/// has no DCT/SWDevice node.
		/// </summary>
		public TargetInfo Resolve(string pathAndFileName)
		{
			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(pathAndFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				return this.Resolve(fileStream);
			}
			finally
			{
				if (fileStream != null)
					fileStream.Dispose();
			}
		}



		public TargetInfo Resolve(Stream oStream)
		{
			XmlDocument doc = new XmlDocument();
			// With no resolver, Load does not fetch external DTDs or entities referenced by the
			// document.
			doc.XmlResolver = null;
			doc.Load(oStream);

			// Selects the first SWDevice child of a root element named DCT; any other layout
			// yields null rather than an exception.
			XmlNode rootNode = doc.SelectSingleNode("DCT/SWDevice");
			if (rootNode == null) return null;

			return this.ParseTargetInfoNode(rootNode);
		}



		/// <summary>
		/// Both version-info objects are filled in parallel because DriveModelType may appear after
		/// the version attributes in attribute order; the choice between them is made only after
		/// every attribute has been read.
		/// </summary>
		public TargetInfo ParseTargetInfoNode(XmlNode oNode)
		{
			TargetInfo myTargetInfo = new TargetInfo();
			LocalizedStrings myVersionInfoMicro = new LocalizedStrings();
			RestoreSettings myVersionInfoMondeo = new RestoreSettings();

			foreach (XmlAttribute oAttr in oNode.Attributes)
			{
				NodeNames NodeName;
				try
				{
					// Attributes whose names are not NodeNames members make Enum.Parse throw, and
					// those attributes are skipped, so unknown attributes never stop parsing.
					NodeName = (NodeNames)Enum.Parse(typeof(NodeNames), oAttr.Name);
				}
                catch (Exception)
				{
					continue;
				}

				switch (NodeName)
				{
					// DriveModelType and DeviceType must parse or the whole parse fails with an
					// exception, while DescriptionNumber, CustomerCode and SegmentLabel keep their
					// previous values when their text is not an integer.
					case NodeNames.DriveModelType:
						int iTmp;
						if (int.TryParse(oAttr.Value, out iTmp))
							myTargetInfo.DriveModelType = iTmp;
						else
							throw new Exception(oAttr.Value + " is not a valid Target Info");
						break;
					case NodeNames.DriveName:
						myTargetInfo.DriveName = oAttr.Value;
						break;
					case NodeNames.Brand:
						myTargetInfo.Brand = oAttr.Value;
						break;
					case NodeNames.DriveType:
						myTargetInfo.DriveType = oAttr.Value;
						break;
					case NodeNames.MCode:
						myTargetInfo.MCode = oAttr.Value;
						break;
					case NodeNames.DescriptionNumber:
						if (int.TryParse(oAttr.Value, out iTmp))
							myTargetInfo.DescriptionNumber = iTmp;
						break;
					case NodeNames.CustomerCode:
						if (int.TryParse(oAttr.Value, out iTmp))
							myTargetInfo.CustomerCode = iTmp;
						break;
					case NodeNames.SegmentLabel:
						if (int.TryParse(oAttr.Value, out iTmp))
							myTargetInfo.SegmentLabel = iTmp;
						break;
					case NodeNames.DeviceType:
						// The value must fit in 0..65535, so for example "70000" fails TryParse
						// and raises the exception below.
						ushort deviceType;
						if (ushort.TryParse(oAttr.Value, out deviceType))
							myTargetInfo.DeviceType = deviceType;
						else
							throw new Exception(oAttr.Value + " is not a valid Device Type");
						break;
					case NodeNames.ApplicationID:
						myVersionInfoMicro.DisplayName = oAttr.Value;
						myVersionInfoMondeo.DisplayName = oAttr.Value;
						break;
					case NodeNames.ApplicationRevision:
						myVersionInfoMicro.Caption = oAttr.Value;
						myVersionInfoMondeo.StringSetting05 = oAttr.Value;
						break;
					case NodeNames.SWPackageID:
						myVersionInfoMicro.Heading = oAttr.Value;
						myVersionInfoMondeo.StringSetting01 = oAttr.Value;
						break;
					case NodeNames.SWPackageVersion:
						myVersionInfoMicro.Footer = oAttr.Value;
						myVersionInfoMondeo.StringSetting02 = oAttr.Value;
						break;
					// These attributes overwrite the same Micro fields as SWPackageID and
					// SWPackageVersion, so whichever comes later on the node wins: SWPackageID="A"
					// followed by APISWID="B" leaves Heading as "B". The Mondeo object is not
					// affected.
					case NodeNames.APISWID:
						myVersionInfoMicro.Heading = oAttr.Value;
						break;
					case NodeNames.APISWVersion:
						myVersionInfoMicro.Footer = oAttr.Value;
						break;
					case NodeNames.IdentificationFile:
						// Invalid Base64 raises a FormatException that is not caught here.
						// Decoding twice gives each object its own array.
						myVersionInfoMicro.MicroAppId = Convert.FromBase64String(oAttr.Value);
						myVersionInfoMondeo.DefineVDB = Convert.FromBase64String(oAttr.Value);
						break;
				}
			}

			if (myTargetInfo.DriveModelType == TargetInfo.MONDEO_MODEL_TYPE)
			{
				myTargetInfo.VersionInfos = myVersionInfoMondeo;
			}
			else if (myTargetInfo.DriveModelType == TargetInfo.OTISLIFT_MODEL_TYPE)
			{
				// OtisLift drives get an empty default instance, so every version attribute that
				// was parsed is discarded.
				myTargetInfo.VersionInfos = new LocalizedStringsView();  // Give default empty instance
			}
			else
			{
				// Every other model type, including a node with no DriveModelType attribute (which
				// keeps whatever value TargetInfo starts with), receives the Micro values.
				myTargetInfo.VersionInfos = myVersionInfoMicro;
			}

			return myTargetInfo;
		}
	}
}
