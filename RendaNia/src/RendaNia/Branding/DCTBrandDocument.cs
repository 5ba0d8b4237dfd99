/*
 * Builds and queries an in-memory branding structure that describes the application's look: window
 * sizes, icons and fonts, two toolbars, the functions their buttons invoke, image file locations
 * and named color gradients. CreateNewBrandDocument fills the base class's window, toolbar,
 * function, image and color set lists with defaults and then passes the root comment to the base
 * overload. ReadSettingsFromBrandDocument instead reads the live document through the base class.
 * The entries refer to each other by name: a toolbar's "function" option names a function, a
 * function's or window's "icon" option names an image, and an image's "location" option holds a
 * file path. The query methods follow these links with GetOptionValue, turning enum members into
 * lowercase element and option names, and treat an empty result as an unset value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RendaNia.EventReporting;

namespace RendaNia.Branding
{
  /// <summary>
  /// DCT specific brand document
  /// </summary>
  public class DCTBrandDocument : BrandDocument
  {
    /// <summary>
    /// Image types
    /// </summary>
    public enum Images
    {
      /// <summary>
      /// UNDEFINED is the first member, so it is the enum's default value. GetImageType returns it
      /// when no member name contains the requested text. An empty name also lands here, because
      /// "UNDEFINED" contains the empty string and is checked first.
      /// </summary>
      UNDEFINED,
      /// <summary>
      /// GetImage(Images) does not look these names up directly. It derives a category, an element
      /// name and an option name from the member's name through ParseElementVariables, so renaming
      /// a member changes which branding entry is read.
      /// </summary>
      WINDOW_MAIN_ICON,
      WINDOW_MAIN_LOGO,
      WINDOW_ABOUT_ICON,
      WINDOW_EVENT_ICON,
      WINDOW_CUSTOMIZE_ICON,
      FUNCTION_OPERATING_TOOLBAR_ICON,
      FUNCTION_NEW_PARAMETER_FILE_ICON,
      FUNCTION_OPEN_FILE_ICON,
      FUNCTION_UNDO_ICON,
      FUNCTION_PRINT_PREVIEW_ICON,
      FUNCTION_SAVE_FILE_ICON,
      FUNCTION_OPTIONS_ICON,
      FUNCTION_HELP_ICON,
      FUNCTION_HELP_CONTEXT_ICON,
      FUNCTION_EXIT_ICON,
      OPERATING_START_ICON,
      /// <summary>
      /// Member order matters to GetImageType, which returns the first name containing the searched
      /// text. "stop_icon" becomes "STOP_ICON", which OPERATING_STOP_ICON contains, so this member
      /// wins over OPERATING_COAST_STOP_ICON and IMAGE_STOP_ICON further down.
      /// </summary>
      OPERATING_STOP_ICON,
      OPERATING_RESET_ICON,
      OPERATING_COAST_STOP_ICON,
      IMAGE_ERROR_ICON,
      IMAGE_WARNING_ICON,
      IMAGE_MESSAGE_ICON,
      IMAGE_LAUNCH_SOFTWARE_UPDATE_TOOL_ICON,
      IMAGE_DETACH_ATTACH_ICON,
      IMAGE_BIG_DETACH_ATTACH_ICON,
      IMAGE_CLEAR_ICON,
      IMAGE_CLEAR_HISTORY_ICON,
      IMAGE_SEARCH_ICON,
      IMAGE_PLAY_ICON,
      IMAGE_PAUSE_ICON,
      IMAGE_STOP_ICON,
      IMAGE_PARAMETER_BROWSER_ICON,
      IMAGE_FAULT_DIAGNOSTICS_ICON,
      IMAGE_COMPARE_ICON,
      IMAGE_USER_SET_ICON,
      IMAGE_PB_GO_ONLINE_ICON,
      IMAGE_PB_GO_OFFLINE_ICON,
      IMAGE_PB_UPLOAD_TREE_ICON,
      IMAGE_PB_DOWNLOAD_ALL_ICON,
      IMAGE_PB_DOWNLOAD_SELECTED_ICON,
      IMAGE_PB_UPLOAD_ALL_ICON,
      IMAGE_PB_UPLOAD_SELECTED_ICON,
      IMAGE_PB_UPLOAD_VALUES_ICON,
      IMAGE_PB_SHOW_PARAMETERS_AND_VALUES_ICON,
      IMAGE_PB_SHOW_PARAMETERS_ICON,
      IMAGE_PB_SHOW_VALUES_ICON,
      IMAGE_FD_ALL_FAULTS_ICON,
      IMAGE_FD_ACTIVE_FAULTS_ICON,
      IMAGE_FD_FAULT_HISTORY_ICON,
			IMAGE_MONITORING_SETTINGS_ICON,
			IMAGE_MONITORING_AUTOSCROLL_ICON,
			IMAGE_MONITORING_COMMON_Y_ICON,
			IMAGE_MONITORING_VERTICAL_RULERS_ICON,
			IMAGE_MONITORING_HORIZONTAL_RULERS_ICON,
			IMAGE_MONITORING_CENTER_RULERS_ICON,
			IMAGE_MONITORING_RULER_ZOOM_ICON,
			IMAGE_MONITORING_LASSO_ZOOM_ICON,
			IMAGE_MONITORING_RESET_ZOOM_ICON,
			IMAGE_MONITORING_SNAPSHOT_ICON,
      /// <summary>
      /// The spelling RIGTH matches the image names "load_all_to_rigth" and "load_sel_to_rigth"
      /// built in BuildImages. GetImageType's uppercase substring search finds these members only
      /// while both spellings agree.
      /// </summary>
      IMAGE_LOAD_ALL_TO_RIGTH,
      IMAGE_LOAD_ALL_TO_LEFT,
      IMAGE_LOAD_SEL_TO_RIGTH,
      IMAGE_LOAD_SEL_TO_LEFT,
    }
    /// <summary>
    /// Toolbar types
    /// </summary>
    public enum ToolBarTypes
    {
      /// <summary>
      /// GetToolBar lowercases these names and compares them with the toolbar names, so MAIN finds
      /// the toolbar built as "main" and OPERATING finds the one built as "operating".
      /// </summary>
      MAIN,
      OPERATING
    }

    /// <summary>
    /// Window types
    /// </summary>
    public enum Windows
    {
      /// <summary>
      /// SetWindowStyle and GetWindowSetting use the lowercased member name as the window element
      /// name. PRINT_PREVIEW becomes "print_preview" and COMMUNICATION_SETTINGS becomes
      /// "communication_settings", matching the names given in the Build...Window methods. No
      /// window is built for UNDEFINED.
      /// </summary>
      UNDEFINED,
      MAIN,
      ABOUT,
      EVENT,
      CUSTOMIZE,
      OPTIONS,
      PRINT_PREVIEW,
      MONITOR_SETTINGS,
      COMMUNICATION_SETTINGS,
      COMMUNICATION_DIAGNOSTICS,
      OPERATING_TOOLBAR,
      MONITORING,
      PARAMETER_BROWSER,
      FAULT_DIAGNOSTICS,
      USER_SET,
			COMPARE
    }

    /// <summary>
    /// Window settings
    /// </summary>
    public enum WindowSettings
    {
      /// <summary>
      /// GetWindowSetting lowercases these to option names, so STARTMAXIMIZED reads
      /// "startmaximized". The built windows define only icon, title, logo, width, height,
      /// startmaximized and font options, and only the main window has title and logo entries.
      /// </summary>
      TITLE,
      WIDTH,
      HEIGHT,
      STARTMAXIMIZED,
      TEXT,
      FONT
    }

    /// <summary>
    /// Possible toolbar item visibility options
    /// </summary>
    public enum ToolbarItemVisibility
    {
      /// <summary>
      /// ShowToolBarItem maps a function's "show" option onto VISIBLE, ALWAYS_VISIBLE or HIDDEN and
      /// never returns UNDEFINED.
      /// </summary>
      UNDEFINED,
      VISIBLE,
      ALWAYS_VISIBLE,
      HIDDEN
    }

    /// <summary>
    /// Built-in comments in the brand document
    /// </summary>
    private const string m_rootComment = "This file contains definitions for custom look & feel of the application.";

    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public DCTBrandDocument() { }
    #endregion

    /// <summary>
    /// Creates the brand document list structures
    /// </summary>
    /// <exception cref="Exception">Throws an exception when the brand document structure
    /// could not be created</exception>
    private void BuildBrandDocument() {
      // The five lists are filled in this fixed order. A failure in one step skips the remaining
      // steps, and the lists filled before it keep their entries.
      try {
        BuildWindows();
        BuildToolBars();
        BuildFunctions();
        BuildImages();
        BuildColorSets();
      }
      catch (Exception e) {
        // Each layer wraps the inner message, so a failing window yields a chain such as "Failed
        // to create new brand document. Reason: Failed to build new brand document structure.
        // Reason: Failed to build DCT windows. Reason: ...". The original exception type and stack
        // trace are dropped at each step.
        throw new Exception("Failed to build new brand document structure. Reason: " + e.Message);
      }
    }

		/// <summary>
		/// Creates the window part of the brand document
		/// </summary>
		/// <exception cref="Exception">Throws an exception when the window definitions could not be added.</exception>
		private void BuildWindows() {
			// Windows are appended in the same order as the Windows enum, one per member except
			// UNDEFINED. The query methods address them by their names through GetOptionValue, not
			// by position.
			try {
				m_windows.Add((BrandDocumentElement) BuildMainWindow());
				m_windows.Add((BrandDocumentElement) BuildAboutWindow());
				m_windows.Add((BrandDocumentElement) BuildEventWindow());
				m_windows.Add((BrandDocumentElement) BuildCustomizeWindow());
				m_windows.Add((BrandDocumentElement) BuildOptionsWindow());
				m_windows.Add((BrandDocumentElement) BuildPrintPreviewWindow());
				m_windows.Add((BrandDocumentElement) BuildMonitorSettingsWindow());
				m_windows.Add((BrandDocumentElement) BuildCommunicationSettingsWindow());
				m_windows.Add((BrandDocumentElement) BuildCommunicationDiagnosticsWindow());
				m_windows.Add((BrandDocumentElement) BuildOperatingToolbarWindow());
				m_windows.Add((BrandDocumentElement) BuildMonitoringWindow());
				m_windows.Add((BrandDocumentElement) BuildParameterBrowserWindow());
				m_windows.Add((BrandDocumentElement) BuildFaultDiagnosticsWindow());
    		m_windows.Add((BrandDocumentElement)BuildUserSetWindow());
				m_windows.Add((BrandDocumentElement)BuildCompareWindow());
			}
			catch (Exception e) {
				throw new Exception("Failed to build DCT windows. Reason: " + e.Message);
			}
		}

  	#region Build Windows

		/// <summary>
		/// Builds the main software window
		/// </summary>
		/// <returns>Default main window structure</returns>
		private Window BuildMainWindow() {
			Window window = null;
			Option option = null;
			// The main window is the only one given a title, a logo and the full size set. Its
			// "icon" and "logo" values are image names resolved through the "location" option of
			// the matching image entry; for example, "application_icon" leads to Images\logo.ico
			// under m_baseDirectory.
			window = new Window("main");
			option = new Option("icon", "application_icon");
			window.AddElement(option);
			// SetWindowStyle does not read the title option. This empty value is reachable only
			// through GetWindowSetting(Windows.MAIN, WindowSettings.TITLE).
			option = new Option("title", string.Empty);
			window.AddElement(option);
			option = new Option("logo", "application_logo");
			window.AddElement(option);
			// Sizes are stored as strings and parsed with double.TryParse in SetWindowStyle, so
			// "1024" becomes a width of 1024 device-independent units. A non-numeric value here
			// would make SetWindowStyle throw.
			option = new Option("width", "1024");
			window.AddElement(option);
			option = new Option("height", "768");
			window.AddElement(option);
			// "0" leaves the window state untouched when SetWindowStyle applies it; only "1"
			// maximizes the window.
			option = new Option("startmaximized", "0");
			window.AddElement(option);
			// SetWindowStyle converts the stored name into a FontFamily with FontFamilyConverter
			// when the style is applied.
			option = new Option("font", "Arial Unicode MS");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the about window
		/// </summary>
		/// <returns>Default about window structure</returns>
		private Window BuildAboutWindow() {
			Window window = null;
			Option option = null;
			window = new Window("about");
			option = new Option("icon", "application_icon");
			window.AddElement(option);
			// SetWindowStyle parses the width and height into 480 and 350. This window shares the
			// "application_icon" image with the main and event windows.
			option = new Option("width", "480");
			window.AddElement(option);
			option = new Option("height", "350");
			window.AddElement(option);
			option = new Option("startmaximized", "0");
			window.AddElement(option);
			option = new Option("font", "Times New Roman");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the event window
		/// </summary>
		/// <returns>Default event window structure</returns>
		private Window BuildEventWindow() {
			Window window = null;
			Option option = null;
			window = new Window("event");
			option = new Option("icon", "application_icon");
			window.AddElement(option);
			option = new Option("width", "640");
			window.AddElement(option);
			option = new Option("height", "480");
			window.AddElement(option);
			option = new Option("startmaximized", "0");
			window.AddElement(option);
			option = new Option("font", "Times New Roman");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the customize window
		/// </summary>
		/// <returns>Default customize window structure</returns>
		private Window BuildCustomizeWindow() {
			Window window = null;
			Option option = null;
			window = new Window("customize");
			// From here on most windows carry only an icon option. The other steps of
			// SetWindowStyle change a window only when their option value is non-empty.
			option = new Option("icon", "customize_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the options window
		/// </summary>
		/// <returns>Default option window structure</returns>
		private Window BuildOptionsWindow() {
			Window window = null;
			Option option = null;
			window = new Window("options");
			option = new Option("icon", "options_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the print preview window
		/// </summary>
		/// <returns>Default print preview window structure</returns>
		private Window BuildPrintPreviewWindow() {
			Window window = null;
			Option option = null;
			window = new Window("print_preview");
			option = new Option("icon", "print_preview_icon");
			window.AddElement(option);
			// The print preview window gets a state flag but no size, so its width and height are
			// not changed by SetWindowStyle.
			option = new Option("startmaximized", "0");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the monitor settings window
		/// </summary>
		/// <returns>Default monitor settings window structure</returns>
		private Window BuildMonitorSettingsWindow() {
			Window window = null;
			Option option = null;
			window = new Window("monitor_settings");
			option = new Option("icon", "monitoring_settings_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the communication settings window
		/// </summary>
		/// <returns>Default communications settings window structure</returns>
		private Window BuildCommunicationSettingsWindow() {
			Window window = null;
			Option option = null;
			window = new Window("communication_settings");
			// The communication settings window reuses the "customize_icon" image, so it shows the
			// same Images\customize.png file as the customize window.
			option = new Option("icon", "customize_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the communication diagnostics window
		/// </summary>
		/// <returns>Default communications diagnostics window structure</returns>
		private Window BuildCommunicationDiagnosticsWindow() {
			Window window = null;
			Option option = null;
			window = new Window("communication_diagnostics");
			option = new Option("icon", "communication_diagnostics_icon");
			window.AddElement(option);
			return window;
		}

    /// <summary>
    /// Builds the operating toolbar window
    /// </summary>
    /// <returns>Default operating toolbar window structure</returns>
    private Window BuildOperatingToolbarWindow()
    {
      Window window = null;
      Option option = null;
      // "operating_toolbar" matches Windows.OPERATING_TOOLBAR once lowercased. Its icon image is
      // also used by the operating_toolbar function.
      window = new Window("operating_toolbar");
      option = new Option("icon", "operating_toolbar_icon");
      window.AddElement(option);
      return window;
    }

		/// <summary>
		/// Builds the monitoring window
		/// </summary>
		/// <returns>Default monitoring window structure</returns>
    private Window BuildMonitoringWindow() {
			Window window = null;
			Option option = null;
			window = new Window("monitoring");
			option = new Option("icon", "monitoring_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the compare window
		/// </summary>
		/// <returns>Default compare window structure</returns>
		private Window BuildCompareWindow() {
			Window window = null;
			Option option = null;
			window = new Window("compare");
			// The "compare_icon" image key resolves to the file Images\compare_view.png in
			// BuildImages, so the key and the file name differ.
			option = new Option("icon", "compare_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the parameter browser window
		/// </summary>
		/// <returns>Default parameter browser window structure</returns>
    private Window BuildParameterBrowserWindow() {
			Window window = null;
			Option option = null;
			window = new Window("parameter_browser");
			option = new Option("icon", "parameter_browser_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the fault diagnostics window
		/// </summary>
		/// <returns>Default fault diagnostics window structure</returns>
    private Window BuildFaultDiagnosticsWindow() {
			Window window = null;
			Option option = null;
			window = new Window("fault_diagnostics");
			option = new Option("icon", "fault_diagnostics_icon");
			window.AddElement(option);
			return window;
		}

		/// <summary>
		/// Builds the user set window
		/// </summary>
		/// <returns>Default user set window structure</returns>
    private Window BuildUserSetWindow() {
			Window window = null;
			Option option = null;
			window = new Window("user_set");
			option = new Option("icon", "user_set_icon");
			window.AddElement(option);
			return window;
		}

    #endregion // Build Windows

    /// <summary>
    /// Build toolbars
    /// </summary>
    private void BuildToolBars()
    {
      // BuildToolBars has no try/catch of its own, so an exception here reaches BuildBrandDocument
      // without a toolbar-specific message.
      ToolBar tb = null;
      Option o = null;

      // Every toolbar item is an option named "function" whose value is a function name.
      // GetFunctionElement, GetToolBarItemTooltip, GetMenuItemName and ShowToolBarItem all follow
      // that value into m_functions, so each value here must equal a name built in BuildFunctions.
      tb = new ToolBar("main");
      // "operating_toolbar" is both a function and a window name; the toolbar item refers to the
      // function.
      o = new Option("function", "operating_toolbar");
      tb.AddElement(o);
      o = new Option("function", "new_parameter_file");
      tb.AddElement(o);
      o = new Option("function", "open_file");
      tb.AddElement(o);
      o = new Option("function", "save_file");
      tb.AddElement(o);
      o = new Option("function", "exit");
      tb.AddElement(o);
      m_toolbars.Add(tb);

      // The operating toolbar also lists controls without images, such as the slider and the
      // frequency textbox. Their functions in BuildFunctions have an empty icon.
      tb = new ToolBar("operating");
      // The detach_attach function defines no "show" option, so ShowToolBarItem reports
      // ALWAYS_VISIBLE for this item if that missing option reads as an empty string.
      o = new Option("function", "detach_attach");
      tb.AddElement(o);
      o = new Option("function", "operating_pc_control");
      tb.AddElement(o);
      o = new Option("function", "operating_start");
      tb.AddElement(o);
      o = new Option("function", "operating_stop");
      tb.AddElement(o);
      o = new Option("function", "operating_reset");
      tb.AddElement(o);
      o = new Option("function", "operating_coast_stop");
      tb.AddElement(o);
      o = new Option("function", "operating_slider");
      tb.AddElement(o);
      o = new Option("function", "operating_freq_textbox");
      tb.AddElement(o);
      o = new Option("function", "operating_reverse");
      tb.AddElement(o);
      m_toolbars.Add(tb);
    }

    /// <summary>
    /// Build functions
    /// </summary>
    private void BuildFunctions()
    {
      try
      {
        // Every function holds an "icon" option naming an image and a "menuitem" option naming the
        // UI control. Some also hold a "show" flag that ShowToolBarItem reads: "0" means hidden,
        // "1" means visible, and empty means always visible. GetImage(string) and GetMenuItemName
        // match against the menuitem value.
        Function f = null;
        Option o = null;

        // ----- MAIN WINDOW -----
        // 1) Main toolbar
        f = new Function("main_toolbar");
        // The main_toolbar function has no "show" option and is not placed on either toolbar built
        // in BuildToolBars.
        o = new Option("icon", "main_toolbar_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuMainToolbar");
        f.AddElement(o);
        m_functions.Add(f);
        // 2) Toolbar
        f = new Function("operating_toolbar");
        o = new Option("icon", "operating_toolbar_icon");
        f.AddElement(o);
        // "1" makes ShowToolBarItem return VISIBLE for the matching item on the main toolbar.
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "menuOperatingToolbar");
        f.AddElement(o);
        m_functions.Add(f);
        // New parameter file
        f = new Function("new_parameter_file");
        o = new Option("icon", "new_parameter_file_icon");
        f.AddElement(o);
        // "0" makes ShowToolBarItem return HIDDEN for this function's toolbar item.
        o = new Option("show", "0");
        f.AddElement(o);
        o = new Option("menuitem", "menuNewParameterFile");
        f.AddElement(o);
        m_functions.Add(f);
        // 2) Open a (firmware) file
        f = new Function("open_file");
        o = new Option("icon", "open_file_icon");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "menuOpenFile");
        f.AddElement(o);
        m_functions.Add(f);
        // 3) Save file
        f = new Function("save_file");
        o = new Option("icon", "save_file_icon");
        f.AddElement(o);
        o = new Option("show", "0");
        f.AddElement(o);
        o = new Option("menuitem", "menuSaveFile");
        f.AddElement(o);
        m_functions.Add(f);
        // 4) Perform undo
        f = new Function("undo");
        // The undo function is on no toolbar built here. Its icon is still reachable through
        // GetImage with the control name "menuUndo".
        o = new Option("icon", "undo_icon");
        f.AddElement(o);
        o = new Option("show", "0");
        f.AddElement(o);
        o = new Option("menuitem", "menuUndo");
        f.AddElement(o);
        m_functions.Add(f);
        // 5) Print
        f = new Function("print_preview");
        o = new Option("icon", "print_preview_icon");
        f.AddElement(o);
        o = new Option("show", "0");
        f.AddElement(o);
        o = new Option("menuitem", "menuPrint");
        f.AddElement(o);
        m_functions.Add(f);
        // 6) Options
        f = new Function("options");
        o = new Option("icon", "options_icon");
        f.AddElement(o);
        o = new Option("show", "0");
        f.AddElement(o);
        o = new Option("menuitem", "menuOptions");
        f.AddElement(o);
        m_functions.Add(f);
        // 7) Help
        f = new Function("help");
        // Help has no "show" option and no toolbar item. Its "menuContents" control name is what
        // GetImage(string) matches.
        o = new Option("icon", "help_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuContents");
        f.AddElement(o);
        m_functions.Add(f);
        
        // The exit function's "exit_icon" image points at Images\remove.png, so the key and the
        // file name differ.
        f = new Function("exit");
        o = new Option("icon", "exit_icon");
        f.AddElement(o);
        o = new Option("show", "0");
        f.AddElement(o);
        o = new Option("menuitem", "menuExit");
        f.AddElement(o);
        m_functions.Add(f);


        // ----- CUSTOMIZE WINDOW -----
        // 1) Customize
        f = new Function("customize");
        o = new Option("icon", "customize_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuCustomize");
        f.AddElement(o);
        m_functions.Add(f);


        // ----- COMMUNICATION SETTINGS -----
        // 1) Communication settings
        f = new Function("communication_settings");
        // Communication settings reuses "customize_icon", the image also used by the customize
        // function and window.
        o = new Option("icon", "customize_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuCommunicationSettings");
        f.AddElement(o);
        m_functions.Add(f);
        
        
        // ----- COMMUNICATION DIAGNOSTICS -----
        // 1) Communication diagnostics
        f = new Function("communication_diagnostics");
        o = new Option("icon", "communication_diagnostics_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuCommunicationDiagnostics");
        f.AddElement(o);
        m_functions.Add(f);
        
        // ----- LAUNCH SOFTWARE UPDATE TOOL -----
        // 1) Tool
        f = new Function("launch_software_update_tool");
        // "loader_icon" resolves to Images\loader.png, not to the
        // "launch_software_update_tool_icon" image entry that points at SUTlogo.ico.
        o = new Option("icon", "loader_icon");
        f.AddElement(o);
        o = new Option("show", "0");
        f.AddElement(o);
        o = new Option("menuitem", "menuLaunchLoadingTool");
        f.AddElement(o);
        m_functions.Add(f);
        
        
        // ----- PARAMETER BROWSER / FAULT DIAGNOSTICS / USER SET -----
        // 1) detach_attach
        f = new Function("detach_attach");
        // This function uses "big_detach_attach_icon" and its control is "ButtonDetach", so
        // GetImage("ButtonDetach") returns Images\big_detach_attach.png if that file exists.
        o = new Option("icon", "big_detach_attach_icon");
        f.AddElement(o);
        o = new Option("menuitem", "ButtonDetach");
        f.AddElement(o);
        m_functions.Add(f);

        // 2) monitoring
        f = new Function("monitoring");
        o = new Option("icon", "monitoring_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuMonitoringWindow");
        f.AddElement(o);
        m_functions.Add(f);

        // 3) parameter_browser
        f = new Function("parameter_browser");
        o = new Option("icon", "parameter_browser_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuParameterBrowser");
        f.AddElement(o);
        m_functions.Add(f);

        // 4) fault_diagnostics
        f = new Function("fault_diagnostics");
        o = new Option("icon", "fault_diagnostics_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuFaultDiagnosticsWindow");
        f.AddElement(o);
        m_functions.Add(f);

        // 5) user_set
        f = new Function("user_set");
        o = new Option("icon", "user_set_icon");
        f.AddElement(o);
        o = new Option("menuitem", "menuUserSet");
        f.AddElement(o);
        m_functions.Add(f);
        
        
        // ----- OPERATING TOOLBAR -----
        // 1) operating_control
        f = new Function("operating_pc_control");
        // An empty icon name marks a control without an image. GetImage("PCControlCheckBox") then
        // looks up an image named "" and returns null when that lookup yields no location.
        o = new Option("icon", "");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "PCControlCheckBox");
        f.AddElement(o);
        m_functions.Add(f);

        // 2) operating_start
        f = new Function("operating_start");
        // Worked chain: GetImage("StartButton") finds this function by its menuitem, reads
        // "operating_start_icon", and returns a bitmap of Images\operating_start.png if that file
        // exists.
        o = new Option("icon", "operating_start_icon");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "StartButton");
        f.AddElement(o);
        m_functions.Add(f);

        // 3) operating_stop
        f = new Function("operating_stop");
        o = new Option("icon", "operating_stop_icon");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "StopButton");
        f.AddElement(o);
        m_functions.Add(f);

        // 4) operating_reset
        f = new Function("operating_reset");
        o = new Option("icon", "operating_reset_icon");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "ResetButton");
        f.AddElement(o);
        m_functions.Add(f);

        // 5) operating_slider
        f = new Function("operating_slider");
        o = new Option("icon", "");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "sliderFreq");
        f.AddElement(o);
        m_functions.Add(f);

        // 6) operating_freq_textbox
        f = new Function("operating_freq_textbox");
        o = new Option("icon", "");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "editFrequency");
        f.AddElement(o);
        m_functions.Add(f);

        // 7) operating_reverse
        f = new Function("operating_reverse");
        o = new Option("icon", "");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "ReverseCheckBox");
        f.AddElement(o);
        m_functions.Add(f);

        // 8) operating_coast_stop
        f = new Function("operating_coast_stop");
        o = new Option("icon", "operating_coast_stop_icon");
        f.AddElement(o);
        o = new Option("show", "1");
        f.AddElement(o);
        o = new Option("menuitem", "CoastStopButton");
        f.AddElement(o);
        m_functions.Add(f);
      }
      catch (Exception e) {
        // Any failure while adding functions is rethrown with only its message, after the
        // functions added before it have already been kept.
        throw new Exception("Failed to build DCT functions. Reason: " + e.Message);
      }
    }

		/// <summary>
		/// Build images
		/// </summary>
		private void BuildImages() {
			try {
				Image i = null;
				Option o = null;

				// Every image has exactly one "location" option, built by prefixing
				// m_baseDirectory to a path under an Images folder. The concatenation adds no
				// separator, so m_baseDirectory must end with one for the result to be a valid
				// path.
				i = new Image("application_icon");
				// The location is fixed at build time with the current m_baseDirectory, so the
				// stored path is rooted when that directory is. GetImage and SetWindowStyle
				// prepend the base directory only to locations that are not rooted.
				o = new Option("location", m_baseDirectory + "Images\\logo.ico");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("application_logo");
				// This entry is what the main window's "logo" option names.
				o = new Option("location", m_baseDirectory + "Images\\welvovia_logo.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("customize_icon");
				o = new Option("location", m_baseDirectory + "Images\\customize.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("main_toolbar_icon");
				o = new Option("location", m_baseDirectory + "Images\\main_toolbar.png");
				i.AddElement(o);
				m_images.Add(i);

        i = new Image("operating_toolbar_icon");
				o = new Option("location", m_baseDirectory + "Images\\operating_toolbar.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("new_parameter_file_icon");
				o = new Option("location", m_baseDirectory + "Images\\new_file.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("open_file_icon");
				o = new Option("location", m_baseDirectory + "Images\\folder.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("undo_icon");
				o = new Option("location", m_baseDirectory + "Images\\undo.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("print_preview_icon");
				o = new Option("location", m_baseDirectory + "Images\\print_preview.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("save_file_icon");
				o = new Option("location", m_baseDirectory + "Images\\save.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("options_icon");
				o = new Option("location", m_baseDirectory + "Images\\options.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("help_icon");
				o = new Option("location", m_baseDirectory + "Images\\help.png");
				i.AddElement(o);
				m_images.Add(i);
        
        // No window or function built here refers to "help_context_icon"; it is reachable only by
        // its image name.
        i = new Image("help_context_icon");
        o = new Option("location", m_baseDirectory + "Images\\help_context.png");
        i.AddElement(o);
        m_images.Add(i);

        i = new Image("exit_icon");
				o = new Option("location", m_baseDirectory + "Images\\remove.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("error_icon");
				o = new Option("location", m_baseDirectory + "Images\\msg_error.png");
				i.AddElement(o);
				m_images.Add(i);

				i = new Image("warning_icon");
				o = new Option("location", m_baseDirectory + "Images\\msg_warning.png");
				i.AddElement(o);
				m_images.Add(i);
				
				i = new Image("message_icon");
				o = new Option("location", m_baseDirectory + "Images\\msg_info.png");
				i.AddElement(o);
				m_images.Add(i);
      
      i = new Image("launch_software_update_tool_icon");
      // This location is an .ico file like application_icon, while most other images are .png
      // files.
      o = new Option("location", m_baseDirectory + "Images\\SUTlogo.ico");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("operating_start_icon");
      o = new Option("location", m_baseDirectory + "Images\\operating_start.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("operating_stop_icon");
      o = new Option("location", m_baseDirectory + "Images\\operating_stop.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("operating_reset_icon");
      o = new Option("location", m_baseDirectory + "Images\\operating_reset.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("operating_coast_stop_icon");
      o = new Option("location", m_baseDirectory + "Images\\operating_coast_stop.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("detach_attach_icon");
      o = new Option("location", m_baseDirectory + "Images\\detach_attach.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("big_detach_attach_icon");
      o = new Option("location", m_baseDirectory + "Images\\big_detach_attach.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("clear_icon");
      o = new Option("location", m_baseDirectory + "Images\\clear.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("clear_history_icon");
      o = new Option("location", m_baseDirectory + "Images\\clear_history.png");
      i.AddElement(o);
      m_images.Add(i);

			i = new Image("search_icon");
			o = new Option("location", m_baseDirectory + "Images\\search.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_go_online_icon");
			o = new Option("location", m_baseDirectory + "Images\\go_online.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_go_offline_icon");
			o = new Option("location", m_baseDirectory + "Images\\go_offline.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_upload_tree_icon");
			o = new Option("location", m_baseDirectory + "Images\\upload_tree.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_download_all_icon");
			o = new Option("location", m_baseDirectory + "Images\\download.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_download_selected_icon");
			o = new Option("location", m_baseDirectory + "Images\\download_selected.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_upload_all_icon");
			o = new Option("location", m_baseDirectory + "Images\\upload.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_upload_selected_icon");
			o = new Option("location", m_baseDirectory + "Images\\upload_selected.png");
			i.AddElement(o);
			m_images.Add(i);

      i = new Image("pb_upload_values_icon");
      o = new Option("location", m_baseDirectory + "Images\\refresh.png");
      i.AddElement(o);
      m_images.Add(i);

			i = new Image("pb_show_parameters_and_values_icon");
			o = new Option("location", m_baseDirectory + "Images\\show_parameters_and_values.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_show_parameters_icon");
			o = new Option("location", m_baseDirectory + "Images\\show_parameters.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pb_show_values_icon");
			o = new Option("location", m_baseDirectory + "Images\\show_values.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("fd_all_faults_icon");
			o = new Option("location", m_baseDirectory + "Images\\all_faults.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("fd_active_faults_icon");
			o = new Option("location", m_baseDirectory + "Images\\active_faults.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("fd_fault_history_icon");
			o = new Option("location", m_baseDirectory + "Images\\fault_history.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_icon");
			o = new Option("location", m_baseDirectory + "Images\\monitoring.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("communication_diagnostics_icon");
			o = new Option("location", m_baseDirectory + "Images\\communication_diagnostics.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_settings_icon");
			o = new Option("location", m_baseDirectory + "Images\\monitoring_settings.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("play_icon");
			o = new Option("location", m_baseDirectory + "Images\\play.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("pause_icon");
			o = new Option("location", m_baseDirectory + "Images\\pause.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("stop_icon");
			o = new Option("location", m_baseDirectory + "Images\\stop.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_autoscroll_icon");
			o = new Option("location", m_baseDirectory + "Images\\autoscroll.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_common_y_icon");
			o = new Option("location", m_baseDirectory + "Images\\common_y.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_center_rulers_icon");
			o = new Option("location", m_baseDirectory + "Images\\center_rulers.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_vertical_rulers_icon");
			o = new Option("location", m_baseDirectory + "Images\\vertical_rulers.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_horizontal_rulers_icon");
			o = new Option("location", m_baseDirectory + "Images\\horizontal_rulers.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_ruler_zoom_icon");
			o = new Option("location", m_baseDirectory + "Images\\ruler_zoom.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_lasso_zoom_icon");
			o = new Option("location", m_baseDirectory + "Images\\lasso_zoom.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_reset_zoom_icon");
			o = new Option("location", m_baseDirectory + "Images\\reset_zoom.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("parameter_browser_icon");
			o = new Option("location", m_baseDirectory + "Images\\parameter_browser.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("fault_diagnostics_icon");
			o = new Option("location", m_baseDirectory + "Images\\fault_diagnostics.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("compare_icon");
			o = new Option("location", m_baseDirectory + "Images\\compare_view.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("user_set_icon");
			o = new Option("location", m_baseDirectory + "Images\\user_set.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("loader_icon");
			o = new Option("location", m_baseDirectory + "Images\\loader.png");
			i.AddElement(o);
			m_images.Add(i);

			i = new Image("monitoring_snapshot_icon");
			o = new Option("location", m_baseDirectory + "Images\\snapshot.png");
			i.AddElement(o);
			m_images.Add(i);

      // These four names have no "_icon" suffix, unlike the others. GetImageType still maps
      // "load_all_to_left" to IMAGE_LOAD_ALL_TO_LEFT, because it searches for the uppercased name
      // as a substring.
      i = new Image("load_all_to_left");
      o = new Option("location", m_baseDirectory + "Images\\load_all_to_left.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("load_all_to_rigth");
      o = new Option("location", m_baseDirectory + "Images\\load_all_to_rigth.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("load_sel_to_left");
      o = new Option("location", m_baseDirectory + "Images\\load_sel_to_left.png");
      i.AddElement(o);
      m_images.Add(i);

      i = new Image("load_sel_to_rigth");
      o = new Option("location", m_baseDirectory + "Images\\load_sel_to_rigth.png");
      i.AddElement(o);
      m_images.Add(i);
		}
		catch (Exception e) {
			// Any failure while adding images is rethrown with only its message, after the images
			// added before it have been kept.
			throw new Exception("Failed to build DCT images. Reason: " + e.Message);
		}
  }

    /// <summary>
    ///  Build colorsets
    /// </summary>
    private void BuildColorSets()
    {
      try
      {
        ColorSet c = null;
        Option o = null;

        // Each color set is a named, ordered list of "color" options in #AARRGGBB form. GetColor
        // returns them by index and GetColorStops counts them, so position here is the stop
        // number; for example, GetColor("MainGradient", 1) is #FFC0C0C0.
        c = new ColorSet("MainGradient");
        o = new Option("color", "#FFFFFFFF");
        c.AddElement(o);
        o = new Option("color", "#FFC0C0C0");
        c.AddElement(o);
        o = new Option("color", "#FFFFFFFF");
        c.AddElement(o);
        m_colorsets.Add(c);


        // A two-stop set: GetColorStops("TabSeparatorBG") is 2, and indexes 0 and 1 are valid.
        c = new ColorSet("TabSeparatorBG");
        o = new Option("color", "#FFAEAEAE");
        c.AddElement(o);
        o = new Option("color", "#FFFFFFFF");
        c.AddElement(o);
        m_colorsets.Add(c);


        // A four-stop set: GetColorStops returns 4, and indexes 0 to 3 are valid in GetColor.
        c = new ColorSet("TabItemWithCloseNormalBackground");
        o = new Option("color", "#FFF3F3F3");
        c.AddElement(o);
        o = new Option("color", "#FFEBEBEB");
        c.AddElement(o);
        o = new Option("color", "#FFDDDDDD");
        c.AddElement(o);
        o = new Option("color", "#FFCDCDCD");
        c.AddElement(o);
        m_colorsets.Add(c);

        c = new ColorSet("TabItemSelectedBackground");
        o = new Option("color", "#FF8FB2F1");
        c.AddElement(o);
        o = new Option("color", "#FFFFFFFF");
        c.AddElement(o);
        o = new Option("color", "#FFFFFFFF");
        c.AddElement(o);
        o = new Option("color", "#FF8FB2F1");
        c.AddElement(o);
        m_colorsets.Add(c);


        c = new ColorSet("TabItemHotBackground");
        o = new Option("color", "#FFEAF6FD");
        c.AddElement(o);
        o = new Option("color", "#FFD9F0FC");
        c.AddElement(o);
        o = new Option("color", "#FFBEE6FD");
        c.AddElement(o);
        o = new Option("color", "#FFA7D9F5");
        c.AddElement(o);
        m_colorsets.Add(c);


        // ParameterBrush and the brush sets after it each hold two stops. A request for index 2 or
        // higher falls back to white in GetColor.
        c = new ColorSet("ParameterBrush");
        o = new Option("color", "#FFFFFDF9");
        c.AddElement(o);
        o = new Option("color", "#FFFFF0D5");
        c.AddElement(o);
        m_colorsets.Add(c);


        c = new ColorSet("ValueBrush");
        o = new Option("color", "#FFF9FAFF");
        c.AddElement(o);
        o = new Option("color", "#FFEBEFFF");
        c.AddElement(o);
        m_colorsets.Add(c);


        c = new ColorSet("DifferenceBrush");
        o = new Option("color", "#FFFFFCE5");
        c.AddElement(o);
        o = new Option("color", "#FFFFF59D");
        c.AddElement(o);
        m_colorsets.Add(c);


        c = new ColorSet("MissingBrush");
        o = new Option("color", "#FFFAFAFA");
        c.AddElement(o);
        o = new Option("color", "#FFEDEDED");
        c.AddElement(o);
        m_colorsets.Add(c);


        c = new ColorSet("InvalidIDBrush");
        o = new Option("color", "#FFEDEDED");
        c.AddElement(o);
        o = new Option("color", "#FFDBDBDB");
        c.AddElement(o);
        m_colorsets.Add(c);

        c = new ColorSet("NormalBrush");
        o = new Option("color", "#FFFFFFFF");
        c.AddElement(o);
        o = new Option("color", "#FFF5FFF6");
        c.AddElement(o);
        m_colorsets.Add(c);
      }
      catch (Exception e)
      {
        // Failures here are rethrown with the prefix "Failed to build color sets", and the sets
        // added before the failure are kept.
        throw new Exception("Failed to build color sets. Reason: " + e.Message);
      }
    }
    
		/// <summary>
		/// Resets variables that are initially passed as paramters
		/// </summary>
		/// <param name="s1">First string variable</param>
		/// <param name="s2">Second string variable</param>
		/// <param name="s3">Third string variable</param>
		/// <param name="s4">Fourth string variable</param>
		private void ResetVariables(ref string s1, ref string s2, ref string s3, ref string s4) {
			// The parameters are passed by ref, so the caller's four variables all become
			// string.Empty; no field of the document is touched.
			s1 = string.Empty;
			s2 = string.Empty;
			s3 = string.Empty;
			s4 = string.Empty;
		}

		/// <summary>
		/// Creates a brand document structure in memory
		/// </summary>
		/// <exception cref="Exception">Throws an exception when the brand document structure
		/// could not be created</exception>
		public void CreateNewBrandDocument() {
			// The lists are built before the base overload is called with the root comment, so
			// that overload runs against populated lists. BuildBrandDocument never clears the
			// lists before appending, so a second call on the same instance adds a second set of
			// entries.
			try {
				BuildBrandDocument();
				CreateNewBrandDocument(m_rootComment);
			}
			catch (Exception e) {
				throw new Exception("Failed to create new brand document. Reason: " + e.Message);
			}
		}

    /// <summary>
    /// Read settings from document
    /// </summary>
    public void ReadSettingsFromBrandDocument()
    {
      try
      {
        // Reads the Live variant of the brand document through the base class; this does not call
        // BuildBrandDocument.
        ReadSettingsFromFile(BrandDocument.BrandDocumentType.Live);
      }
      catch (Exception e)
      {
        // Rethrowing as a new Exception keeps only the message; the type and stack trace of the
        // original failure are lost.
        throw new Exception(e.Message);
      }
    }

    /// <summary>
    /// Sets the window style
    /// </summary>
    /// <param name="windowType">Window type</param>
    /// <param name="window">Window object reference</param>
    public void SetWindowStyle(Windows windowType, System.Windows.Window window)
    {
      try
      {
        // Each setting is looked up and applied in turn. An exception in any step, such as a bad
        // icon path or an unparsable width, aborts the remaining steps, while the settings already
        // applied stay on the window.
        string res = string.Empty;

        // Window icon
        res = GetOptionValue("window", windowType.ToString().ToLower(), "icon");
        if (!res.Equals(string.Empty))
        {
          // The window's icon option is an image name, so this second lookup fetches that image's
          // file location.
          string temp = GetOptionValue("image", res, "location");
          // Unrooted locations are prefixed with m_baseDirectory; locations built by BuildImages
          // already include it.
          if (!Path.IsPathRooted(temp))
          {
            temp = m_baseDirectory + temp;
          }
          // RelativeOrAbsolute lets the Uri constructor accept either form. Unlike GetImage, there
          // is no File.Exists check before BitmapFrame.Create uses the Uri.
          Uri tempUri = new Uri(temp, UriKind.RelativeOrAbsolute);
          window.Icon = BitmapFrame.Create(tempUri);
        }
        // Width
        res = GetOptionValue("window", windowType.ToString().ToLower(), "width");
        if (!res.Equals(string.Empty))
        {
          double temp = 0;
          // double.TryParse uses the current culture. "1024" parses in any culture, but a value
          // with a decimal separator depends on it, and a failed parse throws instead of keeping
          // the current width.
          if (!double.TryParse(res, out temp))
          {
            throw new Exception("Failed to parse width.");
          }
          window.Width = temp;
        }
        // Height
        res = GetOptionValue("window", windowType.ToString().ToLower(), "height");
        if (!res.Equals(string.Empty))
        {
          // Same rule as the width: an empty height is skipped, and a non-numeric one throws and
          // stops the remaining steps.
          double temp = 0;
          if (!double.TryParse(res, out temp))
          {
            throw new Exception("Failed to parse height.");
          }
          window.Height = temp;
        }
        // Font
        res = GetOptionValue("window", windowType.ToString().ToLower(), "font");
        if (!res.Equals(string.Empty))
        {
          // Converts the stored font name, for example "Arial Unicode MS", into a FontFamily that
          // is assigned to the whole window.
          System.Windows.Media.FontFamilyConverter fc = new System.Windows.Media.FontFamilyConverter();
          System.Windows.Media.FontFamily font = (System.Windows.Media.FontFamily)fc.ConvertFromString(res);
          window.FontFamily = font;
        }
        // Start maximized ?
        res = GetOptionValue("window", windowType.ToString().ToLower(), "startmaximized");
        // Only the exact string "1" maximizes the window. "0" and any other value leave
        // WindowState as it was rather than forcing Normal.
        if (!res.Equals(string.Empty) && res.Equals("1"))
        {
          window.WindowState = WindowState.Maximized;
        }
      }
      catch (Exception e)
      {
        // All failures are rethrown with the prefix "Failed to set window style", carrying only
        // the inner message.
        throw new Exception("Failed to set window style. Reason: " + e.Message);
      }
    }

    /// <summary>
    /// Fetches the requested image from list
    /// </summary>
    /// <param name="image">Image type</param>
    /// <returns>Bitmap image object or null if no image is found</returns>
    public BitmapImage GetImage(Images image)
    {
      try
      {
        // ParseElementVariables fills these from the enum member's name. They are then used as the
        // category, the element name and the option name for GetOptionValue.
        string function, arg1, arg2;
        function = arg1 = arg2 = string.Empty;

        // Format the correct data
        ParseElementVariables(image.ToString(), ref function, ref arg1, ref arg2);

        string imageLocation = string.Empty;
        // When the category is not "image", the first lookup reads an option such as a window's or
        // function's "icon", whose value is an image name, and the second lookup turns that name
        // into a file location. When it is "image", arg1 is already the image name.
        if (!function.Equals("image"))
        {
          string imageName = GetOptionValue(function, arg1, arg2);
          imageLocation = GetOptionValue("image", imageName, "location");
        }
        else
        {
          imageLocation = GetOptionValue("image", arg1, "location");
        }
        
        // An empty location means no image is configured, and the method returns null rather than
        // throwing.
        if (imageLocation.Equals(string.Empty))
        {
          return null;
        } 
        else 
        {
          // Check for relative path
          if (!Path.IsPathRooted(imageLocation))
          {
            imageLocation = m_baseDirectory + imageLocation;
          }
          // A configured but missing file also yields null, so callers must handle null in both
          // cases.
          if (File.Exists(imageLocation))
          {
            // BeginInit and EndInit bracket the property setting. The Uri constructor here accepts
            // only an absolute path, so a location still relative after the prefix step throws and
            // is rethrown as "Failed to get image".
            BitmapImage temp = new BitmapImage();
            temp.BeginInit();
            temp.UriSource = new Uri(imageLocation);
            temp.EndInit();

            return temp;
          }
          else
          {
            return null;
          }
        }        
      }
      catch (Exception e)
      {
        throw new Exception("Failed to get image. Reason: " + e.Message);
      }
    }

    /// <summary>
    /// Fetches the requested image from list
    /// </summary>
    /// <param name="controlName">Name of the menu item control linked to a function</param>
    /// <returns>Bitmap image object or null if no image is found</returns>
    public BitmapImage GetImage(string controlName) {
      try
      {
        // Stays empty when no function's menuitem matches controlName; the image lookup below is
        // then made with an empty name.
        string imageLocation = string.Empty;
        bool found = false;
        
        // Functions are scanned in list order, stopping at the first whose "menuitem" equals
        // controlName, compared case-sensitively. Every child is cast to Option, so a child of
        // another type throws and the method fails.
        foreach (BrandDocumentElement e in m_functions) {
          foreach (BrandDocumentElement bde in e.Children) {
            if (((Option)bde).Name.Equals("menuitem") && ((Option)bde).Value.Equals(controlName)) {
              // Reads the matched function's "icon" option, which is an image name, not a path.
              imageLocation = GetOptionValue("function", e.Name, "icon");
              found = true;
              // break leaves only the inner loop; the found flag then stops the outer loop.
              break;
            }
          }
          if (found) {
            break;
          }
        }
        
        // Turns the image name into its file location, for example "big_detach_attach_icon" into
        // the path of big_detach_attach.png.
        imageLocation = GetOptionValue("image", imageLocation, "location");

        if (imageLocation.Equals(string.Empty))
        {
          return null;
        }
        else
        {
          // Check for relative path
          if (!Path.IsPathRooted(imageLocation))
          {
            imageLocation = m_baseDirectory + imageLocation;
          }
          // As in the enum overload, a configured file that does not exist yields null instead of
          // an exception.
          if (File.Exists(imageLocation))
          {
            BitmapImage temp = new BitmapImage();
            temp.BeginInit();
            temp.UriSource = new Uri(imageLocation);
            temp.EndInit();

            return temp;
          }
          else
          {
            return null;
          }
        } 
      }
      catch (Exception e) {
        // Any failure, including an invalid cast or a Uri error, is rethrown with the prefix
        // "Failed to get image".
        throw new Exception("Failed to get image. Reason: " + e.Message);
      }
    }
    
    /// <summary>
    /// Gets the correct image type
    /// </summary>
    /// <param name="imageName">Image name (identifier)</param>
    /// <returns>Or UNDEFINED if no image type was found</returns>
    public Images GetImageType(string imageName) {
      // Stays UNDEFINED when no member name contains the searched text.
      Images i = Images.UNDEFINED;
      string[] images = Enum.GetNames(typeof(Images));
      foreach (string image in images) {
        // Substring match on the uppercased argument, in declaration order: "exit_icon" gives
        // "EXIT_ICON", which FUNCTION_EXIT_ICON contains. A null imageName throws a
        // NullReferenceException, which is not caught here.
        if (image.Contains(imageName.ToUpper())) {
          // The string comes from Enum.GetNames, so Enum.Parse receives a valid member name.
          i = (Images) Enum.Parse(typeof(Images), image);
          break;
        }
      }
      return i;
    }
    
    /// <summary>
    /// Gets the function element linked to a toolbar item
    /// </summary>
    /// <param name="toolbarFunctionOptionElement">Toolbar button function element</param>
    /// <returns>Function element</returns>
    public BrandDocumentElement GetFunctionElement(BrandDocumentElement toolbarFunctionOptionElement) {
      // The toolbar item's value is the linked function's name, for example "operating_start"; the
      // cast assumes the element is an Option.
      string tempFunction = ((Option) toolbarFunctionOptionElement).Value;
      if (tempFunction.Equals(string.Empty)) {
        throw new Exception("Function link not found.");
      }
      else {
        // Returns the first function with that exact, case-sensitive name. Both an empty link and
        // an unknown name throw, so this method never returns null.
        foreach (BrandDocumentElement bde in m_functions) {
          if (bde.Name.Equals(tempFunction)) {
            return bde;
          }
        }
        throw new Exception("Correct function element not found.");
      }
    }
    
    /// <summary>
    /// Gets the toolbar item's function link
    /// </summary>
    /// <param name="element">Toolbar item element</param>
    /// <returns>Function link</returns>
    public string GetToolBarFunctionLink(BrandDocumentElement element) {
      // No lookup happens: the value is the function name exactly as stored in the toolbar item.
      return ((Option) element).Value;
    }
    
    /// <summary>
    /// Gets the toolbar item's tooltip text
    /// </summary>
    /// <param name="element">Toolbar item element</param>
    /// <returns>Tooltip text</returns>
    public string GetToolBarItemTooltip(BrandDocumentElement element) {
      string tempFunc = ((Option) element).Value;
      // The functions built in BuildFunctions carry no "tooltip" option, so the result depends on
      // what GetOptionValue gives for an option that is not there.
      string tooltip = GetOptionValue("function", tempFunc, "tooltip");
      return tooltip;
    }

    /// <summary>
    /// Gets the toolbar item's menu item name
    /// </summary>
    /// <param name="element">Toolbar item element</param>
    /// <returns>Menu item name</returns>
    public string GetMenuItemName(BrandDocumentElement element)
    {
      string tempFunc = ((Option)element).Value;
      // Returns the control name, for example "StartButton" for an item linked to operating_start.
      // This is the same string GetImage(string) matches against.
      string menuItemName = GetOptionValue("function", tempFunc, "menuitem");
      return menuItemName;
    }

    /// <summary>
    /// Gets a window setting value
    /// </summary>
    /// <param name="window">Window type</param>
    /// <param name="setting">Setting type</param>
    /// <returns>String representing the requested setting value</returns>
    public string GetWindowSetting(Windows window, WindowSettings setting) {
      try
      {
        string windowSetting = string.Empty;
        // Both enum values are lowercased to form names, so (MAIN, WIDTH) reads option "width" of
        // window "main", which is "1024" in a built document.
        windowSetting = GetOptionValue("window", window.ToString().ToLower(), setting.ToString().ToLower());
        return windowSetting;
      }
      catch (Exception e)
      {
        throw new Exception("Failed to get window setting. Reason: " + e.Message);
      } 
    }
    
    /// <summary>
    /// Gets the tool bar
    /// </summary>
    /// <param name="toolbar">Name of toolbar</param>
    /// <returns>Toolbar as a brand document element or null</returns>
    public BrandDocumentElement GetToolBar(ToolBarTypes toolbar) {
      try {
        // Compares each toolbar name with the lowercased enum name and returns the first match, or
        // null when none matches.
        foreach (BrandDocumentElement bde in m_toolbars) {
          if (bde.Name.Equals(toolbar.ToString().ToLower())) {
            return bde;
          }
        }
        return null;
      }
      catch (Exception e) {
        throw new Exception("Failed to get requested toolbar. Reason: " + e.Message);
      }
    }
    
    /// <summary>
    /// Resolves whether the menu item is visible or not
    /// </summary>
    /// <param name="element">Toolbar item function element</param>
    /// <returns>One of ToolbarItemVisibility values</returns>
    public ToolbarItemVisibility ShowToolBarItem(BrandDocumentElement element) {
      try {
        // Get the function tag
        string function = ((Option) element).Value;
        // Get the show tag value
        string value = GetOptionValue("function", function, "show");
        // Resolve visibility status
        switch (value) {
          // Toolbar functions built with "0", such as new_parameter_file and save_file, end up
          // here.
          case "0": {
            return ToolbarItemVisibility.HIDDEN;
          }
          case "1": {
            return ToolbarItemVisibility.VISIBLE;
          }
          // An empty value gives ALWAYS_VISIBLE. Functions without a "show" option, such as
          // detach_attach, reach this case if GetOptionValue returns an empty string for them.
          case "": {
            return ToolbarItemVisibility.ALWAYS_VISIBLE;
          }
          default: {
            // Any other value, such as "2" or " 1", throws; the catch below rewraps it with the
            // prefix "Failed to get 'show' attribute value. Reason".
            throw new Exception("Unexpected value " + value + " detected in the 'show' attribute.");
          }
        }
      }
      catch (Exception e) {
        throw new Exception("Failed to get 'show' attribute value. Reason " + e.Message);
      }
    }
    
    /// <summary>
    /// Gets the tooltips of all the elements needed in the tooltip change event handler
    /// </summary>
    /// <returns>Array list of tooltip texts</returns>
    public ArrayList GetFunctionTooltips() {
      // Walks every function and collects its tooltip values in list order without removing
      // duplicates. BuildFunctions adds no tooltip options, so a freshly built document yields an
      // empty list.
      ArrayList al = new ArrayList();
      string nodeName;
      foreach (BrandDocumentElement bde in m_functions) {
        foreach (BrandDocumentElement child in bde.Children) {
          // Every child is cast to Option, so a child of another type throws an uncaught
          // InvalidCastException.
          nodeName = ((Option) child).Name;
          if (nodeName.Equals("tooltip"))
          {
            al.Add(((Option)child).Value);  
          }
        }
      }
      return al;
    }

    /// <summary>
    /// Gets the number of color stops in a gradient
    /// </summary>
    /// <param name="name">Gradient name</param>
    /// <returns>Number of color stops in a gradient</returns>
    public int GetColorStops(string name)
    {
      // Parses every color of every set with that name, so duplicate set names add up and an
      // unknown name returns 0. A malformed color string makes ColorConverter throw, and nothing
      // here catches it.
      List<Color> colors = new List<Color>();
      foreach (BrandDocumentElement bde in m_colorsets)
      {
        if (bde.Name.Equals(name))
        {
          foreach (Option o in bde.Children)
          {
            // ColorConverter.ConvertFromString returns an object, which is unboxed to Color.
            colors.Add((Color)ColorConverter.ConvertFromString(o.Value));
          }
        }
      }
      // For example, 3 for MainGradient and 4 for TabItemHotBackground.
      return colors.Count;
    }

    /// <summary>
    /// Gets the specified color from a gradient
    /// </summary>
    /// <param name="name">Gradient name</param>
    /// <param name="number">Gradient color stop</param>
    /// <returns>Color or white color #FFFFFFFF if a color is not found</returns>
    public Color GetColor(string name, int number)
    {
      try
      {
        // Builds the same list as GetColorStops, so valid indexes run from 0 to
        // GetColorStops(name) - 1.
        List<Color> colors = new List<Color>();
        foreach (BrandDocumentElement bde in m_colorsets)
        {
          if (bde.Name.Equals(name))
          {
            foreach (Option o in bde.Children)
            {
              colors.Add((Color)ColorConverter.ConvertFromString(o.Value));
            }
          }
        }
        // For TabSeparatorBG, which has two colors, number 1 passes and returns #FFFFFFFF. Number
        // 2 fails because 2 < 3 and, like -1, logs the warning and falls back to white.
        if (number < 0 || colors.Count < number + 1)
        {
          // The warning text comes from definition "BRAND6", with #NUMBER# and #NAME# replaced by
          // the requested index and set name. The event is stored instead of thrown.
          EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("BRAND6").Replace("#NUMBER#", number.ToString()).Replace("#NAME#", name), DCTEvent.EventType.Warning));
          // The white fallback cannot be told apart from a set whose requested stop really is
          // #FFFFFFFF.
          return (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
        }
        else
        {
          return colors[number];
        }
      }
      catch (Exception e)
      {
        // Any failure, such as a malformed color string, is logged the same way with the exception
        // message appended by FormatException, and white is returned instead of rethrowing.
        EventStorage.AddEvent(new DCTEvent(EventDefinitionManager.GetDefinitionText("BRAND6").Replace("#NUMBER#", number.ToString()).Replace("#NAME#", name) + EventDefinitionManager.FormatException(e.Message), DCTEvent.EventType.Warning));
        return (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
      }   
    }
  }
}
