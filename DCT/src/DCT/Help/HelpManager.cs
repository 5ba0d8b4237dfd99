/*
 * Maps each help page value to a topic path inside a compiled help file in the application's Help
 * folder, and opens that topic in the Windows Forms help viewer. The constructor fills the topic
 * table once. OpenPage looks up the topic through GetURL, shows it, and turns any failure into an
 * error event instead of throwing. UpdatePage opens a page only while AutomaticHelpUsed is true.
 * CanExecute lets callers check that the help file exists before offering help.
 */
using System;
using System.Windows;

namespace DCT.Help
{
    /// <summary>
    /// Help manager class.
    /// </summary>
    public class HelpManager
    {
              #region Enums

        /// <summary>
        /// Each value below LastIndex is an index into m_helpURLs, so a new page must be added
        /// before LastIndex and given a path in the constructor.
        /// </summary>
        public enum HelpPages
        {
            IntroPage,
            MainWindow,
            ParameterBrowser,
            PB_Toolbar,
            PB_ListView,
            PB_Treeview,
            UserSet,
            US_Toolbar,
            US_ListView,
            FaultDiagnostics,
            FD_Toolbar,
            Monitoring,
            Monitor_Toolbar,
            Monitor_TST,
            Monitor_TSV,
            Monitor_Settings,
            StatusBar,
            MainToolbar,
            OperatingToolbar,
            EventReporting,
            Customize,
            CommunicationSettings,
            Options,
            PrintPreview,
            Compare,
            LLP,
            /// <summary>
            /// LastIndex is not a page: it equals the number of pages (26), sizes the topic table
            /// and bounds the check in GetURL.
            /// </summary>
            LastIndex
        }

        #endregion

        #region Private attributes

        private string m_helpPath = AppDomain.CurrentDomain.BaseDirectory + "Help\\Help.chm";
        /// <summary>
        /// Starts as true, so UpdatePage opens pages until a caller sets AutomaticHelpUsed to
        /// false.
        /// </summary>
        private bool m_automaticHelpUsed = true;
        System.Windows.Forms.Form m_parentForm = new System.Windows.Forms.Form();

        /// <summary>
        /// One slot per page value; a slot left unset would hold null and be passed to the help
        /// viewer as the topic.
        /// </summary>
        string[] m_helpURLs = new string[(int)HelpPages.LastIndex];

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        public HelpManager()
        {
            m_parentForm.CreateControl();
            // Each path names a topic inside the compiled help file and is passed with
            // HelpNavigator.Topic; every page below LastIndex gets an entry here.
            m_helpURLs[(int)HelpPages.IntroPage] = @"/Introduction.html";

            m_helpURLs[(int)HelpPages.MainWindow] = @"/User_Interface/Windows/Main_Window/Main_Window.html";
            m_helpURLs[(int)HelpPages.ParameterBrowser] = @"/User_Interface/Windows/Parameter_Browser/Parameter_browser.html";
            m_helpURLs[(int)HelpPages.PB_ListView] = @"/User_Interface/Windows/Parameter_Browser/Listview.html";
            m_helpURLs[(int)HelpPages.PB_Toolbar] = @"/User_Interface/Windows/Parameter_Browser/Toolbar.html";
            m_helpURLs[(int)HelpPages.PB_Treeview] = @"/User_Interface/Windows/Parameter_Browser/Treeview.html";
            m_helpURLs[(int)HelpPages.UserSet] = @"/User_Interface/Windows/User_Set/User_set.html";
            m_helpURLs[(int)HelpPages.US_Toolbar] = @"/User_Interface/Windows/User_Set/Toolbar.html";
            m_helpURLs[(int)HelpPages.US_ListView] = @"/User_Interface/Windows/User_Set/Listview.html";
            m_helpURLs[(int)HelpPages.FaultDiagnostics] = @"/User_Interface/Windows/Fault_diagnostics/Fault_diagnostics.html";
            m_helpURLs[(int)HelpPages.FD_Toolbar] = @"/User_Interface/Windows/Fault_diagnostics/Toolbar.html";
            m_helpURLs[(int)HelpPages.Monitoring] = @"/User_Interface/Windows/Monitoring/Monitoring.html";
            m_helpURLs[(int)HelpPages.Monitor_Toolbar] = @"/User_Interface/Windows/Monitoring/Toolbar.html";
            m_helpURLs[(int)HelpPages.Monitor_TST] = @"/User_Interface/Windows/Monitoring/Trend_signal_table.html";
            m_helpURLs[(int)HelpPages.Monitor_TSV] = @"/User_Interface/Windows/Monitoring/Trend_signal_view.html";
            m_helpURLs[(int)HelpPages.Monitor_Settings] = @"/User_Interface/Windows/Monitoring/Settings.html";
            m_helpURLs[(int)HelpPages.StatusBar] = @"/User_Interface/Windows/Main_Window/Statusbar.html";
            m_helpURLs[(int)HelpPages.MainToolbar] = @"/User_Interface/Toolbars/Main_toolbar.html";
            m_helpURLs[(int)HelpPages.OperatingToolbar] = @"/User_Interface/Toolbars/Operating_toolbar.html";
            m_helpURLs[(int)HelpPages.EventReporting] = @"/User_Interface/Windows/Event_storage.html";
            m_helpURLs[(int)HelpPages.Customize] = @"/User_Interface/Windows/Customize.html";
            m_helpURLs[(int)HelpPages.CommunicationSettings] = @"/User_Interface/Windows/Communication_Settings.html";
            m_helpURLs[(int)HelpPages.Options] = @"/User_Interface/Windows/Options.html";
            m_helpURLs[(int)HelpPages.PrintPreview] = @"/User_Interface/Windows/Print_preview.html";
            m_helpURLs[(int)HelpPages.Compare] = @"/User_Interface/Windows/Compare/Compare.html";
            // LLP has no topic of its own and shares the introduction topic with IntroPage.
            m_helpURLs[(int)HelpPages.LLP] = @"/Introduction.html";

        }

