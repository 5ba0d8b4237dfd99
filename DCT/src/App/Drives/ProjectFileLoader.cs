namespace App.Drives
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Xml;

    #region XMLParsing (public)

    /// <summary>
    /// This Class creates the main lists for the parameterization
    /// </summary>
    public class ProjectFileLoader {

        /// <summary>
        /// The Filename
        /// </summary>
        private string xmlFileName;

        /// <summary>
        /// Tha last error messages
        /// </summary>
        private string xmlErrorMessage;
        
        #region Constructors
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="xmlFile">XML Filename</param>
        public ProjectFileLoader(string xmlFile) {
            this.xmlFileName = xmlFile;
        }

        #endregion

        /// <summary>
        /// Gets or Sets the Error Message String
        /// </summary>
        public string ErrorMessage {
            get {
                return this.xmlErrorMessage;
            }
            set {
                this.xmlErrorMessage = value;
            }
        }

        #region Userdefined Functions

        /// <summary>
        /// Creates the project document from a XML file.
        /// </summary>
        /// <returns>On Success - Returns the project document</returns>
        public ProjectDocument Load() {

            // Returns null with an error message instead of throwing when there is nothing to
            // read. Callers must check for null.
            if (string.IsNullOrEmpty(this.xmlFileName) || !File.Exists(this.xmlFileName)) {
                this.ErrorMessage = "XML FileName is empty or not existing!";
                return null;
            }

            ProjectDocument projectParams = new ProjectDocument();

            try {
                XmlDocument doc = new XmlDocument();
                // Clearing the resolver keeps the loader from fetching any external DTD or entity
                // the file refers to, so a project file is read only from its own content.
                doc.XmlResolver = null;

                doc.Load(this.xmlFileName);

                XmlNode root = doc.DocumentElement;

                // The document element must be named exactly "root", with case significant.
                if (root == null || root.Name != "root") {
                    this.ErrorMessage = "Rootelement is not existing!";
                    return null;
                }

                // The loop casts every child of root to XmlElement, so a comment or processing
                // instruction at this level throws InvalidCastException, which the catch below
                // reports. Unknown element names are ignored, and a repeated section is parsed
                // again, overwriting the scalar values or appending to the lists.
                foreach (XmlElement subElem in root.ChildNodes) {
                    switch (subElem.Name) {
                        case ("projectparams"): {
                            this.ParseProjectParameters(subElem, projectParams);
                            break;
                        }
                        case ("loginparams"): {
                            this.ParseLoginRelatedVariables(subElem, projectParams);
                            break;
                        }
                        case ("subsystems"): {
                            this.ParseSubsystems(subElem, projectParams);
                            break;
                        }
                        default: {
                            // Any element name not matched above is compared against a pooled
                            // string, and only that match is read as the environment section.
                            if (subElem.Name == StringPool.ReadString(44074)) {
                                this.ParseEnvironmentParameters(subElem, projectParams);
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception e) {
                this.ErrorMessage = string.Format("FEHLER: {0}", e.Message);
                return null;
            }
            return projectParams;
        }

        /// <summary>
        /// Inizializing the project parameter data
        /// </summary>
        /// <param name="subElem"></param>
        /// <param name="projectParams"></param>
        private void ParseProjectParameters(XmlElement subElem, ProjectDocument projectParams) {
            projectParams.DocumentInfoVersion = this.GetXMLAttributeValue(subElem, "VersionInfo");
        }

        /// <summary>
        /// Inizializing the login related data
        /// </summary>
        /// <param name="subElem"></param>
        /// <param name="projectParams"></param>
        private void ParseLoginRelatedVariables(XmlElement subElem, ProjectDocument projectParams) {
            projectParams.ConformanceClass = this.GetXMLAttributeValue(subElem, "Name");

            // GetElementsByTagName searches all descendants, not just direct children, so nested
            // netoption elements are collected too. The list stays null when there is none.
            foreach (XmlElement option in subElem.GetElementsByTagName("netoption")) {

                if (projectParams.OptionalFeatures == null) {
                    projectParams.OptionalFeatures = new List<string>();
                }

                string netOption = this.GetXMLAttributeValue(option, "Name");
                if (netOption != null) {
                    projectParams.OptionalFeatures.Add(netOption);
                }
            }
        }

        /// <summary>
        /// Inizializing the language, connection and path data
        /// </summary>
        /// <param name="subElem"></param>
        /// <param name="projectParams"></param>
        private void ParseEnvironmentParameters(XmlElement subElem, ProjectDocument projectParams) {
            projectParams.CurrentLanguage = this.GetXMLAttributeValue(subElem, "CurrLang");
            projectParams.SelectedEntryPoint = this.GetXMLAttributeValue(subElem, "SelEntryPoint");
            projectParams.CommServerProgID = this.GetXMLAttributeValue(subElem, "CommServerProgID");
            projectParams.ProjectRelatedPath = this.GetXMLAttributeValue(subElem, "ProjectRelatedPath");

            projectParams.PlcID = this.GetXMLAttributeValue(subElem, "PlcID");
            projectParams.PlcName = this.GetXMLAttributeValue(subElem, "PlcName");
            projectParams.SchemaPath = this.GetXMLAttributeValue(subElem, "StationSchemaPath");
            projectParams.DisplayNameES = this.GetXMLAttributeValue(subElem, "DisplayNameES");
        }

        /// <summary>
        /// Inizializing the subsystem data
        /// </summary>
        /// <param name="subElem"></param>
        /// <param name="projectParams"></param>
        private void ParseSubsystems(XmlElement subElem, ProjectDocument projectParams) {
            // SubsystemList stays null when the section has no subsystem element. Callers must
            // check for null rather than for an empty list.
            foreach (XmlElement subsystemElem in subElem.GetElementsByTagName("subsystem")) {
                if (projectParams.SubsystemList == null) {
                    projectParams.SubsystemList = new List<Subsystem>();
                }
                projectParams.SubsystemList.Add(this.ParseSubsystem(subsystemElem));
            }
        }

        /// <summary>
        /// Inizializing the subsystem parameter data
        /// </summary>
        /// <param name="subElem"></param>
        private Subsystem ParseSubsystem(XmlElement subElem) {
            Subsystem sParams = new Subsystem();
            sParams.Id = this.GetXMLAttributeValue(subElem, "idSs");
            sParams.Name = this.GetXMLAttributeValue(subElem, "Name");
            sParams.BusCategory = this.GetXMLAttributeValue(subElem, "buscategory");

            // This also matches device elements at any depth below the subsystem. DeviceList stays
            // null when no device is present.
            foreach (XmlElement device in subElem.GetElementsByTagName("device")) {
                if (sParams.DeviceList == null) {
                    sParams.DeviceList = new List<Device>();
                }
                sParams.DeviceList.Add(this.ParseDevice(device));
            }

            return sParams;
        }

        /// <summary>
        /// Inizializing the device data
        /// </summary>
        /// <param name="subElem"></param>
        private Device ParseDevice(XmlElement subElem) {
            Device dParams = new Device();
            dParams.Name = this.GetXMLAttributeValue(subElem, "Name");

            // A missing or empty attribute leaves the default true. Any other text goes to
            // TryParse, which writes false on failure, so "True"/"false" parse case-insensitively
            // while "yes" or "1" end up false.
            bool isSelected = true;
            string isSel = this.GetXMLAttributeValue(subElem, "isSelected");
            if (!string.IsNullOrEmpty(isSel)) {
                Boolean.TryParse(isSel, out isSelected);
            }

            dParams.IsSelected = isSelected;
            dParams.DeviceReference = this.GetXMLAttributeValue(subElem, "RefDevice");
            dParams.DeviceCommReference = this.GetXMLAttributeValue(subElem, "RefDeviceComm");
            // The first child must be an element, otherwise the cast throws and the whole load
            // fails. Parameters are taken from all descendants of that first child only, and the
            // list is null when the device has no children.
            dParams.ParameterList = this.ParseParameters((XmlElement)subElem.FirstChild);
            // The module list is never null; it is empty when the device has no module elements.
            dParams.ModuleList = this.ParseModuleList(subElem, false);

            return dParams;
        }

        /// <summary>
        /// Inizializing the parameter data
        /// </summary>
        /// <param name="subElem"></param>
        private List<ProjectParameter> ParseParameters(XmlElement subElem) {
            if (subElem == null) {
                return null;
            }

            List<ProjectParameter> pData = new List<ProjectParameter>();

            foreach (XmlElement parameterElem in subElem.GetElementsByTagName("parameter")) {
                // Name or Value is passed as null when the attribute is absent.
                pData.Add(new ProjectParameter(this.GetXMLAttributeValue(parameterElem, "Name"), this.GetXMLAttributeValue(parameterElem, "Value")));
            }

            return pData;
        }

        /// <summary>
        /// Inizializing the module list
        /// </summary>
        /// <param name="subElem"></param>
        /// <param name="isSubModule"></param>
        private List<Module> ParseModuleList(XmlElement subElem, bool isSubModule) {
            List<Module> mData = new List<Module>();

            // The descendant search means a device picks up every module below it. A module picks
            // up every submodule below it, and submodules are never searched further, so nesting
            // stops at one level.
            foreach (XmlElement moduleElem in subElem.GetElementsByTagName(isSubModule ? "submodule" : "module")) {
                //Create new Module
                Module module = new Module();
                module.IsSubModule = isSubModule;
                module.Name = this.GetXMLAttributeValue(moduleElem, "Name");

                // Same rule as for devices: absent means selected, unparsable text means not
                // selected.
                bool isSelected = true;
                string isSel = this.GetXMLAttributeValue(moduleElem, "isSelected");
                if (!string.IsNullOrEmpty(isSel)) {
                    Boolean.TryParse(isSel, out isSelected);
                }

                module.IsSelected = isSelected;
                // Submodules refer to their type through RefSubModule and modules through
                // RefModule, so the attribute name follows the flag.
                module.ModuleReference = this.GetXMLAttributeValue(moduleElem, isSubModule ? "RefSubModule" : "RefModule");
                // As with devices, the first child must be an element and holds the parameter
                // elements.
                module.ParameterList = this.ParseParameters((XmlElement)moduleElem.FirstChild);

                if (!isSubModule) {
                    module.SubModuleList = ParseModuleList(moduleElem, true);
                }

                mData.Add(module);
            }


            return mData;
        }

        /// <summary>
        /// Gets the Value of the XML Element Attribute
        /// </summary>
        /// <param name="subElem">XML Sub Element</param>
        /// <param name="attribName">Name of the Attribute</param>
        /// <returns></returns>
        private string GetXMLAttributeValue(XmlElement subElem, string attribName) {
            // Returns null for an absent attribute and an empty string for one present but empty.
            // Callers rely on that difference, for example when filtering netoption names.
            if (subElem.HasAttribute(attribName)) {
                return subElem.Attributes[attribName].Value;
            }
            return null;
        }

        #endregion
    }
	
	#endregion
}
