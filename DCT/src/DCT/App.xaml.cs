/*
 * Starts the WPF application, loads its settings and branding, and shows reported events as
 * message boxes. App_Startup runs in a fixed order. It reads the arguments, picks a brand file,
 * loads options, and then loads brand resources. Next it applies the brand values to the options,
 * sets up the language, help and HMI debug flags, and queues the command-line runner. Static
 * fields hold the option, language and help managers, the argument list and the options file path,
 * and static properties expose them to the rest of the program. On exit, temporary files are
 * deleted and the options and session are saved.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Xml;

using DCT.Settings;
using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;
using Cryptography;
using DCT.Help;

namespace DCT
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Private attributes

        /// <summary>
        /// Lets EventStorage_ReportEvent queue ReportEvent on the UI dispatcher when an event is
        /// raised on another thread.
        /// </summary>
        private delegate void ReportEventDelegate(DCTEvent report);

        // Name of the file that contains all brand resources in plain text
        private const string m_decryptedBrandFilename = "appconf.xaml";

        // Name of the file that contains all brand resources encrypted
        private const string m_encryptedBrandFilename = "appconf.bin";

        // Filename of the currently used brand file.
        private string m_CurrentBrandFile = string.Empty;

        // Option file
        private static string m_optionFileName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\#VENDOR#\#PRODUCT#\options.xml";

        // Option manager
        private static OptionManager m_optionManager = new OptionManager();

        // Language manager
        private static LanguageManager m_languageManager = new LanguageManager();

        // Help manager
        private static HelpManager m_helpManager = new HelpManager();

        // Command-line parameters
        private static List<string> m_parameters = new List<string>();

        // Splash screen
        public SplashScreen Splash { get; private set; }

        /// <summary>
        /// Starts true and is set to false by LoadBrandResources as soon as an existing brand file
        /// is found. While it is false, the -NEWBRAND argument is ignored.
        /// </summary>
        private bool m_allowEmptyBrand = true;
        /// <summary>
        /// Defaults to true. ApplyBrandOptions overwrites it only when the LoadingToolVisibility
        /// resource parses as a bool. It is read through EnableLoadingTool.
        /// </summary>
        private bool m_enableLoadingTool = true;

        #endregion

        #region Initialization

        /// <summary>
        /// Declares what actions are to be taken at application's startup.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Create temporary file list
            TemporaryFiles = new List<String>();

            // Check for command line parameters
            for (int i = 0; i != e.Args.Length; i++)
            {
                // The comparison ignores case. The process prints and exits with code 0 before the
                // splash screen, options or brand resources are touched.
                if (e.Args[i].ToLower().Equals("version"))
                {
                    System.Console.WriteLine(GetProductName() + " version: " + GetVersion());
                    System.Environment.Exit(0);
                }
                // Every other argument is kept as typed. The flag properties below match it later
                // without regard to case.
                m_parameters.Add(e.Args[i]);
            }

            // Show splash screen
            if (!Silent)
            {
                // Silent scans Parameters, so this check relies on the loop above having filled
                // the list. Passing false to Show means the splash does not close by itself.
                Splash = new SplashScreen("splash.png");  // Logo header
                Splash.Show(false);
            }

            // If both brand files exist in the base directory, the encrypted one wins. An empty
            // name makes LoadBrandResources load only the built-in dictionaries.
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_encryptedBrandFilename)))
            {
                m_CurrentBrandFile = m_encryptedBrandFilename;
            }
            else if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_decryptedBrandFilename)))
            {
                m_CurrentBrandFile = m_decryptedBrandFilename;
            }
            else
            {
                m_CurrentBrandFile = string.Empty;
            }

            // Initialize the event definition list
            EventDefinitionManager.InitDefaultDefinitions();
            // From here on, every event reported through EventStorage ends up in ReportEvent as a
            // message box.
            EventStorage.ReportEvent += new ReportNowEvent(EventStorage_ReportEvent);

            // Apply brand name to the options file name
            if (GetCompanyName() != String.Empty)
            {
                // A placeholder is replaced only when the assembly attribute is non-empty. With a
                // company set and no product, the path keeps the literal #PRODUCT# folder.
                m_optionFileName = m_optionFileName.Replace("#VENDOR#", GetCompanyName());
            }
            if (GetProductName() != String.Empty)
            {
                m_optionFileName = m_optionFileName.Replace("#PRODUCT#", GetProductName());
            }

            // Load the options and brand data
            ShutdownMode sMode = Application.Current.ShutdownMode;
            // The caught exception covers the whole sequence. A failure part way leaves the later
            // Apply steps undone, and startup continues.
            try
            {
                // With explicit shutdown, closing a window shown during loading, such as an error
                // dialog, cannot end the application before the main window exists.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // LoadOptions returning false means no stored options were read. Only in that case
                // does ApplyCustomOptions seed the defaults from the brand.
                bool useDefaultOptions = !m_optionManager.LoadOptions(m_optionFileName);
                // Brand resources must be merged before the Apply methods below, which read
                // Resources. Options must already be loaded, because the plain-text brand check
                // reads the stored creation date.
                LoadBrandResources();
                ApplySupportedDrives();
                ApplyFixedIDIndexPairs();
                if (useDefaultOptions)
                {
                    ApplyCustomOptions();
                }
                // Unlike ApplyCustomOptions, this runs on every start, so these brand values
                // replace whatever the user saved.
                ApplyBrandOptions();
                // A missing version is filled from the appVersion resource, which can come from
                // the defaults or the brand file.
                if (m_optionManager.Options.VersionOptions.Version == null)
                {
                    // The version option is created if the version is not found
                    m_optionManager.Options.VersionOptions.Version = (string)Application.Current.Resources["appVersion"];
                }
                Application.Current.ShutdownMode = sMode;
            }
            catch (Exception exc)
            {
                // The shutdown mode is restored before reporting, so the error dialog runs under
                // the normal mode.
                Application.Current.ShutdownMode = sMode;
                EventStorage.AddAndReport(new DCTEvent("Failed to load options and brand settings. " + exc.Message, DCTEvent.EventType.Error));
            }

            if (!Silent)
            {
                // Silent runs do not start a session.
                DCTSession.StartNewSession();
            }

            //Initialize RENLATOR/VCX support
            GalbeVan.VCX_RENLATOR.PackageManager.RENLATORLocation = Path.Combine(GetApplicationDataLocation(), "RENLATOR");
            // The VCX folder comes from options, so this must follow option loading.
            GalbeVan.VCX_RENLATOR.PackageManager.VCXLocation = Options.ParameterAndValueOptions.VCXFolderPath;
            // Requires the file version attribute to be a parseable version string.
            GalbeVan.VCX_RENLATOR.PackageManager.Version = new Version(GetVersion());

            // Before initializing language, check if we are generating a new brand (empty) template 
            if (m_allowEmptyBrand)
            {
                // Example: "-newbrand out" (any case) writes out\appconf.xaml and saves the
                // options, including the creation date set for it. The process then exits with
                // code 0 before the language loads. The argument is ignored if nothing follows it.
                for (int i = 0; i < Parameters.Count; i++)
                {
                    if (Parameters[i].ToUpper().Equals("-NEWBRAND") && (Parameters.Count > (i + 1)))
                    {
                        string outputPath = Parameters[i + 1];
                        OutputEmptyBrandFile(outputPath);
                        SaveOptions();
                        Environment.Exit(0);
                    }
                }
            }

            try
            {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // Runs under explicit shutdown for the same reason as option loading.
                m_languageManager.Initialize();
                Application.Current.ShutdownMode = sMode;
            }
            catch (Exception exc)
            {
                // ShutdownMode is restored from sMode before the error is reported.
                Application.Current.ShutdownMode = sMode;
                EventStorage.AddAndReport(new DCTEvent("Failed to initialize language file. " + exc.Message, DCTEvent.EventType.Error));
            }
            // Must follow option loading, since it reads the AutomaticHelp option.
            Help.AutomaticHelpUsed = Options.AppOptions.AutomaticHelp;
            // "hmidebug" traces the HMI traffic of the drive connections and of the HMI server.
            DriveCommunication.HMIDebug = HMIDebug;
            Welvovia.RemoteHMI.SimpleFormatter.s_DebugSocketMsgs = HMIDebug;
            // The command-line commands run once the main window is up.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => global::App.Drives.CommandLine.Run(Parameters)));
        }

        /// <summary>
        /// Runs in this order: temporary files are removed, then options are written to the
        /// resolved file path, then the session is saved.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            DeleteTemporaryFiles();
            m_optionManager.SaveOptions(m_optionFileName);
            DCTSession.SaveCurrentSession();
        }

        /// <summary>
        /// Events can be raised off the UI thread. In that case they are queued on the dispatcher
        /// at Normal priority, and this call returns without waiting.
        /// </summary>
        private void EventStorage_ReportEvent(DCTEvent report)
        {
            if (this.Dispatcher.CheckAccess())
            {
                ReportEvent(report);
            }
            else
            {
                Dispatcher.BeginInvoke(
                        DispatcherPriority.Normal,
                        new ReportEventDelegate(ReportEvent),
                        report);
            }
        }

        /// <summary>
        /// The icon and the title text key are set before the switch, so any event type not listed
        /// shows as an error titled with MAIN22.
        /// </summary>
        private void ReportEvent(DCTEvent report)
        {
            System.Windows.MessageBoxImage image = System.Windows.MessageBoxImage.Error;
            string title = RendaNia.EventDefinitionManager.GetDefinitionText("MAIN22");

            switch (report.Type)
            {
                case RendaNia.EventReporting.DCTEvent.EventType.Error:
                    image = System.Windows.MessageBoxImage.Error;
                    title = RendaNia.EventDefinitionManager.GetDefinitionText("MAIN22");
                    break;

                case RendaNia.EventReporting.DCTEvent.EventType.Info:
                    image = System.Windows.MessageBoxImage.Information;
                    title = RendaNia.EventDefinitionManager.GetDefinitionText("MAIN24");
                    break;

                case RendaNia.EventReporting.DCTEvent.EventType.Warning:
                    image = System.Windows.MessageBoxImage.Warning;
                    title = RendaNia.EventDefinitionManager.GetDefinitionText("MAIN23");
                    break;

            }
            // The owner is MainWindow, which may still be unset when an error is reported during
            // startup.
            RendaNia.UIComponents.CustomMessageBox.Show(this.MainWindow, report.Message, title, System.Windows.MessageBoxButton.OK, image);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Outputs an empty brand file (default options)
        /// </summary>
        /// <param name="outputPath">Output file path</param>
        private void OutputEmptyBrandFile(string outputPath)
        {
            // The written file is always named appconf.xaml, whatever folder is given.
            string filepath = Path.Combine(outputPath, m_decryptedBrandFilename);
            try
            {
                // Load default resources
                Stream sourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DCT.DefaultResources.xaml");

                // If the embedded resource is missing, nothing is written and no error is
                // reported.
                if (sourceStream != null)
                {
                    // Create output file and write resources to it
                    using (FileStream outputStream = File.Create(filepath))
                    {
                        // Copies the whole embedded default dictionary byte for byte.
                        byte[] data = new byte[sourceStream.Length];
                        sourceStream.Read(data, 0, (int)sourceStream.Length);
                        outputStream.Write(data, 0, (int)sourceStream.Length);

                        // The creation date is set only once, when none is stored. It starts the
                        // trial period checked in LoadBrandResources, and it is stored after
                        // passing through Rot39.Encode.
                        if (m_optionManager.Options.AppOptions.BrandFileCreationDate == null)
                        {
                            m_optionManager.Options.AppOptions.BrandFileCreationDate = Rot39.Encode(DateTime.Now.ToString());
                        }

                    }
                    sourceStream.Close();
                }
            }
            catch (IOException exc)
            {
                // Only IOException is caught here. The BRAND8 text gets the target path in place
                // of #FILE#.
                EventStorage.AddAndReport(new DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("BRAND8").Replace("#FILE#", filepath) + RendaNia.EventDefinitionManager.FormatException(exc.Message), DCTEvent.EventType.Error));
            }
        }

        /// <summary>
        /// Load brand resources from file if brand file is found
        /// </summary>
        private void LoadBrandResources()
        {
            // Dictionaries are merged in this order: defaults, LLP templates, brand, control
            // styles. For a key defined in several of them, a later merged dictionary takes
            // precedence over an earlier one, so the brand overrides the defaults.
            try
            {
                // Remove all former resources
                Resources.Clear();

                // Load default resources
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DCT.DefaultResources.xaml");
                ResourceDictionary defaultDict = (ResourceDictionary)XamlReader.Load(stream);
                Resources.MergedDictionaries.Add(defaultDict);

                // Load local resources
                List<Uri> uriList = new List<Uri>();
                uriList.Add(new Uri("LLP/Templates/LLPFunctionBlock.xaml", UriKind.Relative));
                uriList.Add(new Uri("LLP/Templates/LLPInputBlock.xaml", UriKind.Relative));
                uriList.Add(new Uri("LLP/Templates/LLPSignalBlock.xaml", UriKind.Relative));
                uriList.Add(new Uri("LLP/Templates/LLPCurrentValueBlock.xaml", UriKind.Relative));
                uriList.Add(new Uri("LLP/Templates/LLPInputLineBlock.xaml", UriKind.Relative));
                foreach (Uri uri in uriList)
                {
                    ResourceDictionary dict = new ResourceDictionary();
                    dict.Source = uri;
                    Resources.MergedDictionaries.Add(dict);
                }
                #region resource loading


                // The inner handler reports a brand failure but lets the control styles below
                // still load.
                try
                {

                    // Merge brand resource dictionary to resources if found
                    XmlReader read;

                    // Path.Combine returns the name unchanged when it is already absolute, so a
                    // full path set by ReloadBrandResources is checked as given.
                    if (!m_CurrentBrandFile.Equals(string.Empty) && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_CurrentBrandFile)))
                    {
                        // Once a brand file is present, App_Startup no longer honours -NEWBRAND.
                        m_allowEmptyBrand = false;

                        read = null;

                        // The match uses Contains, so any name that includes appconf.xaml,
                        // including an imported path, takes the plain-text branch.
                        if (m_CurrentBrandFile.Contains(m_decryptedBrandFilename))
                        {
                            // A plain-text brand needs a stored creation date. One is written only
                            // by OutputEmptyBrandFile, so without it the brand is refused.
                            if (m_optionManager.Options.AppOptions.BrandFileCreationDate == null)
                            {
                                throw new Exception("Decrypted brand file found but trial date missing from options.");
                            }

                            if (m_optionManager.Options.AppOptions.BrandFileCreationDate.Equals(string.Empty))
                            {
                                throw new Exception("Decrypted brand file found but trial date missing from options.");
                            }

                            DateTime now = DateTime.Now;
                            DateTime loadTime;
                            // The stored value goes through the same Rot39.Encode call used when
                            // it was written, and is then parsed. A value that does not parse
                            // gives TRIALBRANDING1.
                            if (!DateTime.TryParse(Rot39.Encode(m_optionManager.Options.AppOptions.BrandFileCreationDate), out loadTime))
                            {
                                throw new Exception(EventDefinitionManager.GetDefinitionText("TRIALBRANDING1"));
                            }

                            // A creation date later than the current time gives TRIALBRANDING2.
                            if (DateTime.Compare(now, loadTime) < 0)
                            {
                                throw new Exception(EventDefinitionManager.GetDefinitionText("TRIALBRANDING2"));
                            }

                            TimeSpan time = now - loadTime;

                            // Only whole days count. An age of 59 days and 23 hours gives Days =
                            // 59 and loads; 60 days or more is refused with TRIALBRANDING3.
                            if (time.Days >= 60)
                            {
                                throw new Exception(EventDefinitionManager.GetDefinitionText("TRIALBRANDING3"));
                            }

                            read = XmlReader.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_CurrentBrandFile));
                        }
                        else if (m_CurrentBrandFile.Contains(m_encryptedBrandFilename))
                        {
                            // Decrypt the encrypted brand input file
                            string password = "BRAND_FILE_PASSWORD_PLACEHOLDER";
                            // The key passes through Rot39.Encode before it reaches
                            // CryptographyManager.
                            CryptographyManager cr = new CryptographyManager(Rot39.Encode(password));
                            read = XmlReader.Create(cr.DecryptFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_CurrentBrandFile)));
                            cr.Close();
                        }
                        else
                        {
                            // Unknown file
                            throw new Exception(m_CurrentBrandFile + " is not valid brand file name.");
                        }
                        // If the root element is not a ResourceDictionary, the cast throws, and
                        // the inner handler reports it as BRAND9.
                        ResourceDictionary brandDict = (ResourceDictionary)XamlReader.Load(read);
                        Resources.MergedDictionaries.Add(brandDict);
                    }
                }
                catch (Exception exc)
                {
                    EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("BRAND9").Replace("#FILE#", m_CurrentBrandFile) + EventDefinitionManager.FormatException(exc.Message), DCTEvent.EventType.Error));
                }

                // Load control style resources
                Stream styleStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DCT.ControlResources.xaml");
                ResourceDictionary styleDict = (ResourceDictionary)XamlReader.Load(styleStream);
                Resources.MergedDictionaries.Add(styleDict);
                #endregion
            }
            catch (Exception exc)
            {
                // Covers failures in the default, LLP template or control style dictionaries. It
                // uses the same BRAND9 message, naming the brand file.
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("BRAND9").Replace("#FILE#", m_CurrentBrandFile) + EventDefinitionManager.FormatException(exc.Message), DCTEvent.EventType.Error));
            }
        }

        /// <summary>
        /// If device list resources were found, put them to the DeviceList
        /// </summary>
        private void ApplySupportedDrives()
        {
            // Add supported drives to device list if found (from brand file)
            Array drives = (Array)Resources["SupportedDevices"];
            // The lookup searches the merged dictionaries and gives null when the key is absent.
            // An element that is not a DeviceIdentification throws, and the handler in App_Startup
            // reports it.
            if (drives != null)
            {
                // Entries are appended to the existing list without checking for duplicates.
                foreach (DeviceScan.DeviceIdentification dev in drives)
                {
                    // Add to device list
                    DeviceScan.DeviceList.SupportedDevices.Add(dev);
                }
            }
        }

        /// <summary>
        /// Copies the FixedIDIndexPairTable1 and FixedIDIndexPairTable2 resources into table keys 1
        /// and 2. A missing resource leaves that table key untouched.
        /// </summary>
        private void ApplyFixedIDIndexPairs()
        {
            List<FixedIDIndexPair> list = null;

            // Fixed ID/Index pairs (table 1)
            Array IDs = (Array)Resources["FixedIDIndexPairTable1"];
            if (IDs != null)
            {
                list = new List<FixedIDIndexPair>();
                foreach (FixedIDIndexPair value in IDs)
                {
                    list.Add(value);
                }
                FixedIDIndexPairDictionary.Tables.Add(1, list);
            }

            // Fixed ID/Index pairs (table 2)
            IDs = (Array)Resources["FixedIDIndexPairTable2"];
            if (IDs != null)
            {
                list = new List<FixedIDIndexPair>();
                foreach (FixedIDIndexPair value in IDs)
                {
                    list.Add(value);
                }
                FixedIDIndexPairDictionary.Tables.Add(2, list);
            }
        }

        /// <summary>
        /// Check for predefined column order parameter and change the tool setting if found
        /// </summary>
        private void ApplyCustomOptions()
        {
            // Seeds options from brand resources, only when no stored options were loaded. A value
            // that fails to parse is skipped silently, keeping the option's current value.
            object res = null;

            // Parameter table column order
            res = Resources["TableColumnOrder"];
            int tmp;
            if (res != null && int.TryParse(res.ToString(), out tmp))
            {
                m_optionManager.Options.ParameterAndValueOptions.SetTableColumnOrder(tmp);
            }

            // Whole parameter tree structure should be loaded
            res = Resources["LoadWholeParameterTreeStructure"];
            bool tmpBool;
            if (res != null && bool.TryParse(res.ToString(), out tmpBool))
            {
                m_optionManager.Options.ParameterAndValueOptions.LoadWholeParameterTreeStructure = tmpBool;
            }

            // The language is taken as text, with no check.
            res = Resources["Language"];
            if (res != null)
            {
                m_optionManager.Options.AppOptions.Language = res.ToString();
            }

            // Show (and possibly) enable index column
            res = Resources["IndexColumnActive"];
            bool tmpBool3;
            if (res != null && bool.TryParse(res.ToString(), out tmpBool3))
            {
                m_optionManager.Options.ParameterAndValueOptions.SetIndexActiveValue(tmpBool3);
            }
        }

        /// <summary>
        /// Runs on every start. The bool and ushort values that fail to parse are skipped. For
        /// example, a MaxSessionAmount of 70000 exceeds the ushort range and is ignored.
        /// </summary>
        private void ApplyBrandOptions()
        {
            // Load user for user options value when starting the tool
            object res = null;

            // Show index column
            res = Resources["IndexColumnVisible"];
            bool tmpBool2;
            if (res != null && bool.TryParse(res.ToString(), out tmpBool2))
            {
                m_optionManager.Options.ParameterAndValueOptions.SetIndexVisibleValue(tmpBool2);
            }

            // Show RUN state
            res = Resources["RUNStateLoadingEnabled"];
            bool tmpBool;
            if (res != null && bool.TryParse(res.ToString(), out tmpBool))
            {
                m_optionManager.Options.ParameterAndValueOptions.RUNStateLoadingEnabled = tmpBool;
            }

            // Maximum amount of stored sessions
            res = Resources["MaxSessionAmount"];
            ushort tmpByte;
            if (res != null && ushort.TryParse(res.ToString(), out tmpByte))
            {
                RendaNia.SessionLogger.SessionLogger.MaxSessionAmount = tmpByte;
            }

            // Show check for updates
            res = Resources["CheckForUpdatesVisibility"];
            if (res != null)
            {
                // Enum.Parse is case-sensitive here. "Collapsed" works, but an unknown name such
                // as "hidden" throws, skipping LoadingToolVisibility and landing in the handler in
                // App_Startup.
                m_optionManager.Options.AppOptions.CheckForUpdatesVisibility = (Visibility)Enum.Parse(typeof(Visibility), res.ToString() );
            }

            // Loading tool availability
            res = Resources["LoadingToolVisibility"];
            bool tmpBool4;
            if (res != null && bool.TryParse(res.ToString(), out tmpBool4))
            {
                m_enableLoadingTool = tmpBool4;
            }
        }
        /// <summary>
        /// Reload brand resources (only called when import is used)
        /// </summary>
        /// <param name="brandFile">Filename of imported brand file</param>
        public void ReloadBrandResources(string brandFile)
        {
            // An empty name keeps the current brand file. Only the resources are reloaded; the
            // Apply methods are not called again.
            if (brandFile.Length != 0)
            {
                m_CurrentBrandFile = brandFile;
            }
            LoadBrandResources();
        }

        /// <summary>
        /// Delete all temporary files
        /// </summary>
        private void DeleteTemporaryFiles()
        {
            //Delete all temporary files in the temporary list in the application.
            foreach (string tFile in TemporaryFiles)
            {
                // Delete the temporary files
                try
                {
                    // A failure on one file is ignored so the remaining files are still attempted.
                    File.Delete(tFile);
                }
                catch (Exception) { }
            }
            // The files registered by the other parts (print previews, opened archives).
            try
            {
                TempFileManager.DeleteTempFiles();
            }
            catch (Exception exc)
            {
                // This failure is logged with AddEvent rather than AddAndReport as elsewhere.
                EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("MAIN4") + EventDefinitionManager.FormatException(exc.Message), DCTEvent.EventType.Error));
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the application data folder location path
        /// </summary>
        /// <returns>Application data location path</returns>
        public static string GetApplicationDataLocation()
        {
            // Same folder layout as the options file, with a trailing separator. The RENLATOR folder is
            // placed under it.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\#VENDOR#\#PRODUCT#\";

            // Uses the same placeholder rule as the options file path. An empty attribute leaves
            // its placeholder folder in the path.
            if (GetCompanyName() != String.Empty)
            {
                path = path.Replace("#VENDOR#", GetCompanyName());
            }
            if (GetProductName() != String.Empty)
            {
                path = path.Replace("#PRODUCT#", GetProductName());
            }

            // The returned path ends with a separator.
            return path;
        }

        /// <summary>
        /// Get command-line parameters
        /// </summary>
        public static List<string> Parameters
        {
            get
            {
                // Returns the shared list itself, so changes made by callers are seen by every
                // flag property.
                return m_parameters;
            }
        }

        /// <summary>
        /// Get current settings
        /// </summary>
        public static Options Options
        {
            get
            {
                return m_optionManager.Options;
            }
        }

        /// <summary>
        /// Get language manager
        /// </summary>
        public static LanguageManager Language
        {
            get
            {
                return m_languageManager;
            }
        }

        public static HelpManager Help
        {
            get
            {
                return m_helpManager;
            }
        }

        /// <summary>
        /// Save the current settings
        /// </summary>
        public void SaveOptions()
        {
            m_optionManager.SaveOptions(m_optionFileName);
        }

        /// <summary>
        /// Load the current settings
        /// </summary>
        public void LoadOptions()
        {
            m_optionManager.LoadOptions(m_optionFileName);
        }

        public bool Debug
        {
            get
            {
                // True when logging is enabled in options or any argument equals DEBUG, ignoring
                // case.
                if (Options.DebugOptions.LogActive)
                {
                    return true;
                }
                foreach (String param in Parameters)
                {
                    if (param.ToUpper().Equals("DEBUG"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool HMIDebug
        {
            get
            {
                // True only when an argument equals HMIDEBUG, ignoring case. It is read in
                // App_Startup after language initialization.
                foreach (String param in Parameters)
                {
                    if (param.ToUpper().Equals("HMIDEBUG"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool Force
        {
            get
            {
                // True when logging is enabled in options or any argument equals FORCE, ignoring
                // case.
                if (Options.DebugOptions.LogActive)
                {
                    return true;
                }
                foreach (String param in Parameters)
                {
                    if (param.ToUpper().Equals("FORCE"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool EnableDatalogger
        {
            get
            {
                // True only when an argument equals DATALOGGER, ignoring case.
                foreach (String param in Parameters)
                {
                    if (param.ToUpper().Equals("DATALOGGER"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool EnableLLP
        {
            get
            {
                // True only when an argument equals LLP, ignoring case.
                foreach (String param in Parameters)
                {
                    if (param.ToUpper().Equals("LLP"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool Silent
        {
            get
            {
                // True only when an argument equals SILENT, ignoring case. It is checked first in
                // App_Startup, right after the arguments are collected.
                foreach (String param in Parameters)
                {
                    if (param.ToUpper().Equals("SILENT"))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool EnableLoadingTool
        {
            get
            {
                return m_enableLoadingTool;
            }
        }

        public static string OptionsFilepath
        {
            get
            {
                // Holds the raw template until App_Startup replaces the placeholders.
                return m_optionFileName;
            }
        }

        public string GetCustomLanguage()
        {
            object res = null;

            // Language defined in the brand resources
            res = Resources["Language"];
            // Returns the Language resource as text, or an empty string when no merged dictionary
            // defines it.
            if (res != null)
            {
                return res.ToString();
            }
            else
            {
                return "";
            }
        }
        #endregion

        /// <summary>
        /// List of temporary files to be deleted once program exits
        /// </summary>
        public static List<String> TemporaryFiles
        {
            // Stays null until App_Startup assigns a new list, so files can only be registered
            // after startup begins.
            get;
            set;
        }

        #region assembly attribute accessors

        public static string GetCompanyName()
        {
            // Reads the first AssemblyCompanyAttribute of the entry assembly, or returns an empty
            // string when there is none.
            Assembly assembly = Assembly.GetEntryAssembly();
            string aCompany = string.Empty;

            // Get assembly company information attribute
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                AssemblyCompanyAttribute ca = attributes[0] as AssemblyCompanyAttribute;
                if (ca != null)
                    aCompany = ca.Company;
            }
            return aCompany;
        }

        public static string GetProductName()
        {
            // Reads the product attribute the same way. The result names the options folder and
            // appears in the version output.
            Assembly assembly = Assembly.GetEntryAssembly();
            string aProduct = string.Empty;

            // Get assembly product information attribute
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                AssemblyProductAttribute pa = attributes[0] as AssemblyProductAttribute;
                if (pa != null)
                    aProduct = pa.Product;
            }
            return aProduct;
        }

        public static string GetCopyright()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            string aCopyright = string.Empty;

            // Get assembly copyright information attribute
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                AssemblyCopyrightAttribute ca = attributes[0] as AssemblyCopyrightAttribute;
                if (ca != null)
                    aCopyright = ca.Copyright;
            }
            return aCopyright;
        }

        public static string GetVersion()
        {
            // This reads the file version attribute, not the assembly version. It feeds the
            // "version" output and PackageManager.Version.
            Assembly assembly = Assembly.GetEntryAssembly();
            string aVersion = string.Empty;

            // Get assembly file version attribute
            object[] attributes = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);
            if (attributes != null && attributes.Length > 0)
            {
                AssemblyFileVersionAttribute pa = attributes[0] as AssemblyFileVersionAttribute;
                if (pa != null)
                    aVersion = pa.Version;
            }
            return aVersion;
        }

        #endregion
    }
}
