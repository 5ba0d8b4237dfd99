using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace RendaNia.Branding
{
    /// <summary>
    /// Base of the brand documents: an XML file that holds the look of an application (windows,
    /// toolbars, functions, images and colour sets). The derived documents build the default
    /// elements into the lists and read the settings back from the file.
    /// </summary>
    public abstract class BrandDocument
    {
        /// <summary>
        /// Application the document belongs to; it is written to the root element and checked on
        /// reading.
        /// </summary>
        public enum BrandDocumentType
        {
            Live,
            Loader
        }

        #region Elements

        /// <summary>
        /// Named element with child elements.
        /// </summary>
        public class BrandDocumentElement
        {
            private string m_name;
            private List<BrandDocumentElement> m_children = new List<BrandDocumentElement>();

            public BrandDocumentElement(string name)
            {
                m_name = name;
            }

            public string Name
            {
                get { return m_name; }
            }

            public List<BrandDocumentElement> Children
            {
                get { return m_children; }
            }

            public void AddElement(BrandDocumentElement element)
            {
                m_children.Add(element);
            }
        }

        /// <summary>
        /// Name and value pair inside another element.
        /// </summary>
        public class Option : BrandDocumentElement
        {
            private string m_value;

            public Option(string name, string value) : base(name)
            {
                m_value = value;
            }

            public string Value
            {
                get { return m_value; }
            }
        }

        public class Window : BrandDocumentElement
        {
            public Window(string name) : base(name) { }
        }

        public class ToolBar : BrandDocumentElement
        {
            public ToolBar(string name) : base(name) { }
        }

        public class Function : BrandDocumentElement
        {
            public Function(string name) : base(name) { }
        }

        public class Image : BrandDocumentElement
        {
            public Image(string name) : base(name) { }
        }

        public class ColorSet : BrandDocumentElement
        {
            public ColorSet(string name) : base(name) { }
        }

        #endregion

        private const string m_rootNode = "brand";
        private const string m_typeAttribute = "type";
        private const string m_nameAttribute = "name";
        private const string m_valueAttribute = "value";
        private const string m_optionNode = "option";

        /// <summary>
        /// Folder of the application with a trailing separator; relative image locations are
        /// joined onto it.
        /// </summary>
        protected string m_baseDirectory;
        protected List<BrandDocumentElement> m_windows = new List<BrandDocumentElement>();
        protected List<BrandDocumentElement> m_toolbars = new List<BrandDocumentElement>();
        protected List<BrandDocumentElement> m_functions = new List<BrandDocumentElement>();
        protected List<BrandDocumentElement> m_images = new List<BrandDocumentElement>();
        protected List<BrandDocumentElement> m_colorsets = new List<BrandDocumentElement>();

        private string m_filePath;

        protected BrandDocument()
        {
            m_baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            m_filePath = Path.Combine(m_baseDirectory, "brand.xml");
        }

        /// <summary>
        /// File the document is written to and read from; brand.xml in the application folder
        /// unless set.
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
            set { m_filePath = value; }
        }

        /// <summary>
        /// Writes the elements in the lists to the file, below the root comment.
        /// </summary>
        protected void CreateNewBrandDocument(string rootComment)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            doc.AppendChild(doc.CreateComment(rootComment));

            XmlElement root = doc.CreateElement(m_rootNode);
            root.SetAttribute(m_typeAttribute, (this is SUTBrandDocument ? BrandDocumentType.Loader : BrandDocumentType.Live).ToString());
            doc.AppendChild(root);

            WriteElements(doc, root, "windows", "window", m_windows);
            WriteElements(doc, root, "toolbars", "toolbar", m_toolbars);
            WriteElements(doc, root, "functions", "function", m_functions);
            WriteElements(doc, root, "images", "image", m_images);
            WriteElements(doc, root, "colorsets", "colorset", m_colorsets);

            try
            {
                doc.Save(m_filePath);
            }
            catch (Exception e)
            {
                throw new Exception(EventDefinitionManager.GetDefinitionText("BRAND8").Replace("#FILE#", m_filePath) + " " + e.Message);
            }
        }

        private void WriteElements(XmlDocument doc, XmlElement root, string groupName, string elementName, List<BrandDocumentElement> elements)
        {
            XmlElement group = doc.CreateElement(groupName);
            root.AppendChild(group);
            foreach (BrandDocumentElement element in elements)
            {
                XmlElement node = doc.CreateElement(elementName);
                node.SetAttribute(m_nameAttribute, element.Name);
                foreach (BrandDocumentElement child in element.Children)
                {
                    XmlElement option = doc.CreateElement(m_optionNode);
                    option.SetAttribute(m_nameAttribute, child.Name);
                    option.SetAttribute(m_valueAttribute, ((Option)child).Value);
                    node.AppendChild(option);
                }
                group.AppendChild(node);
            }
        }

        /// <summary>
        /// Replaces the elements in the lists with those of the file. The file must belong to the
        /// given application.
        /// </summary>
        protected void ReadSettingsFromFile(BrandDocumentType type)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(m_filePath);
            }
            catch (Exception e)
            {
                throw new Exception(EventDefinitionManager.GetDefinitionText("BRAND9").Replace("#FILE#", m_filePath) + " " + e.Message);
            }

            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != m_rootNode || root.GetAttribute(m_typeAttribute) != type.ToString())
            {
                throw new Exception(EventDefinitionManager.GetDefinitionText("BRAND9").Replace("#FILE#", m_filePath));
            }

            ReadElements(root, "windows", "window", m_windows, "BRAND1");
            ReadElements(root, "toolbars", "toolbar", m_toolbars, "BRAND2");
            ReadElements(root, "functions", "function", m_functions, "BRAND3");
            ReadElements(root, "images", "image", m_images, "BRAND4");
            ReadElements(root, "colorsets", "colorset", m_colorsets, "BRAND5");
        }

        private void ReadElements(XmlElement root, string groupName, string elementName, List<BrandDocumentElement> elements, string errorID)
        {
            try
            {
                elements.Clear();
                XmlNode group = root.SelectSingleNode(groupName);
                if (group == null)
                {
                    return;
                }
                foreach (XmlNode node in group.SelectNodes(elementName))
                {
                    BrandDocumentElement element = CreateElement(elementName, node.Attributes[m_nameAttribute].Value);
                    foreach (XmlNode option in node.SelectNodes(m_optionNode))
                    {
                        element.AddElement(new Option(option.Attributes[m_nameAttribute].Value, option.Attributes[m_valueAttribute].Value));
                    }
                    elements.Add(element);
                }
            }
            catch (Exception e)
            {
                throw new Exception(EventDefinitionManager.GetDefinitionText(errorID) + " " + e.Message);
            }
        }

        private static BrandDocumentElement CreateElement(string elementName, string name)
        {
            switch (elementName)
            {
                case "window":
                    return new Window(name);
                case "toolbar":
                    return new ToolBar(name);
                case "function":
                    return new Function(name);
                case "image":
                    return new Image(name);
                default:
                    return new ColorSet(name);
            }
        }

        /// <summary>
        /// Gets the value of an option, e.g. ("window", "main", "width"). An element or option
        /// that does not exist gives an empty string.
        /// </summary>
        protected string GetOptionValue(string elementType, string elementName, string optionName)
        {
            List<BrandDocumentElement> elements = GetElements(elementType);
            if (elements != null)
            {
                foreach (BrandDocumentElement element in elements)
                {
                    if (element.Name.Equals(elementName))
                    {
                        foreach (BrandDocumentElement child in element.Children)
                        {
                            if (child.Name.Equals(optionName))
                            {
                                return ((Option)child).Value;
                            }
                        }
                        return string.Empty;
                    }
                }
            }
            return string.Empty;
        }

        private List<BrandDocumentElement> GetElements(string elementType)
        {
            switch (elementType)
            {
                case "window":
                    return m_windows;
                case "toolbar":
                    return m_toolbars;
                case "function":
                    return m_functions;
                case "image":
                    return m_images;
                case "colorset":
                    return m_colorsets;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Splits an image identifier into the arguments of GetOptionValue:
        /// WINDOW_MAIN_ICON gives ("window", "main", "icon"), FUNCTION_OPEN_FILE_ICON gives
        /// ("function", "open_file", "icon"), IMAGE_ERROR_ICON gives ("image", "error_icon", "")
        /// and any other name is taken whole as an image name ("image", "operating_start_icon", "").
        /// </summary>
        protected void ParseElementVariables(string identifier, ref string function, ref string arg1, ref string arg2)
        {
            string name = identifier.ToLower();
            int first = name.IndexOf('_');
            int last = name.LastIndexOf('_');
            string head = (first > 0) ? name.Substring(0, first) : name;

            if ((head == "window" || head == "function") && last > first)
            {
                function = head;
                arg1 = name.Substring(first + 1, last - first - 1);
                arg2 = name.Substring(last + 1);
            }
            else if (head == "image" && first > 0)
            {
                function = "image";
                arg1 = name.Substring(first + 1);
                arg2 = string.Empty;
            }
            else
            {
                function = "image";
                arg1 = name;
                arg2 = string.Empty;
            }
        }
    }
}
