using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Mboot;
using MbootLogic;
using VFC.CommInterfaces;

namespace App
{
    /// <summary>
    /// Choices of the Configure step and the HMI settings handed to the programming run.
    /// </summary>
    public class DomainOptions
    {
        /// <summary>Highest baud rate the route may be raised to; 0 leaves the bootloader's limit.</summary>
        public uint Setting1 { get; set; }

        /// <summary>Reply timeout of a bootloader command in ms; 0 leaves the default.</summary>
        public uint Setting2 { get; set; }

        /// <summary>Nonzero keeps the link alive between commands.</summary>
        public uint Setting3 { get; set; }

        public string SelectedName { get; set; } = string.Empty;
        public int SelectedIndex { get; set; }
        public string SelectedMode { get; set; } = string.Empty;
        public int StartIndex { get; set; }
    }

    /// <summary>
    /// Header values a filter list sets on the loaded project.
    /// </summary>
    public class ProjectSettings
    {
        public string XsdVersion { get; set; } = string.Empty;
        public int XsdSubVersion { get; set; }
        public uint Unsigned { get; set; }
        public string FileDateTime { get; set; } = string.Empty;
        public int ProtocolVersion { get; set; }
    }

    /// <summary>
    /// Progress of the programming run: the item being programmed (folder) and the file being
    /// sent.
    /// </summary>
    public class ProgressInfo
    {
        private readonly ProgramDomain m_domain;

        internal ProgressInfo(ProgramDomain domain)
        {
            m_domain = domain;
        }

        public string FolderText { get; internal set; } = string.Empty;
        public long FolderTotal { get; internal set; }
        public long FolderCount { get; internal set; }
        public bool FolderPending { get; internal set; }

        public string FileText
        {
            get { ISUTMbootLogic logic = m_domain.Logic; return logic == null ? string.Empty : logic.FileLoadStatus; }
        }

        public long FileTotal
        {
            get { ISUTMbootLogic logic = m_domain.Logic; return logic == null ? 0 : logic.FileStatusMax; }
        }

        public long FileCount
        {
            get { ISUTMbootLogic logic = m_domain.Logic; return logic == null ? 0 : logic.FileStatusNow; }
        }

        public bool FilePending
        {
            get { ISUTMbootLogic logic = m_domain.Logic; return logic != null && !logic.FileLoading; }
        }
    }

    /// <summary>
    /// A SUT project (.vcx) and its programming run. The project names the target and its
    /// connection, the bootloader route and one or more configurations, each a tree of items with
    /// the actions that program them:
    /// <code>
    /// &lt;Project Name="" Identifier="" Version=""&gt;
    ///   &lt;Connection Kind="Serial" Address="COM1" Parameter="115200"/&gt;
    ///   &lt;Bootloader Definitions="commands.xml" Route="0.1" Reset="" Loader="" LoaderPath="" LoaderAddress="" Key=""/&gt;
    ///   &lt;Configuration Name=""&gt;
    ///     &lt;Item Name="" Checked="true" Radio="false" Group="" Default="false" Parameterized="false"
    ///           ControlBits="" DisableBits="0" GroupEnableDisable="false" MultiDisableBits="false"&gt;
    ///       &lt;Action Name="SendFile" File="app.hex" Path="2:app" Key=""/&gt;
    ///     &lt;/Item&gt;
    ///   &lt;/Configuration&gt;
    /// &lt;/Project&gt;
    /// </code>
    /// Files are found relative to the project file. The run connects through SUTMbootLogic,
    /// executes the actions of every selected item in tree order and closes the route.
    /// </summary>
    public class ProgramDomain
    {
        private XmlDocument m_document;
        private string m_folder = string.Empty;
        private Thread m_thread;
        private ISUTMbootLogic m_logic;
        private bool m_debug;
        private volatile bool m_running;

        public ProgramDomain()
        {
            Options = new DomainOptions();
            Settings = new ProjectSettings();
            Progress = new ProgressInfo(this);
            Configurations = new List<string>();
            CurrentFile = string.Empty;
            CurrentStep = string.Empty;
            OverallStatus = string.Empty;
            ErrorMessage = string.Empty;
            PortFactory = CreatePort;
        }

        public DomainOptions Options { get; private set; }
        public ProjectSettings Settings { get; private set; }
        public ProgressInfo Progress { get; private set; }
        public TargetInfo Target { get; private set; }
        public List<string> Configurations { get; private set; }
        public string CurrentFile { get; private set; }
        public RuleSource Project { get; private set; }

        /// <summary>Opens the port the target is reached through.</summary>
        public Func<ConnectionInfo, ISerialPort> PortFactory { get; set; }