        /// <summary>
        /// Opens a help page using windows own help system.
        /// </summary>
        /// <param name="page">Page to show</param>
        public void OpenPage(HelpPages page)
        {
            // Any exception here, including the invalid-index one from GetURL, is reported as an
            // error event, so OpenPage does not throw to its caller.
            try
            {
                // Here workaround is used because Help.ShowHelp does not block other process
                Application.Current.Deactivated += new EventHandler(Current_Deactivated);
                // Current_Deactivated is attached only while this call runs, so the main window is
                // brought back to the front whenever the application loses activation during it.
                System.Windows.Forms.Help.ShowHelp(new System.Windows.Forms.Control(), m_helpPath, System.Windows.Forms.HelpNavigator.Topic, GetURL(page));
                Application.Current.Deactivated -= new EventHandler(Current_Deactivated);
            }
            catch (Exception ex)
            {
                // The event text is the definition text for the HELP1 key followed by the
                // formatted exception message.
                RendaNia.EventReporting.EventStorage.AddEvent(new RendaNia.EventReporting.DCTEvent(RendaNia.EventDefinitionManager.GetDefinitionText("HELP1")+ RendaNia.EventDefinitionManager.FormatException(ex.Message), RendaNia.EventReporting.DCTEvent.EventType.Error));
            }
        }
        // Work around solution to overcome problem, help window using ShowDialog is not blocking rest of the application
        void Current_Deactivated(object sender, EventArgs e)
        {
            // Activate main window
            App.Current.MainWindow.Activate();
        }
        /// <summary>
        /// Updates the help page.
        /// </summary>
        /// <param name="page">Page to show</param>
        public void UpdatePage(HelpPages page)
        {
            // When automatic help is off this does nothing, unlike OpenPage, which always tries to
            // open the page.
            if (this.AutomaticHelpUsed)
            {
                OpenPage(page);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the url, which relates to help page.
        /// </summary>
        /// <param name="page">Help page</param>
        /// <returns>URL to page</returns>
        private string GetURL(HelpPages page)
        {
            // Rejects values outside 0 to LastIndex - 1, which an enum can hold after a cast; for
            // example, (HelpPages)30 fails here because 30 >= 26, and so does LastIndex itself.
            if (Convert.ToInt32(page) < 0 || Convert.ToInt32(page) >= Convert.ToInt32(HelpPages.LastIndex ))
            {
                throw new Exception("Invalid Help page index!");
            }
            return m_helpURLs[(int)page];
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets if help can be executed.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                // Checked on every read, so the result follows the help file being added or
                // removed while the program runs.
                return System.IO.File.Exists(m_helpPath);
            }
        }

        /// <summary>
        /// Gets or sets if automatic help is used.
        /// </summary>
        public bool AutomaticHelpUsed
        {
            get { return m_automaticHelpUsed; }
            set { m_automaticHelpUsed = value; }
        }

        #endregion
    }
}
