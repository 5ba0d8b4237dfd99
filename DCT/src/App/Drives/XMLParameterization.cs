namespace App.Drives
{
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Automation;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Xml;
	using DCT;	
	
	#region ValidationResultView (public)

	/// <summary>
	/// This class implements a Control that displays the filter settings of a result
	/// </summary>
	public partial class ValidationResultView : System.Windows.Controls.UserControl, IAutomationPeerProvider {

        private DriveComparisonView.FilterSettings filterSettings;

		#region Constructor
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="settings"></param>
        public ValidationResultView(DriveComparisonView.FilterSettings settings) {
            this.Name = "CPParameterControl";
            this.filterSettings = settings;

            // The name and settings are set before InitializeComponent so they are already in
            // place when the XAML is built. DataContext is assigned afterwards, so the bindings
            // resolve against the filter settings.
            InitializeComponent();

            this.DataContext = this.filterSettings;

            AutomationPeer ap = OnCreateAutomationPeer();
        }
				
		#endregion

        /// <summary>
        /// Gets the Header text
        /// </summary>
        public string HeaderText {
            // Looked up on every read, so the text follows the message catalog's current language.
            // The XAML binds to this through the element name, not through DataContext.
            get { return AppSettings.MessageCatalog.GetResourceText("STR_HEADER_PARAMETER"); }
        }

        /// <summary>
        /// Gets the Result Name text
        /// </summary>
        public string ResultNameText {
            get { return AppSettings.MessageCatalog.GetResourceText("STR_RESULT_NAME"); }
        }

        /// <summary>
        /// Gets the Filter State
        /// </summary>
        public string FilterStateText {
            get { return AppSettings.MessageCatalog.GetResourceText("STR_FILTER_STATE"); }
        }
        
        #region Userdefined Functions
        
        public AutomationPeer GetAutomationPeer() {
            return this.OnCreateAutomationPeer();
        }
        #endregion
    }
    #endregion
}