        public bool IsStarted { get; private set; }
        public bool IsRunning { get { return m_running; } }
        public bool IsBusy { get { return m_running; } }
        public bool Succeeded { get; private set; }
        public string ErrorMessage { get; private set; }
        public long TotalCount { get; private set; }
        public long ProcessedCount { get; private set; }
        public string CurrentStep { get; private set; }
        public string OverallStatus { get; private set; }

        internal ISUTMbootLogic Logic
        {
            get { return m_logic; }
        }

        /// <summary>
        /// Reads a project file; false (with the reason logged) when it cannot be read.
        /// </summary>
        public bool LoadFile(string fileName)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(fileName);
                XmlElement root = document.DocumentElement;
                if (root == null || root.Name != "Project")
                {
                    throw new Exception("Not a SUT project.");
                }
                TargetInfo target = new TargetInfo();
                target.Name = root.GetAttribute("Name");
                target.Identifier = root.GetAttribute("Identifier");
                target.Version = root.GetAttribute("Version");
                XmlElement connection = root["Connection"];
                if (connection != null)
                {
                    target.Connection.Kind = (ConnectionInfo.InterfaceKind)Enum.Parse(typeof(ConnectionInfo.InterfaceKind), connection.GetAttribute("Kind"), true);
                    target.Connection.Address = connection.GetAttribute("Address");
                    target.Connection.Parameter = connection.GetAttribute("Parameter");
                }
                List<string> configurations = new List<string>();
                foreach (XmlElement configuration in root.GetElementsByTagName("Configuration"))
                {
                    configurations.Add(configuration.GetAttribute("Name"));
                }
                m_document = document;
                m_folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
                Target = target;
                Configurations = configurations;
                CurrentFile = fileName;
                Project = null;
                return true;
            }
            catch (Exception e)
            {
                Dialogs.LogEvent(new ErrorInfo(Text.Translate("Cannot open project ") + fileName + ": " + Text.Sanitize(e.Message), ErrorInfo.Level.Error));
                return false;
            }
        }

        /// <summary>
        /// Builds the item tree of the chosen configuration: by name, else by index, else the
        /// first.
        /// </summary>
        public bool Run(bool debug, bool interactive)
        {
            m_debug = debug;
            if (m_document == null)
            {
                Dialogs.LogEvent(new ErrorInfo(Text.Translate("No project is open."), ErrorInfo.Level.Error));
                return false;
            }
            XmlNodeList configurations = m_document.DocumentElement.GetElementsByTagName("Configuration");
            XmlElement chosen = null;
            foreach (XmlElement configuration in configurations)
            {
                if (configuration.GetAttribute("Name") == Options.SelectedName)
                {
                    chosen = configuration;
                }
            }
            if (chosen == null && Options.SelectedIndex >= 0 && Options.SelectedIndex < configurations.Count)
            {
                chosen = (XmlElement)configurations[Options.SelectedIndex];
            }
            if (chosen == null)
            {
                Dialogs.LogEvent(new ErrorInfo(Text.Translate("The project has no configuration ") + Options.SelectedName, ErrorInfo.Level.Error));
                return false;
            }
            ItemNode root = new ItemNode();
            root.Name = chosen.GetAttribute("Name");
            ReadItems(chosen, root);
            Project = new RuleSource(root);
            return true;
        }

        private static void ReadItems(XmlElement element, ItemNode parent)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement item = child as XmlElement;
                if (item == null)
                {
                    continue;
                }
                if (item.Name == "Action")
                {
                    ProgramAction action = new ProgramAction();
                    action.Name = item.GetAttribute("Name");
                    action.File = item.GetAttribute("File");
                    action.Path = item.GetAttribute("Path");
                    action.Key = item.GetAttribute("Key");
                    parent.Actions.Add(action);
                }
                else if (item.Name == "Item")
                {
                    ItemNode node = new ItemNode();
                    node.Name = item.GetAttribute("Name");
                    node.IsRadioButton = Flag(item, "Radio");
                    node.Group = item.GetAttribute("Group");
                    node.IsDefault = Flag(item, "Default");
                    node.Flags = (Flag(item, "Checked") ? ItemFlags.Checked : ItemFlags.None) |
                                 (Flag(item, "Disabled") ? ItemFlags.Disabled : ItemFlags.None) |
                                 (Flag(item, "Hidden") ? ItemFlags.Hidden : ItemFlags.None);
                    node.IsParameterized = Flag(item, "Parameterized");
                    node.ControlBits = item.HasAttribute("ControlBits") ? item.GetAttribute("ControlBits") : null;
                    node.DisableBitCount = item.HasAttribute("DisableBits") ? int.Parse(item.GetAttribute("DisableBits"), CultureInfo.InvariantCulture) : 0;
                    node.IsGroupEnableDisable = Flag(item, "GroupEnableDisable");
                    node.IsParamMultiScanSegMultiDisableBits = Flag(item, "MultiDisableBits");
                    parent.Add(node);
                    ReadItems(item, node);
                }
            }
        }

        private static bool Flag(XmlElement element, string name)
        {
            return string.Equals(element.GetAttribute(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Marks the given items for programming, each as it is given (the items below it keep
        /// the selection the options tree or the filter list gave them), and starts the
        /// programming run.
        /// </summary>
        public void ApplyRules(List<ItemNode> rules)
        {
            if (m_running)
            {
                throw new InvalidOperationException("A programming run is in progress.");
            }
            foreach (ItemNode rule in rules)
            {
                rule.Selected = true;
            }
            Succeeded = false;
            ErrorMessage = string.Empty;
            ProcessedCount = 0;
            IsStarted = true;
            m_running = true;
            m_thread = new Thread(ProgramThread);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        private void ProgramThread()
        {
            MbootMain main = null;
            try
            {
                List<ItemNode> items = new List<ItemNode>();
                long total = 0;
                foreach (ItemNode node in Project.RootNode.Descendants())
                {
                    if (node.Selected && node.Actions.Count > 0)
                    {
                        items.Add(node);
                        total += node.Actions.Count;
                    }
                }
                TotalCount = total;

                XmlElement boot = m_document.DocumentElement["Bootloader"];
                if (boot == null)
                {
                    throw new Exception("The project names no bootloader.");
                }
                OverallStatus = Text.Translate("Connecting");
                main = new MbootMain(PortFactory(Target.Connection), FullPath(boot.GetAttribute("Definitions")));
                SUTMbootLogic logic = new SUTMbootLogic(main);
                logic.Debug = m_debug;
                logic.MbootDebugInfoEvent += delegate (object sender, string info)
                {
                    Dialogs.Report(new ErrorInfo(info, ErrorInfo.Level.Empty));
                };
                if (Options.Setting1 != 0)
                {
                    logic.MaxBaudrate = Options.Setting1;
                }
                if (Options.Setting2 != 0)
                {
                    logic.TimeoutInMs = Options.Setting2;
                }
                logic.KeepAlive = Options.Setting3 != 0;
                m_logic = logic;

                string loader = boot.GetAttribute("Loader");
                logic.Connect(loader == string.Empty ? null : File.ReadAllBytes(FullPath(loader)), boot.GetAttribute("Route"),
                    boot.GetAttribute("LoaderPath"), boot.GetAttribute("LoaderAddress"), boot.GetAttribute("Key"), boot.GetAttribute("Reset"));

                foreach (ItemNode item in items)
                {
                    CurrentStep = item.Name;
                    Progress.FolderText = item.Name;
                    Progress.FolderTotal = item.Actions.Count;
                    Progress.FolderCount = 0;
                    foreach (ProgramAction action in item.Actions)
                    {
                        OverallStatus = action.Name + " " + action.Path;
                        byte[] file = action.File == string.Empty ? null : File.ReadAllBytes(FullPath(action.File));
                        logic.ExecuteAction(action.Name, file, action.Path, action.Key);
                        Progress.FolderCount++;
                        ProcessedCount++;
                    }
                }
                logic.Close();
                OverallStatus = Text.Translate("Programming finished");
                Succeeded = true;
            }
            catch (Exception e)
            {
                Succeeded = false;
                ErrorMessage = e.Message;
                OverallStatus = Text.Translate("Programming failed");
                Dialogs.Report(new ErrorInfo(Text.Translate("Programming failed: ") + Text.Sanitize(e.Message), ErrorInfo.Level.Error));
            }
            finally
            {
                if (main != null)
                {
                    main.StopSession();
                }
                m_logic = null;
                m_running = false;
            }
        }

        private string FullPath(string file)
        {
            return Path.IsPathRooted(file) ? file : Path.Combine(m_folder, file);
        }

        private static ISerialPort CreatePort(ConnectionInfo connection)
        {
            if (connection.Kind != ConnectionInfo.InterfaceKind.Serial)
            {
                throw new Exception("The bootloader is reached over a serial port only.");
            }
            return new SystemSerialPort(connection.Address, int.Parse(connection.Parameter, CultureInfo.InvariantCulture));
        }

        /// <summary>Waits for the programming run to end.</summary>
        public void Finish()
        {
            Thread thread = m_thread;
            if (thread != null)
            {
                thread.Join();
            }
            m_thread = null;
        }

        /// <summary>Forgets the item tree and the selection, keeping the open project.</summary>
        public void Reset()
        {
            Finish();
            IsStarted = false;
            Project = null;
            TotalCount = 0;
            ProcessedCount = 0;
            CurrentStep = string.Empty;
            OverallStatus = string.Empty;
        }

        /// <summary>Back at the start: the open project is forgotten too.</summary>
        public void ResetScanner()
        {
            Reset();
            m_document = null;
            Target = null;
            CurrentFile = string.Empty;
            Configurations = new List<string>();
        }

        public void Close()
        {
            Finish();
        }
    }
}
