/*
 * Shows the DCT options in a five-tab dialog and lets the user edit the shared App.Options objects
 * in place. The constructor fills every localized caption, calls App.SaveOptions, and then binds
 * or copies each option into its control. Most check boxes and combo boxes are two-way bound, so
 * they write to App.Options as soon as they change. The monitoring radio buttons and text boxes
 * are copied back only by SaveMonitorRadioButtonsAndStuff, which OK and Apply call before
 * CheckValues validates the tabs. Apply then raises ApplySettingsEvent and calls App.SaveOptions,
 * while Cancel calls App.LoadOptions, which pairs with the SaveOptions call made in the
 * constructor before any binding existed.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

using RendaNia;
using RendaNia.UIComponents;
using RendaNia.EventReporting;
using RendaNia.Converters;
using DCT.Help;
using DCT.Settings;
using System.Management;

namespace DCT
{
    /// <summary>
    /// This window is used to show settings of DCT.
    /// </summary>
    public partial class DCTSettingsDialog : Window
    {
        #region Enumerations

        /// <summary>
        /// Represents tab items of settings window.
        /// </summary>
        public enum SettingDialogTab
        {
            /// <summary>
            /// SelectTabItem maps each value to one tab item, and GetCurrentTab maps the selected
            /// tab back to a value. Neither method uses the numeric values, so the order here can
            /// change without effect in this class.
            /// </summary>
            Application,
            ParameterValue,
            FaultDiagnostics,
            Monitoring,
            Datalogger
        }

        #endregion

        #region Private_Variables

        /// <summary>
        /// Set by DCTSettingsTabControl_SelectionChanged through GetCurrentTab and exposed by
        /// CurrentTab, so the code that opened the dialog can read which tab was shown last.
        /// </summary>
        private SettingDialogTab m_currentTab;

        /// <summary>
        /// Localized tab captions cached by SetLanguageSpecificData. GetCurrentTab finds the
        /// selected tab by comparing its header text with these five strings. While any of them is
        /// still empty, it returns Application. If two translations are the same text, the first
        /// matching branch wins.
        /// </summary>
        private string m_applicationTabHeader = string.Empty;
        private string m_parameterValueTabHeader = string.Empty;
        private string m_monitoringTabHeader = string.Empty;
        private string m_faultDiagnosticsTabHeader = string.Empty;
        private string m_dataloggerTabHeader = string.Empty;

        /// <summary>
        /// Localized texts of the two upload-class choices. cbUploadClasses_SelectionChanged
        /// compares the selected item's content with them to decide whether lvUploadClasses is
        /// enabled.
        /// </summary>
        private string m_uploadClassesULEOption = string.Empty;
        private string m_uploadClassesSelectClassesOption = string.Empty;

        /// <summary>
        /// True for the whole constructor. comboDCTLang_SelectionChanged skips its work while this
        /// is set, so the selection made by SelectDCTLanguage during setup does not count as a user
        /// change of language.
        /// </summary>
        private bool m_initializingWindow;
        /// <summary>
        /// Upper limit in MB for the monitor temporary recording file, from GetMaxTempFileSize, or
        /// -1 when free disk space or RAM size could not be read. Every use first checks for -1
        /// before treating it as a limit.
        /// </summary>
        private double m_MonitorTempFileMaxSize;
        /// <summary>
        /// Taken from App.Language in the constructor. It must be set before
        /// SetLanguageSpecificData and SelectCurrentSettings run, because both look up texts
        /// through it.
        /// </summary>
        private LanguageManager m_languageManager;
        /// <summary>
        /// Backing lists for the language, default-selection and default-filter combo boxes. Each
        /// is recreated and assigned as ItemsSource every time its combo box is filled.
        /// </summary>
        ObservableCollection<ComboBoxItem> m_DCTLanguageItems;
        /// <summary>
        /// Set when the user picks another language. Apply then shows the language message through
        /// UpdateLanguage.
        /// </summary>
        bool m_languageChanged;
        ObservableCollection<ComboBoxItem> m_defaultSelectionItems;
        ObservableCollection<ComboBoxItem> m_defaultFilterItems;
        ObservableCollection<ComboBoxItem> m_FDlistTableColumns;

        #endregion

        #region Public_Variables

        /// <summary>
        /// Routed commands for moving the selected table column up or down. The PV... and FD...
        /// CmdExecute and CmdCanExecute methods below hold the logic behind them.
        /// </summary>
        public static RoutedUICommand PVMoveUpButtonCmd = new RoutedUICommand();
        public static RoutedUICommand PVMoveDownButtonCmd = new RoutedUICommand();
        public static RoutedUICommand FDMoveUpButtonCmd = new RoutedUICommand();
        public static RoutedUICommand FDMoveDownButtonCmd = new RoutedUICommand();

        #endregion

        #region Private_Functions

        /// <summary>
        /// Set language specific data to settings window.
        /// </summary>
        private void SetLanguageSpecificData()
        {
            // Looks up every caption through GetValueFromLanguageFileByID and writes it straight
            // into the named controls. Any exception is rethrown as a new Exception that keeps
            // only the original message with a prefix, the same pattern used by most methods in
            // this class.
            try
            {
                // The five tab captions go into fields first, not straight into the headers,
                // because GetCurrentTab compares the selected header against these exact strings
                // later.
                m_applicationTabHeader = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0195");
                m_parameterValueTabHeader = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0211");
                m_monitoringTabHeader = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0060");
                m_faultDiagnosticsTabHeader = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0061");
                m_dataloggerTabHeader = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0259");

                // Window title; the OK, Cancel, Apply and Help button captions follow.
                this.Title = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0191");

                OKButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146");
                CancelButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0147");
                ApplyButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0192");
                HelpButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0052");

                #region ApplicationTab

                // Assigning the cached field keeps the header text and m_applicationTabHeader
                // identical, which the string match in GetCurrentTab depends on. The other four
                // tab headers are set the same way below.
                ApplicationTabItem.Header = m_applicationTabHeader;

                // ID lang_text_dct_0196 also serves as the general group box header on the
                // Parameter/Value and Fault Diagnostics tabs.
                ApplicationGeneralGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0196");

                cbOnlineOfflineSwitching.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0198");
                cbApplicationChange.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0199");
                cbUploadParamAuto.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0200");

                cbAutoScanDevices.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0197");

                cbConfirmAutoUpload.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0201");
                cbPromptNotSupportedParams.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0202");
                cbDCTDecidesCompatibleDB.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0203");
                cbStartAutoGen.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0204");
                cbStoreUserLogin.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0205");
                cbPrintAll.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0206");
                cbAutomaticHelp.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0207");
                cbAutomaticUpdateCheck.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0208");

                // Label texts are set on TextBlock.Text, while check boxes and radio buttons get
                // their caption through Content.
                ParameterizationLangTextBlock.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0209");
                LanguageTextBlock.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0210");

                // Caption of the preload check box, whose state is read from the startup registry
                // in SelectApplicationCurrentSettings rather than from App.Options.
                cbPreloadComponents.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0354");
                #endregion

                #region ParameterValueTab
                ParameterValueTabItem.Header = m_parameterValueTabHeader;

                GeneralGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0196");

                DefaultSelectionOfViewableItemsTextBlock.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0212");

                cbSeparatePAndVWithColors.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0216");
                cbLoadWholeParameterTreeStructure.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0217");
     
                // Caption for the option that is two-way bound to
                // ParameterAndValueOptions.IgnoreMinMaxLimits.
                this.cbIgnoreMinMaxLimits.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0373");

                // Caption of the VCX packages row, which the constructor hides outside debug mode.
                vxcPackagesLocationTextLabel.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0218");
                browseVCXPackagesLocationButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0219");

                // Only GridView columns 1 to 3 of the PV list get localized headers; column 0 is
                // left as defined in the markup. The casts and indexes require the list view to
                // use a GridView with at least four columns, otherwise the exception is wrapped by
                // the catch below.
                TableColumnsGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0220");
                ((GridView)PVlvTableColumns.View).Columns[1].Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0221");
                ((GridView)PVlvTableColumns.View).Columns[2].Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0222");
                ((GridView)PVlvTableColumns.View).Columns[3].Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0223");
                // The same two IDs are reused for the Fault Diagnostics move buttons.
                PVMoveUpButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0224");
                PVMoveDownButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0225");

                // The two upload-class choices are kept as strings and not added to any combo box
                // here. Only the selection handler compares against them.
                UploadClassesGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0226");
                m_uploadClassesULEOption = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0227");
                m_uploadClassesSelectClassesOption = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0228");
                #endregion

                #region MonitorTab
                // Monitoring tab captions; the temp file size label below also shows the computed
                // limit.
                MonitoringTabItem.Header = m_monitoringTabHeader;

                PreferencesGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0230");
                cbShowSymbols.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0231");
                cbShowIntervalWarning.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0232");
                cbShowTooManySignalsWarning.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0233");
                cbPropertiesEnabled.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0234");
                cbShowActualSampleRate.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0235");

                MonitorRecordingGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0236");
                // rbUseMaxSize gets its caption through a Text property, unlike
                // rbRecordPredefinedTime below, which uses Content.
                this.rbUseMaxSize.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0239");
                this.TempFileSizeTextBlock.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0240");

                // Set max sizes of temp file to GUI.
                if (m_MonitorTempFileMaxSize != -1)
                {
                    // The "0." format prints no fractional digits, so a limit of 51234.6 MB is
                    // rounded and appended as " Max. 51235 MB.". Only the exact -1 sentinel is
                    // skipped, so any other negative result of GetMaxTempFileSize is still shown.
                    this.TempFileSizeTextBlock.Text += (" Max. " + m_MonitorTempFileMaxSize.ToString("0.") + " MB.");
                }

                // Caption of the stop-after-predefined-time option, copied to and from App.Options
                // by the monitoring methods.
                this.rbRecordPredefinedTime.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0241");

                // Captions of the four drawing-style radio buttons that
                // SelectMonitoringCurrentSettings checks and SaveMonitorRadioButtonsAndStuff reads
                // back.
                SignalDrawingStyleGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0244");
                rbLinear.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0245");
                rbSteps.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0246");
                rbCenteredSteps.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0247");
                rbAutomatic.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0376");

                MonitoringSnapshotGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0248");
                tbDefaultFileNameLabel.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0249");
                tbMonitorSnapshotFileLocationLabel.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0242");
                // This placeholder text is overwritten with MonitorOptions.SnapFilePath by
                // SelectMonitoringCurrentSettings, which the constructor runs after this method.
                tbMonitorSnapshotFileLocation.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0243");
                // Uses the same ID as the VCX browse button caption.
                BrowseMonitorSnapshotFileLocationButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0219");
                tbSnapshotFormatLabel.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0250");
                #endregion

                #region FaultsTab
                // Fault Diagnostics captions, including the same column header IDs as the
                // Parameter/Value table.
                FaultDiagnosticsTabItem.Header = m_faultDiagnosticsTabHeader;

                FDGeneralGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0196");

                // These controls use a "ch" prefix but are check boxes bound in
                // SelectFaultDiagnosticsCurrentSettings.
                chOpenFaultWindowAuto.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0251");
                chConfirmFaultReset.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0252");
                cbLoadWholeFaultTreeStructure.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0253");

                // Caption and label for the default filter combo box, whose four items are filled
                // by SelectDefaultFilter.
                FiltersGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0254");
                DefaultActionTextBlock.Text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0255");

                // As on the Parameter/Value tab, only columns 1 to 3 of the fault table GridView
                // are renamed.
                FDTableColumnsGroupBox.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0220");
                ((GridView)FDlvTableColumns.View).Columns[1].Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0221");
                ((GridView)FDlvTableColumns.View).Columns[2].Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0222");
                ((GridView)FDlvTableColumns.View).Columns[3].Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0223");

                FDMoveUpButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0224");
                FDMoveDownButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0225");

                #endregion

                // The Datalogger tab only gets its captions here; SelectDataloggerCurrentSettings
                // binds nothing to it.
                DataloggerTabItem.Header = m_dataloggerTabHeader;
                cbUseAdvancedDatalogger.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0260");
            }
            catch (Exception ex)
            {
                // Prefixes the message so the constructor's own wrapper reports where setup
                // failed.
                throw new Exception("Failed to set language specific data. " + ex.Message);
            }
        }

        /// <summary>
        /// Show language updating message.
        /// </summary>
        private void UpdateLanguage()
        {
            // Only informs the user through a modal message box owned by this window. The new
            // language file name was already written to AppOptions.Language by
            // comboDCTLang_SelectionChanged.
            try
            {
                string message = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0193");
                string caption = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0194");

                CustomMessageBox.Show(this, message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to update settings window language. " + ex.Message);
            }
        }

        /// <summary>
        /// Select user selected settings.
        /// </summary>
        private void SelectCurrentSettings()
        {
            // Fills the tabs in a fixed order: Application, Parameter/Value, Monitoring, Fault
            // Diagnostics, Datalogger. PV column rows are added to the list and snapshot formats
            // to the combo box without clearing first, so this is meant to run once per dialog.
            // The constructor is the only caller.
            try
            {
                SelectApplicationCurrentSettings();

                SelectParameterValueCurrentSettings();

                SelectMonitoringCurrentSettings();

                SelectFaultDiagnosticsCurrentSettings();

                SelectDataloggerCurrentSettings();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select current settings. " + ex.Message);
            }
        }

        /// <summary>
        /// Check if all settings selection values are approved.
        /// </summary>
        /// <returns>True if all values approved, false if one or many values are not approved.</returns>
        private bool CheckValues()
        {
            // Runs the three tab checks in order: Parameter/Value, Fault Diagnostics, Monitoring.
            // Each throws with a tab prefix, so the first failing check stops the rest and its
            // text is the only one shown. For example, with no PV column checked and an empty
            // snapshot name, the user sees only "Parameter / Value tab: At least one table column
            // must be checked...".
            try
            {
                // Only tabs that contains needed selections etc are taken to account.

                this.CheckParameterValueTabValues();
                this.CheckFaultDiagnosticsTabValues();
                this.CheckMonitorTabValues();
                
                return true;
            }
            catch (Exception ex)
            {
                // The message box has no owner window here, unlike the one in UpdateLanguage.
                string errorMessage = ex.Message;
                string messageBoxCaption = "Check values";
                MessageBoxButton okButton = MessageBoxButton.OK;
                MessageBoxImage exclamationImage = MessageBoxImage.Exclamation;

                CustomMessageBox.Show(errorMessage, messageBoxCaption, okButton, exclamationImage);

                // OK and Apply stop on false, so the dialog stays open for correction.
                return false;
            }
        }

        /// <summary>
        /// Check if all characters are digits.
        /// </summary>
        /// <param name="input">Input string to be checked.</param>
        /// <returns>True if all char are digits, otherwise false.</returns>
        private bool AreAllCharsDigits(string input)
        {
            // Accepts decimal digits and the colon, so the same filter serves the time fields and
            // the size and width fields. An empty string returns true. Char.IsDigit also accepts
            // non-ASCII decimal digits. For example, "12:30" passes, while "1.5" fails on the dot.
            for(int i = 0; i < input.Length; i++)
            {
                char c = input[i];

                if (c != ':' && !Char.IsDigit(c))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Select specific tab item with its tab item. This is use-case when this window is opened from some other UI window.
        /// </summary>
        /// <param name="tabItem">DCTSettingsDialog.SettingDialogTab</param>
        private void SelectTabItem(SettingDialogTab tabItem)
        {
            // Maps the enum to the matching TabItem; setting SelectedItem raises the tab control's
            // selection change. The default branch is reached only by a value cast from an integer
            // outside the enum.
            try
            {
                switch (tabItem)
                {
                    case SettingDialogTab.Application: DCTSettingsTabControl.SelectedItem = ApplicationTabItem;
                        break;
                    case SettingDialogTab.ParameterValue: DCTSettingsTabControl.SelectedItem = ParameterValueTabItem;
                        break;
                    case SettingDialogTab.Monitoring: DCTSettingsTabControl.SelectedItem = MonitoringTabItem;
                        break;
                    case SettingDialogTab.FaultDiagnostics: DCTSettingsTabControl.SelectedItem = FaultDiagnosticsTabItem;
                        break;
                    case SettingDialogTab.Datalogger: DCTSettingsTabControl.SelectedItem = DataloggerTabItem;
                        break;
                    default:
                        throw new Exception("Unidentified tab item found.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select tab item. " + ex.Message);
            }
        }

        /// <summary>
        /// Get currently selected tab item.
        /// </summary>
        /// <returns>DCTSettingsDialog.SettingDialogTab</returns>
        private SettingDialogTab GetCurrentTab()
        {
            // Finds the selected tab by its header text, because headers are localized strings
            // assigned from the cached fields.
            try
            {
                // First check that tab item is selected and its header is got from UI.
                if (DCTSettingsTabControl.SelectedItem != null && !m_applicationTabHeader.Equals(string.Empty)
                    && !m_parameterValueTabHeader.Equals(string.Empty) && !m_monitoringTabHeader.Equals(string.Empty)
                    && !m_faultDiagnosticsTabHeader.Equals(string.Empty) && !m_dataloggerTabHeader.Equals(string.Empty))
                {
                    // Header holds the string assigned in SetLanguageSpecificData, so ToString
                    // returns that same text for the comparisons below.
                    string selectedTabItemHeader = ((TabItem)DCTSettingsTabControl.SelectedItem).Header.ToString();

                    if (selectedTabItemHeader.Equals(m_applicationTabHeader))
                        return SettingDialogTab.Application;
                    else if (selectedTabItemHeader.Equals(m_parameterValueTabHeader))
                        return SettingDialogTab.ParameterValue;
                    else if (selectedTabItemHeader.Equals(m_monitoringTabHeader))
                        return SettingDialogTab.Monitoring;
                    else if (selectedTabItemHeader.Equals(m_faultDiagnosticsTabHeader))
                        return SettingDialogTab.FaultDiagnostics;
                    else if (selectedTabItemHeader.Equals(m_dataloggerTabHeader))
                        return SettingDialogTab.Datalogger;
                    else
                        throw new Exception("Selected tab item not defined.");
                }
                else
                {
                    // Fallback while no tab is selected or while any cached header is still empty,
                    // for example when a selection change is raised before SetLanguageSpecificData
                    // has run.
                    return SettingDialogTab.Application;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get current tab item. " + ex.Message);
            }
        }

        #region Application

        /// <summary>
        /// Sets application tab settings values to UI.
        /// </summary>
        private void SelectApplicationCurrentSettings()
        {
            // Each check box gets a two-way binding to a property of App.Options.AppOptions, so
            // ticking it changes the shared options at once, not on OK. Cancel relies on
            // App.LoadOptions to undo such edits. Auto scan is bound to CommOptions instead, and
            // the preload box is read from the registry.
            try
            {
                // Set online offline option checkbox.
                Binding onlineOfflineB = new Binding("OnlineOfflineSwitching");
                // The Binding path names a property of AppOptions. A path that matches no property
                // fails without an exception and leaves the box unbound.
                onlineOfflineB.Source = App.Options.AppOptions;
                onlineOfflineB.Mode = BindingMode.TwoWay;
                this.cbOnlineOfflineSwitching.SetBinding(CheckBox.IsCheckedProperty, onlineOfflineB);

                // Set application change checkbox.
                Binding applicationChangeB = new Binding("ApplicationChange");
                applicationChangeB.Source = App.Options.AppOptions;
                applicationChangeB.Mode = BindingMode.TwoWay;
                this.cbApplicationChange.SetBinding(CheckBox.IsCheckedProperty, applicationChangeB);

                // Set upload parameters automatically option checkbox.
                Binding uploadParamAutoB = new Binding("UploadParamAuto");
                uploadParamAutoB.Source = App.Options.AppOptions;
                uploadParamAutoB.Mode = BindingMode.TwoWay;
                this.cbUploadParamAuto.SetBinding(CheckBox.IsCheckedProperty, uploadParamAutoB);

                // Set confim automatic upload checkbox.
                Binding confirmAutoB = new Binding("ConfirmAutoUpload");
                confirmAutoB.Source = App.Options.AppOptions;
                confirmAutoB.Mode = BindingMode.TwoWay;
                this.cbConfirmAutoUpload.SetBinding(CheckBox.IsCheckedProperty, confirmAutoB);

                // Set prompt not supported params option checkbox.
                Binding promptNotSupportedParamsB = new Binding("PromptNotSupportedParams");
                promptNotSupportedParamsB.Source = App.Options.AppOptions;
                promptNotSupportedParamsB.Mode = BindingMode.TwoWay;
                this.cbPromptNotSupportedParams.SetBinding(CheckBox.IsCheckedProperty, promptNotSupportedParamsB);

                // Set DCT decides compatible db option checkbox.
                Binding decidesCompatibleDBB = new Binding("DecidesCompatibleDB");
                decidesCompatibleDBB.Source = App.Options.AppOptions;
                decidesCompatibleDBB.Mode = BindingMode.TwoWay;
                this.cbDCTDecidesCompatibleDB.SetBinding(CheckBox.IsCheckedProperty, decidesCompatibleDBB);

                // Set automatically start application generating option checkbox.
                Binding startAutoGenB = new Binding("StartAutoGen");
                startAutoGenB.Source = App.Options.AppOptions;
                startAutoGenB.Mode = BindingMode.TwoWay;
                this.cbStartAutoGen.SetBinding(CheckBox.IsCheckedProperty, startAutoGenB);

                // Set automatically store user login option checkbox.
                Binding storeUserLoginB = new Binding("StoreUserLogin");
                storeUserLoginB.Source = App.Options.AppOptions;
                storeUserLoginB.Mode = BindingMode.TwoWay;
                this.cbStoreUserLogin.SetBinding(CheckBox.IsCheckedProperty, storeUserLoginB);

                // Set print all option checkbox.
                Binding printAllB = new Binding("PrintAll");
                printAllB.Source = App.Options.AppOptions;
                printAllB.Mode = BindingMode.TwoWay;
                this.cbPrintAll.SetBinding(CheckBox.IsCheckedProperty, printAllB);

                // Set automatic help option checkbox.
                Binding automaticHelpB = new Binding("AutomaticHelp");
                automaticHelpB.Source = App.Options.AppOptions;
                automaticHelpB.Mode = BindingMode.TwoWay;
                this.cbAutomaticHelp.SetBinding(CheckBox.IsCheckedProperty, automaticHelpB);

                // Set automatic update check option checkbox and visibility.
                this.cbAutomaticUpdateCheck.Visibility = App.Options.AppOptions.CheckForUpdatesVisibility;

                // The Visibility just above is copied once, not bound, so a later change to
                // CheckForUpdatesVisibility does not affect an open dialog.
                Binding automaticUpdateCheckB = new Binding("AutomaticUpdateCheck");
                automaticUpdateCheckB.Source = App.Options.AppOptions;
                automaticUpdateCheckB.Mode = BindingMode.TwoWay;
                this.cbAutomaticUpdateCheck.SetBinding(CheckBox.IsCheckedProperty, automaticUpdateCheckB);

                // Set auto scan devices option checkbox.
                Binding autoScanDevB = new Binding("AutoScanOn");
                // The only Application tab option bound to App.Options.CommOptions rather than
                // AppOptions.
                autoScanDevB.Source = App.Options.CommOptions;
                autoScanDevB.Mode = BindingMode.TwoWay;
                this.cbAutoScanDevices.SetBinding(CheckBox.IsCheckedProperty, autoScanDevB);

                // The state comes from the startup registry entry named by company and product
                // name. This is the same name cbPreloadComponents_Checked and
                // cbPreloadComponents_Unchecked write and remove.
                this.cbPreloadComponents.IsChecked = RendaNia.StartupRegistryManager.IsRegistryChecked(App.GetCompanyName() + " " + App.GetProductName());

                SelectDCTLanguage();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select Application tab current settings. " + ex.Message);
            }
        }

        /// <summary>
        /// Select current DCT UI language.
        /// </summary>
        private void SelectDCTLanguage()
        {
            // Items must be empty before ItemsSource is assigned, because WPF refuses to set
            // ItemsSource on a control whose Items collection already holds entries.
            try
            {
                comboDCTLang.Items.Clear();
                m_DCTLanguageItems = new ObservableCollection<ComboBoxItem>();
                comboDCTLang.ItemsSource = m_DCTLanguageItems;

                // Each language becomes a combo item showing LanguageCountryRegion. The item whose
                // FileName equals AppOptions.Language is selected; if none matches, nothing is
                // selected.
                List<Language> availableLanguages = m_languageManager.GetAvailableLanguages();

                foreach (Language language in availableLanguages)
                {
                    ComboBoxItem tempItem = new ComboBoxItem();
                    tempItem.Content = language.LanguageCountryRegion;
                    m_DCTLanguageItems.Add(tempItem);

                    // Setting SelectedItem raises SelectionChanged. comboDCTLang_SelectionChanged
                    // ignores it because m_initializingWindow is still true. If several languages
                    // share the file name, the last one stays selected.
                    if (language.FileName == App.Options.AppOptions.Language)
                        comboDCTLang.SelectedItem = tempItem;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select language items. " + ex.Message);
            }
        }

        #endregion

        #region ParameterValue

        /// <summary>
        /// Sets parameter/value tab settings values to UI.
        /// </summary>
        private void SelectParameterValueCurrentSettings()
        {
            // Fills the Parameter/Value tab. The check boxes and the VCX path box are bound
            // two-way to ParameterAndValueOptions, while table columns are added as ColumnOption
            // rows and then sorted by their Index.
            try
            {
                SelectDefaultSelectionOfViewableItems();

                // Set separate parameters and values checkbox.
                Binding separateB = new Binding("SeparatePAndVWithColorsOption");
                separateB.Source = App.Options.ParameterAndValueOptions;
                separateB.Mode = BindingMode.TwoWay;
                this.cbSeparatePAndVWithColors.SetBinding(CheckBox.IsCheckedProperty, separateB);

                // Set load whole parameters tree structure checkbox.
                Binding loadWholeB = new Binding("LoadWholeParameterTreeStructure");
                loadWholeB.Source = App.Options.ParameterAndValueOptions;
                loadWholeB.Mode = BindingMode.TwoWay;
                this.cbLoadWholeParameterTreeStructure.SetBinding(CheckBox.IsCheckedProperty, loadWholeB);

                // Set ignore param min max values checkbox.
                Binding ignoreMinMaxB = new Binding("IgnoreMinMaxLimits");
                ignoreMinMaxB.Source = App.Options.ParameterAndValueOptions;
                ignoreMinMaxB.Mode = BindingMode.TwoWay;
                this.cbIgnoreMinMaxLimits.SetBinding(CheckBox.IsCheckedProperty, ignoreMinMaxB);

                // Set VCX packages directory setting.
                Binding VCXWPathB = new Binding("VCXFolderPath");
                // The VCX text box is also written back by vcxPackagesLocationTextBox_TextChanged,
                // so VCXFolderPath is updated both through this binding and through that handler.
                VCXWPathB.Source = App.Options.ParameterAndValueOptions;
                VCXWPathB.Mode = BindingMode.TwoWay;
                this.vcxPackagesLocationTextBox.SetBinding(TextBox.TextProperty, VCXWPathB);

                // Select Table Columns selection.
                ColumnOption tempColumn = null;

                // Pulls columns one at a time until NextColumn returns false. Each column is given
                // a localized UIName based on its Name, then added to the list.
                while (App.Options.ParameterAndValueOptions.NextColumn(out tempColumn))
                {
                    // Names are compared as their string form. A column whose name matches none of
                    // the eight cases keeps its existing UIName.
                    if (tempColumn.Name.ToString() == "Index")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0006");
                    else if (tempColumn.Name.ToString() == "VariableText")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0007");
                    else if (tempColumn.Name.ToString() == "Value")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0008");
                    else if (tempColumn.Name.ToString() == "Default")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0009");
                    else if (tempColumn.Name.ToString() == "Unit")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0010");
                    else if (tempColumn.Name.ToString() == "Min")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0011");
                    else if (tempColumn.Name.ToString() == "Max")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0012");
                    else if (tempColumn.Name.ToString() == "ID")
                        tempColumn.UIName = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0013");

                    // Rows are added to Items directly rather than through ItemsSource. The move,
                    // select-all and width handlers below change Active and Index on these
                    // ColumnOption instances.
                    this.PVlvTableColumns.Items.Add(tempColumn);
                }

                // Sort items.
                SortPVTableColumnItems();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select Parameter / Value tab current settings. " + ex.Message);
            }
        }

        /// <summary>
        /// Select default selection of viewable item's value.
        /// </summary>
        private void SelectDefaultSelectionOfViewableItems()
        {
            // Fills three items in a fixed order, then binds SelectedIndex to
            // DefaultSelectionOfViewableItems. The option is therefore a position: a stored value
            // of 2 selects the third text (ID 0215), and picking the first item writes 0. Changing
            // the order of the Add calls changes what each stored number means.
            try
            {
                cbDefaultSelection.Items.Clear();
                m_defaultSelectionItems = new ObservableCollection<ComboBoxItem>();
                cbDefaultSelection.ItemsSource = m_defaultSelectionItems;

                ComboBoxItem tempItem = new ComboBoxItem();
                tempItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0213");
                m_defaultSelectionItems.Add(tempItem);

                tempItem = new ComboBoxItem();
                tempItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0214");
                m_defaultSelectionItems.Add(tempItem);

                tempItem = new ComboBoxItem();
                tempItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0215");
                m_defaultSelectionItems.Add(tempItem);

                // Set default selection
                Binding defaultSelB = new Binding("DefaultSelectionOfViewableItems");
                // Two-way on SelectedIndex, so picking an item writes its position straight into
                // ParameterAndValueOptions.
                defaultSelB.Source = App.Options.ParameterAndValueOptions;
                defaultSelB.Mode = BindingMode.TwoWay;
                cbDefaultSelection.SetBinding(Selector.SelectedIndexProperty, defaultSelB);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select default selection of viewable items. " + ex.Message);
            }
        }

        /// <summary>
        /// Checks parameter / value tab selections
        /// </summary>
        private void CheckParameterValueTabValues()
        {
            // Throws with a tab prefix when no column is active. CheckValues turns that into the
            // message box and a false result.
            try
            {
                if(!this.IsSomePVTableColumnChecked())
                {
                    throw new Exception("At least one table column must be checked. Please check column selections.");
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Parameter / Value tab: " + ex.Message);
            }
        }

        /// <summary>
        /// Check if some of Parameter / Value table column selections is checked.
        /// </summary>
        /// <returns>True if some table column selection is checked, false if no table column is checked.</returns>
        private bool IsSomePVTableColumnChecked()
        {
            // Returns true at the first active column. An empty list returns false, so validation
            // also fails when no columns were loaded. Each item is cast to ColumnOption, and any
            // other item type throws and is wrapped below.
            try
            {
                foreach (ColumnOption tempColumn in this.PVlvTableColumns.Items)
                {
                    if (tempColumn.Active)
                        return true;
                }

                return false;
            }
            catch(Exception ex)
            {
                throw new Exception("Failed to check PV table column selections. " + ex.Message);
            }
        }

        /// <summary>
        /// Sort parameter / values table column items by index.
        /// </summary>
        private void SortPVTableColumnItems()
        {
            try
            {
                // Remove duplicate sorting.
                PVlvTableColumns.Items.SortDescriptions.Clear();

                // Sort items by index.
                SortDescription sd = new SortDescription("Index", ListSortDirection.Ascending);
                // The sort descriptions are cleared just above, so repeated calls keep exactly one
                // ascending sort on the Index property. Refresh is needed after the move commands
                // because changing Index on an item does not re-sort the view by itself.
                PVlvTableColumns.Items.SortDescriptions.Add(sd);
                PVlvTableColumns.Items.Refresh();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to sort PV table column items. " + ex.Message);
            }
        }
        #endregion

        #region Monitoring

        /// <summary>
        /// Sets monitor tab settings values to UI.
        /// </summary>
        private void SelectMonitoringCurrentSettings()
        {
            // The five preference check boxes are bound two-way to MonitorOptions. The stop
            // criterion, size, time, drawing style, snapshot format, name and path are copied into
            // the controls here and copied back only by SaveMonitorRadioButtonsAndStuff.
            try
            {
                // Set show symbols in print outs checkbox.
                Binding showSymbolsB = new Binding("ShowSymbolsInPrint");
                showSymbolsB.Source = App.Options.MonitorOptions;
                showSymbolsB.Mode = BindingMode.TwoWay;
                this.cbShowSymbols.SetBinding(CheckBox.IsCheckedProperty, showSymbolsB);

                // Set enable signal properties window checkbox.
                Binding propertiesB = new Binding("EnableSignalPropertiesWindow");
                propertiesB.Source = App.Options.MonitorOptions;
                propertiesB.Mode = BindingMode.TwoWay;
                this.cbPropertiesEnabled.SetBinding(CheckBox.IsCheckedProperty, propertiesB);

                // Set show sampling interval warning checkbox.
                Binding warningIntervalB = new Binding("ShowWarningIfSmallSamplingInterval");
                warningIntervalB.Source = App.Options.MonitorOptions;
                warningIntervalB.Mode = BindingMode.TwoWay;
                this.cbShowIntervalWarning.SetBinding(CheckBox.IsCheckedProperty, warningIntervalB);

                // Set too many signals warning option.
                Binding warningTooManySignalsB = new Binding("ShowWarningIfTooManySignals");
                warningTooManySignalsB.Source = App.Options.MonitorOptions;
                warningTooManySignalsB.Mode = BindingMode.TwoWay;
                this.cbShowTooManySignalsWarning.SetBinding(CheckBox.IsCheckedProperty, warningTooManySignalsB);

                // Show actual sample rate option.
                Binding showActualSampleRateB = new Binding("ShowActualSampleRate");
                showActualSampleRateB.Source = App.Options.MonitorOptions;
                showActualSampleRateB.Mode = BindingMode.TwoWay;
                this.cbShowActualSampleRate.SetBinding(CheckBox.IsCheckedProperty, showActualSampleRateB);

                // Set recording time check box.
                rbRecordPredefinedTime.IsChecked = false;
                // Only the predefined-time choice is set here. For any other StopOption it stays
                // unchecked, and saving then stores UseMaxSize.
                if (App.Options.MonitorOptions.StopOption == MonitoringOptions.StopCriteria.RecordPredefinedTime)
                {
                    rbRecordPredefinedTime.IsChecked = true;
                }

                // Set max file size.
                tbMaxSize.Text = App.Options.MonitorOptions.FileMaxSizeMb.ToString();
                
                // Set time..
                tbTime.Text = App.Options.MonitorOptions.StopTime;

                // Set drawing style radio buttons.
                rbLinear.IsChecked = false;
                // All four drawing-style buttons are cleared first so exactly one ends up checked.
                // If DrawStyle matches none of the four, all stay clear and
                // SaveMonitorRadioButtonsAndStuff leaves DrawingStyleOption unchanged.
                rbSteps.IsChecked = false;
                rbCenteredSteps.IsChecked = false;
                rbAutomatic.IsChecked = false;

                if (App.Options.MonitorOptions.DrawStyle == DCT.Settings.MonitoringOptions.DrawingStyle.Linear)
                {
                    rbLinear.IsChecked = true;
                }
                else if (App.Options.MonitorOptions.DrawStyle == DCT.Settings.MonitoringOptions.DrawingStyle.Steps)
                {
                    rbSteps.IsChecked = true;
                }
                else if (App.Options.MonitorOptions.DrawStyle == DCT.Settings.MonitoringOptions.DrawingStyle.CenteredSteps)
                {
                    rbCenteredSteps.IsChecked = true;
                }
                else if (App.Options.MonitorOptions.DrawStyle == MonitoringOptions.DrawingStyle.Automatic)
                {
                    rbAutomatic.IsChecked = true;
                }

                // Set selected snapshot file type combobox item.
                cbSnapshotFormat.Items.Add(DCT.Settings.MonitoringOptions.SnapShotFormats.PNG.ToString());
                // Items are the enum names as strings, and the selection is matched by string
                // equality with SnapShotFormatOption.ToString(). SaveMonitorRadioButtonsAndStuff
                // calls ToString on SelectedItem and parses it back with Enum.Parse, so it needs
                // one of these items to be selected.
                cbSnapshotFormat.Items.Add(DCT.Settings.MonitoringOptions.SnapShotFormats.DMD.ToString());
                cbSnapshotFormat.SelectedItem = App.Options.MonitorOptions.SnapShotFormatOption.ToString();

                // Set monitor snapshot file default name.
                tbDefaultFileName.Text = App.Options.MonitorOptions.SnapName;

                // Set monitor snapshot file path..
                tbMonitorSnapshotFileLocation.Text = App.Options.MonitorOptions.SnapFilePath;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select Monitoring tab current settings. " + ex.Message);
            }
        }

        /// <summary>
        /// Check if given file location is valid.
        /// </summary>
        /// <param name="path">File location in string format.</param>
        /// <returns>True if given path is valid, else false.</returns>
        private bool IsFileLocationValid(string path)
        {
            // An empty string returns false without touching the file system. Directory.Exists
            // returns false rather than throwing for malformed paths and resolves relative paths
            // against the process's current directory, so "." counts as valid.
            if(path.Length > 0 && Directory.Exists(path))
                return true;

            return false;
        }

        /// <summary>
        /// Check if given path contains some not valid path characters.
        /// </summary>
        /// <param name="filename">Path to be checked.</param>
        /// <returns>True if given path not contains invalid characters, otherwise false.</returns>
        private bool IsFileNameValid(string filename)
        {
            // GetInvalidFileNameChars includes the path separators, so a name such as "snap\\1" is
            // rejected along with characters like '?'. An empty name passes this test, which is
            // why CheckMonitorTabValues checks for empty text first.
            char[] invalidChars = Path.GetInvalidFileNameChars();

            foreach (char invalidChar in invalidChars)
            {
                if (filename.Contains(invalidChar.ToString()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Check monitor tab items values.
        /// </summary>
        private void CheckMonitorTabValues()
        {
            try
            {
                // Checks run in order: empty name, invalid characters, then whether the folder
                // exists. Each throws, and the catch adds the "Monitoring tab: " prefix.
                if(tbDefaultFileName.Text.Equals(string.Empty))
                {
                    throw new Exception("Default file name for monitor snapshot is empty. Please enter default name.");
                }

                if(!IsFileNameValid(tbDefaultFileName.Text))
                {
                    throw new Exception("Default file name is not valid. Please check that it do not contain any speacial characters etc.");
                }

                if(!IsFileLocationValid(tbMonitorSnapshotFileLocation.Text))
                {
                    throw new Exception("Given file location to monitor snapshot does not exist. Please select valid folder.");
                }
            }
            catch(Exception ex)
            {
                throw new Exception("Monitoring tab: " + ex.Message);
            }
        }

        /// <summary>
        /// Save Monitor tab's radiobuttons and some other stuff.
        /// </summary>
        private void SaveMonitorRadioButtonsAndStuff()
        {
            // Save Radio Button values
            if ((rbRecordPredefinedTime.IsChecked == true))
            {
                // OK and Apply call this before CheckValues, so these values reach MonitorOptions
                // even when validation then fails and the dialog stays open. The enums are stored
                // through int-typed properties.
                App.Options.MonitorOptions.StopCriteriaOption = (int)DCT.Settings.MonitoringOptions.StopCriteria.RecordPredefinedTime;
            }
            else
            {
                App.Options.MonitorOptions.StopCriteriaOption = (int)DCT.Settings.MonitoringOptions.StopCriteria.UseMaxSize;
            }

            // Only a checked style is written; when none of the four is checked,
            // DrawingStyleOption keeps its previous value.
            if (rbLinear.IsChecked == true)
            {
                App.Options.MonitorOptions.DrawingStyleOption = (int)DCT.Settings.MonitoringOptions.DrawingStyle.Linear;
            }
            else if (rbSteps.IsChecked == true)
            {
                App.Options.MonitorOptions.DrawingStyleOption = (int)DCT.Settings.MonitoringOptions.DrawingStyle.Steps;
            }
            else if (rbCenteredSteps.IsChecked == true)
            {
                App.Options.MonitorOptions.DrawingStyleOption = (int)DCT.Settings.MonitoringOptions.DrawingStyle.CenteredSteps;
            }
            else if (rbAutomatic.IsChecked == true)
            {
                App.Options.MonitorOptions.DrawingStyleOption = (int)DCT.Settings.MonitoringOptions.DrawingStyle.Automatic;
            }

            double value = 0;
            // Unparsable text leaves FileMaxSizeMb unchanged. That includes an empty box or
            // "12:5", which the input filter lets through because it allows colons. Parsing uses
            // the current culture, matching the ToString used when the box was filled.
            if (double.TryParse(tbMaxSize.Text, out value))
            {
                App.Options.MonitorOptions.FileMaxSizeMb = value;
            }

            TimeSpan tempTime = new TimeSpan();
            // The typed text itself is stored, not a normalized form, and only if
            // TimeSpan.TryParse accepts it. "01:30:00" is stored as written, and a bare number
            // such as "90" also parses, as 90 days, so it is stored too.
            if (TimeSpan.TryParse(tbTime.Text, out tempTime))
            {
                // The last lines of this method store the snapshot format by parsing the selected
                // name back to its enum number, then copy the snapshot path and default file name
                // as typed.
                App.Options.MonitorOptions.StopTime = tbTime.Text;
            }

            // Selected snapshot format.
            App.Options.MonitorOptions.SnapShotFormat = Convert.ToInt32(Enum.Parse(typeof(DCT.Settings.MonitoringOptions.SnapShotFormats), cbSnapshotFormat.SelectedItem.ToString()));

            // New snapshot saving path.
            App.Options.MonitorOptions.SnapFilePath = tbMonitorSnapshotFileLocation.Text;

            // Default name of snapshot file path.
            App.Options.MonitorOptions.SnapName = tbDefaultFileName.Text;
        }

        #endregion

        #region FaultDiagnostics

        /// <summary>
        /// Sets Fault Diagnostics tab settings values to UI.
        /// </summary>
        private void SelectFaultDiagnosticsCurrentSettings()
        {
            try
            {
                // Set open fault window automatically option checkbox.
                Binding openAutomaticallyB = new Binding("OpenAutomatically");
                // Three fault options are bound two-way to FaultOptions, so toggling them writes
                // through at once, the same as on the Application tab.
                openAutomaticallyB.Source = App.Options.FaultOptions;
                openAutomaticallyB.Mode = BindingMode.TwoWay;
                this.chOpenFaultWindowAuto.SetBinding(CheckBox.IsCheckedProperty, openAutomaticallyB);

                // Set confirm fault reset option checkbox.
                Binding confirmClearB = new Binding("ConfirmClear");
                confirmClearB.Source = App.Options.FaultOptions;
                confirmClearB.Mode = BindingMode.TwoWay;
                this.chConfirmFaultReset.SetBinding(CheckBox.IsCheckedProperty, confirmClearB);

                // Set load whole fault tree structure checkbox.
                Binding loadWholeB = new Binding("LoadWholeFaultTreeStructure");
                loadWholeB.Source = App.Options.FaultOptions;
                loadWholeB.Mode = BindingMode.TwoWay;
                this.cbLoadWholeFaultTreeStructure.SetBinding(CheckBox.IsCheckedProperty, loadWholeB);

                // Fills the default filter combo box and binds its index to
                // FaultOptions.DefaultAction.
                SelectDefaultFilter();

                m_FDlistTableColumns = new ObservableCollection<ComboBoxItem>();
                // Unlike the PV list, the fault column list uses FaultOptions.TableColumns
                // directly as its ItemsSource. Index and Active edits from the move and select-all
                // handlers land on that collection's items.
                FDlvTableColumns.ItemsSource = App.Options.FaultOptions.TableColumns;

                // Sort items.
                SortFDTableColumnItems();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select Fault diagnostics tab current settings. " + ex.Message);
            }
        }

        /// <summary>
        /// Select default filter action.
        /// </summary>
        private void SelectDefaultFilter()
        {
            // Four items in fixed order, with SelectedIndex bound to DefaultAction. A stored
            // DefaultAction of 0 selects the text for ID 0333, and 3 selects the one for ID 0258.
            try
            {
                cbDefaultFilter.Items.Clear();
                m_defaultFilterItems = new ObservableCollection<ComboBoxItem>();
                cbDefaultFilter.ItemsSource = m_defaultFilterItems;

                ComboBoxItem tempItem = new ComboBoxItem();
                tempItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0333");
                m_defaultFilterItems.Add(tempItem);

                tempItem = new ComboBoxItem();
                tempItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0256");
                m_defaultFilterItems.Add(tempItem);

                tempItem = new ComboBoxItem();
                tempItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0257");
                m_defaultFilterItems.Add(tempItem);

                tempItem = new ComboBoxItem();
                tempItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_0258");
                m_defaultFilterItems.Add(tempItem);

                // Bound after the items exist, so the stored index can select an item as soon as
                // the binding is applied.
                Binding defaultActionB = new Binding("DefaultAction");
                defaultActionB.Source = App.Options.FaultOptions;
                defaultActionB.Mode = BindingMode.TwoWay;
                cbDefaultFilter.SetBinding(Selector.SelectedIndexProperty, defaultActionB);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select fault filter. " + ex.Message);
            }
        }

        /// <summary>
        /// Sort fault diagnostics table column items by index.
        /// </summary>
        private void SortFDTableColumnItems()
        {
            try
            {
                // Remove duplicate sorting.
                FDlvTableColumns.Items.SortDescriptions.Clear();

                // Sort items by index.
                SortDescription sd = new SortDescription("Index", ListSortDirection.Ascending);
                // Same single ascending sort on Index as the PV list; Refresh re-applies it after
                // Index values change.
                FDlvTableColumns.Items.SortDescriptions.Add(sd);
                FDlvTableColumns.Items.Refresh();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to sort FD table column items. " + ex.Message);
            }
        }

        /// <summary>
        /// Checks fault diagnostics tab selections
        /// </summary>
        private void CheckFaultDiagnosticsTabValues()
        {
            try
            {
                // Same rule as the PV tab: at least one fault column must stay active.
                if (!this.IsSomeFDTableColumnChecked())
                {
                    throw new Exception("At least one table column must be checked. Please check column selections.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Fault Diagnostics tab: " + ex.Message);
            }
        }

        /// <summary>
        /// Check if some of Fault Diagnostics table column selections is checked.
        /// </summary>
        /// <returns>True if some table column selection is checked, false if no table column is checked.</returns>
        private bool IsSomeFDTableColumnChecked()
        {
            try
            {
                // Returns true at the first active column, and false for an empty list.
                foreach (ColumnOption column in this.FDlvTableColumns.Items)
                {
                    if (column.Active)
                        return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to check FD table column selections. " + ex.Message);
            }
        }

        #endregion

        #region Datalogger

        /// <summary>
        /// Sets Datalogger tab settings values to UI.
        /// </summary>
        private void SelectDataloggerCurrentSettings()
        {
        }

        #endregion

        #endregion

        #region Event_Handling

        /// <summary>
        /// Points the help system at the Options page once the window has loaded; F1 opens that
        /// page through DCTSettingsDialog_PreviewKeyUp.
        /// </summary>
        private void DCTSettingsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            App.Help.UpdatePage(HelpManager.HelpPages.Options);
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            throw new Exception("Help not implemented yet!");
        }

        /// <summary>
        /// Copies the monitoring controls into options first, then validates. On failure the dialog
        /// stays open. Setting DialogResult requires the dialog to have been shown with ShowDialog.
        /// Unlike Apply, OK neither raises ApplySettingsEvent nor calls SaveOptions here.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            SaveMonitorRadioButtonsAndStuff();

            if (CheckValues())
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Order matters: monitor values are copied, the tabs are validated, listeners are told
        /// through ApplySettingsEvent, the language message is shown if needed, and only then are
        /// options saved. A failed check returns before any of the later steps.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            SaveMonitorRadioButtonsAndStuff();

            if(!CheckValues())
            {
                return;
            }

            // The event may have no subscribers, so it is raised only when the delegate is not
            // null.
            if (ApplySettingsEvent != null)
            {
                ApplySettingsEvent();
            }

            if (m_languageChanged)
            {
                UpdateLanguage();
            }

            App tempApp = Application.Current as App;
            tempApp.SaveOptions();
        }

        /// <summary>
        /// Reloads options, which pairs with the SaveOptions call made in the constructor before
        /// any two-way binding could change them.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            App tempApp = Application.Current as App;
            tempApp.LoadOptions();
        }

        /// <summary>
        /// Set event to notify reciever window of settings change and also to initialize all events.
        /// </summary>
        public event ApplySettingsDelegate ApplySettingsEvent;

        /// <summary>
        /// Keeps m_currentTab, and so CurrentTab, in step with the tab the user is viewing.
        /// </summary>
        private void DCTSettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_currentTab = GetCurrentTab();
        }

        /// <summary>
        /// Maps the chosen display text back to a language file name and stores it in
        /// AppOptions.Language. If no language matches, Language keeps its old value, but the
        /// change flag is still set.
        /// </summary>
        private void comboDCTLang_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_initializingWindow)
            {
                List<Language> availableLanguages = m_languageManager.GetAvailableLanguages();

                foreach (Language language in availableLanguages)
                {
                    if (language.LanguageCountryRegion == ((ComboBoxItem)comboDCTLang.SelectedItem).Content.ToString())
                    {
                        App.Options.AppOptions.Language = language.FileName;
                    }
                }

                m_languageChanged = true;
            }
        }

        /// <summary>
        /// Event of VCX packages location text change. Stores entered folder path to options.
        /// </summary>
        private void vcxPackagesLocationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes VCXFolderPath on every text change, alongside the two-way binding on the same
            // text box.
            App.Options.ParameterAndValueOptions.VCXFolderPath = this.vcxPackagesLocationTextBox.Text;
        }

        /// <summary>
        /// Event of Browse VCX packages button clicked. Open folder browse dialog.
        /// </summary>
        private void browseVCXPackagesLocationButton_Click(object sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder picker. Assigning the chosen path to the text box runs
            // the TextChanged handler and the binding, so the option updates too.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                vcxPackagesLocationTextBox.Text = dialog.SelectedPath;
            }
        }

        #region Parameter tab columns

        /// <summary>
        /// Swaps the selected row with the one above by changing their Index values, then re-sorts.
        /// For example, with the selected row at Index 2 and the row above at Index 1, the one
        /// above becomes 2 and the selected becomes 1, and the sort swaps them. This relies on
        /// neighbouring rows having consecutive Index values in display order.
        /// </summary>
        private void PVMoveUpButtonCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((ColumnOption)PVlvTableColumns.Items[PVlvTableColumns.SelectedIndex - 1]).Index++;
            ((ColumnOption)PVlvTableColumns.Items[PVlvTableColumns.SelectedIndex]).Index--;
            SortPVTableColumnItems();
        }

        /// <summary>
        /// Disabled until the window is initialized, when nothing is selected (-1), and for the
        /// first row, so the Execute handler never reads the row before index 0.
        /// </summary>
        private void PVMoveUpButtonCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;

            if(this.IsInitialized)
            {
                if (PVlvTableColumns.SelectedIndex != -1 && PVlvTableColumns.SelectedIndex != 0)
                {
                    canExecute = true;
                }
            }
           
            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Mirror of move up: the row below loses 1 and the selected row gains 1. With Index values
        /// 3 and 4, they become 4 and 3 and swap after sorting.
        /// </summary>
        private void PVMoveDownButtonCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((ColumnOption)PVlvTableColumns.Items[PVlvTableColumns.SelectedIndex + 1]).Index--;
            ((ColumnOption)PVlvTableColumns.Items[PVlvTableColumns.SelectedIndex]).Index++;
            SortPVTableColumnItems();
        }

        /// <summary>
        /// Disabled for no selection and for the last row, at Count - 1, so the Execute handler
        /// never reads past the end. With three rows, index 2 cannot move down.
        /// </summary>
        private void PVMoveDownButtonCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            if(this.IsInitialized)
            {
                int largestItemIndex = PVlvTableColumns.Items.Count - 1;
                if (PVlvTableColumns.SelectedIndex != -1 && PVlvTableColumns.SelectedIndex != largestItemIndex)
                {
                    canExecute = true;
                }
            }
           
            e.CanExecute = canExecute;
        }

        #endregion

        /// <summary>
        /// Enables the class list only for the select-classes choice. Any other selected text
        /// throws, and the catch rethrows with the same message only.
        /// </summary>
        private void cbUploadClasses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string selectedOption = ((ComboBoxItem)cbUploadClasses.SelectedItem).Content.ToString();

                if (selectedOption.Equals(m_uploadClassesULEOption))
                {
                    lvUploadClasses.IsEnabled = false;
                }
                else if (selectedOption.Equals(m_uploadClassesSelectClassesOption))
                {
                    lvUploadClasses.IsEnabled = true;
                }
                else
                {
                    throw new Exception("Unidentified option found from the upload classes combobox.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Select all parameter and values tab table columns, when _All_ check box is checked.
        /// </summary>
        private void SelectAllPVTableColumns(object sender, EventArgs e)
        {
            // Sets Active on every PV column, then refreshes the list so the rows show the new
            // values.
            try
            {
                foreach (ColumnOption tempColumn in this.PVlvTableColumns.Items)
                {
                    tempColumn.Active = true;
                }

                PVlvTableColumns.Items.Refresh();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select all PV table columns. " + ex.Message);
            }
        }

        /// <summary>
        /// Deselect all parameter and values tab table columns, when _All_ check box is unchecked.
        /// </summary>
        private void DeselectAllPVTableColumns(object sender, EventArgs e)
        {
            // Clears Active on every PV column. CheckValues will then refuse OK and Apply until
            // one column is checked again.
            try
            {
                foreach (ColumnOption tempColumn in this.PVlvTableColumns.Items)
                {
                    tempColumn.Active = false;
                }

                PVlvTableColumns.Items.Refresh();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to deselect all PV table columns. " + ex.Message);
            }
        }

        /// <summary>
        /// Check new width value for parameter and values table columns.
        /// </summary>
        private void CheckWidthValue(object sender, EventArgs e)
        {
            try
            {
                // Validates a width box on each change. Empty or unparsable text turns it red and
                // disables OK and Apply. A parsable value restores the colours and enables both. A
                // width of 0 is replaced with the text "NaN", which double.TryParse also accepts
                // in cultures whose NaN symbol is "NaN".
                TextBox temp = (TextBox)sender;

                double newWidth = 0;

                if (temp.Text.Equals(string.Empty))
                {
                    temp.Background = Brushes.Red;
                    temp.Foreground = Brushes.White;

                    this.OKButton.IsEnabled = false;
                    this.ApplyButton.IsEnabled = false;
                }
                else
                {
                    temp.Background = Brushes.White;

                    if (!double.TryParse(temp.Text, out newWidth))
                    {
                        temp.Background = Brushes.Red;
                        temp.Foreground = Brushes.White;

                        this.OKButton.IsEnabled = false;
                        this.ApplyButton.IsEnabled = false;
                    }
                    else
                    {
                        temp.Background = Brushes.White;
                        temp.Foreground = Brushes.Black;

                        this.OKButton.IsEnabled = true;
                        this.ApplyButton.IsEnabled = true;

                        // Only an exact zero is replaced. For example, "0" or "00" becomes "NaN",
                        // while "0:5" never reaches this point because it fails TryParse above.
                        if (newWidth == 0)
                        {
                            temp.Text = "NaN";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to set new column width. " + ex.Message);
            }
        }

        /// <summary>
        /// Preview width input event.
        /// </summary>
        private void PreviewWidthInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a character other than a digit or colon, so
            // letters and dots never reach the width box.
            e.Handled = !AreAllCharsDigits(e.Text);
        }

        /// <summary>
        /// The space key is blocked here because a WPF TextBox does not report a space through
        /// PreviewTextInput, so the digit filter alone would let it through.
        /// </summary>
        private void PreviewWidthKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Select all upload classes, when _All_ check box is checked.
        /// </summary>
        private void SelectAllUploadClasses(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Deselect all upload classes, when _All_ check box is unchecked.
        /// </summary>
        private void DeselectAllUploadClasses(object sender, EventArgs e)
        {
        }

        #region Fault table columns

        /// <summary>
        /// Unlike the PV version, this assigns positions rather than adjusting by one. With the
        /// selected row at 3, the row above gets Index 3 and the selected row gets 2, then the list
        /// is re-sorted. This assumes Items is in sorted order, so positions match display order.
        /// </summary>
        private void FDMoveUpButtonCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((ColumnOption)FDlvTableColumns.Items[FDlvTableColumns.SelectedIndex - 1]).Index = FDlvTableColumns.SelectedIndex;
            ((ColumnOption)FDlvTableColumns.Items[FDlvTableColumns.SelectedIndex]).Index = FDlvTableColumns.SelectedIndex - 1;
            SortFDTableColumnItems();
        }

        /// <summary>
        /// Same limits as PVMoveUpButtonCmdCanExecute, no selection and first row, but without the
        /// IsInitialized check.
        /// </summary>
        private void FDMoveUpButtonCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            if (FDlvTableColumns.SelectedIndex != -1 && FDlvTableColumns.SelectedIndex != 0)
            {
                canExecute = true;
            }
            e.CanExecute = canExecute;
        }

        /// <summary>
        /// With the selected row at 2, the row below gets Index 2 and the selected row gets 3, then
        /// the list is re-sorted.
        /// </summary>
        private void FDMoveDownButtonCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ((ColumnOption)FDlvTableColumns.Items[FDlvTableColumns.SelectedIndex + 1]).Index = FDlvTableColumns.SelectedIndex;
            ((ColumnOption)FDlvTableColumns.Items[FDlvTableColumns.SelectedIndex]).Index = FDlvTableColumns.SelectedIndex + 1;
            SortFDTableColumnItems();
        }

        /// <summary>
        /// Disabled for no selection and for the last row, so the Execute handler never indexes
        /// past Count - 1.
        /// </summary>
        private void FDMoveDownButtonCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExecute = false;
            int largestItemIndex = FDlvTableColumns.Items.Count - 1;
            if (FDlvTableColumns.SelectedIndex != -1 && FDlvTableColumns.SelectedIndex != largestItemIndex)
            {
                canExecute = true;
            }
            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Select all fault diagnostics tab columns, when _All_ check box is checked.
        /// </summary>
        private void SelectAllFDTableColumns(object sender, EventArgs e)
        {
            // Sets Active on every fault column and refreshes the list so the rows redraw.
            try
            {
                foreach (ColumnOption tempColumn in this.FDlvTableColumns.Items)
                {
                    tempColumn.Active = true;
                }

                FDlvTableColumns.Items.Refresh();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to select all FD table columns. " + ex.Message);
            }
        }

        /// <summary>
        /// Deselect all fault diagnostics tab table columns, when _All_ check box is unchecked.
        /// </summary>
        private void DeselectAllFDTableColumns(object sender, EventArgs e)
        {
            // Clears Active on every fault column, so the Fault Diagnostics check then fails until
            // one is checked again.
            try
            {
                foreach (ColumnOption tempColumn in this.FDlvTableColumns.Items)
                {
                    tempColumn.Active = false;
                }

                FDlvTableColumns.Items.Refresh();
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to deselect all FD table columns. " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Check if key pressed input char is digit.
        /// </summary>        
        private void tbMBsize_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digit-or-colon filter as the width boxes.
            e.Handled = !AreAllCharsDigits(e.Text);
        }

        /// <summary>
        /// Check if key pressed input char is digit and that resulted double is not bigger than limit set for it.
        /// </summary>        
        private void tbUseMaxSize_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects non-digit input, and also rejects a digit that would push the size above the
            // known limit. The candidate is built as if the text were appended at the end,
            // whatever the caret position. For example, with a limit of 5000 and "600" in the box,
            // typing "0" gives 6000 and is refused, while "5" gives 6005 and is refused as well.
            bool handled = false;

            if(AreAllCharsDigits(e.Text))
            {
                // The limit applies only when GetMaxTempFileSize produced a value other than -1;
                // otherwise any digits are allowed.
                double value = 0;

                // Check if resulted double is larger than limit and check if limit is avaliable (not -1).
                if (double.TryParse(tbMaxSize.Text + e.Text, out value) && m_MonitorTempFileMaxSize != -1 && m_MonitorTempFileMaxSize < value) 
                {
                    handled = true;
                }
            }
            else
            {
                handled = true;
            }

            e.Handled = handled;
        }

        #region MonitorRecordingSettings

        /// <summary>
        /// Get max temporary recording file size.
        /// </summary>
        /// <returns>Max size or -1, if some error occurs.</returns>
        private double GetMaxTempFileSize()
        {
            // The limit is free space minus twice the RAM size. For example, 100000 MB free and
            // 16384 MB of RAM gives 67232 MB. If either lookup returned -1, the result is -1,
            // which callers treat as no known limit.
            double freeSpaceInMB = GetAvailableSpaceInMB();
            double RAMSize = GetRAMSizeInMB();

            if (freeSpaceInMB != -1 && RAMSize != -1)
            {
                return freeSpaceInMB - (2 * RAMSize);
            }

            return -1;
        }

        /// <summary>
        /// Get available space of drive where DCT settings location is set in MB.
        /// </summary>
        /// <returns>Available space of drive in MB, if some error occurs return -1.</returns>
        private double GetAvailableSpaceInMB()
        {
            // Takes the first character of RecordingFilePath as the drive letter. A path such as
            // "\\\\server\\share" gives '\\', which DriveInfo rejects, and the exception is
            // swallowed so -1 is returned. An empty path also returns -1.
            string path = App.Options.MonitorOptions.RecordingFilePath;

            if (path.Length > 0)
            {
                try
                {
                    string driveLetter = path[0].ToString();
                    DriveInfo driveInfo = new DriveInfo(driveLetter);
                    if (driveInfo != null)
                    {
                        // AvailableFreeSpace is a long divided by an integer, so the result is
                        // whole megabytes before it becomes a double. For example, 1572864 bytes
                        // yields 1, not 1.5.
                        return driveInfo.AvailableFreeSpace / 1048576;
                    }
                }
                catch (Exception)
                {
                }
            }

            return -1;
        }

        /// <summary>
        /// Get RAM size of this PC.
        /// </summary>
        /// <returns>RAM size in MB.</returns>
        private double GetRAMSizeInMB()
        {
            try
            {
                // Reads TotalPhysicalMemory in bytes from the first Win32_ComputerSystem WMI
                // object and converts it to MB, keeping the fraction. For example, 17179869184
                // bytes gives 16384. No result or any failure returns -1.
                ManagementObjectSearcher search = new ManagementObjectSearcher("Select * From Win32_ComputerSystem");

                foreach (ManagementObject res in search.Get())
                {
                    double bytes = Convert.ToDouble(res["TotalPhysicalMemory"]);
                    return (bytes / 1024) / 1024;
                }
            }
            catch (Exception)
            {
            }

            return -1;
        }

        /// <summary>
        /// The hour, minute and second boxes share the digit-or-colon filter.
        /// </summary>
        private void tbHH_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllCharsDigits(e.Text);
        }

        private void tbMM_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllCharsDigits(e.Text);
        }

        private void tbSS_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllCharsDigits(e.Text);
        }

        #endregion

        #region Monitoring preferences

        /// <summary>
        /// Colours the path green when the folder exists and red otherwise, using the same test
        /// CheckMonitorTabValues applies on OK and Apply.
        /// </summary>
        private void tbMonitorSnapshotFileLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsFileLocationValid(tbMonitorSnapshotFileLocation.Text))
            {
                tbMonitorSnapshotFileLocation.Foreground = new SolidColorBrush(Colors.Green);
            }
            else
            {
                tbMonitorSnapshotFileLocation.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        /// <summary>
        /// Event for browse button for monitor snapshot file location.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BrowseMonitorSnapshotFileLocationButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigning the chosen folder runs tbMonitorSnapshotFileLocation_TextChanged, which
            // recolours the text.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbMonitorSnapshotFileLocation.Text = dialog.SelectedPath;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The tab argument is applied only after all tabs are filled, so opening on any tab shows
        /// loaded values.
        /// </summary>
        public DCTSettingsDialog(SettingDialogTab currentTab)
        {
            try
            {
                // Stays true until the current settings and tab are selected, so setup does not
                // mark the language as changed.
                m_initializingWindow = true;

                this.InitializeComponent();

                //Hide package programs if not debug
                if (!((App)Application.Current).Debug)
                {
                    // Hidden keeps the row's layout space, whereas Collapsed would remove it.
                    vcxPackagesLocationStackPanel.Visibility = Visibility.Hidden;
                }
              
                string exePath = AppDomain.CurrentDomain.BaseDirectory;
                // The icon file is resolved from the application base folder, not the current
                // directory.
                this.Icon = WPFTools.LoadIconFromFile(System.IO.Path.Combine(exePath, @"Images\options.png"));

                // Get temporary file size.
                m_MonitorTempFileMaxSize = GetMaxTempFileSize();

                // The temporary file limit is computed just above because SetLanguageSpecificData
                // appends it to the size label, and tbUseMaxSize_PreviewTextInput later enforces
                // it.
                m_languageManager = App.Language;
                
                SetLanguageSpecificData();

                App tempApp = Application.Current as App;
                // Options are saved before any binding exists, so Cancel's LoadOptions returns to
                // the state the dialog opened with.
                tempApp.SaveOptions();

                // Fills the controls after the captions, so values such as the snapshot path
                // replace caption text put in the same controls.
                SelectCurrentSettings();

                SelectTabItem(currentTab);

                m_initializingWindow = false;

                // The Loaded and PreviewKeyUp handlers are attached only after setup has
                // succeeded.
                this.Loaded += new RoutedEventHandler(DCTSettingsDialog_Loaded);
                this.PreviewKeyUp += new KeyEventHandler(DCTSettingsDialog_PreviewKeyUp);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to initialize settings dialog. " + ex.Message);
            }
        }

        /// <summary>
        /// PreviewKeyUp tunnels from the window down, so F1 opens the Options help page whichever
        /// control has focus.
        /// </summary>
        void DCTSettingsDialog_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                App.Help.OpenPage(HelpManager.HelpPages.Options);
            }
        }

        /// <summary>
        /// Get currently selected tab.
        /// </summary>
        public SettingDialogTab CurrentTab { get { return m_currentTab; } }

        /// <summary>
        /// Registers the application for startup with the "silent" argument, under the name of
        /// company plus product. The executable path comes from the assembly CodeBase URI,
        /// converted to a local path. If registration fails, an error event is reported, and the
        /// check box stays checked.
        /// </summary>
        private void cbPreloadComponents_Checked(object sender, RoutedEventArgs e)
        {
            if (!StartupRegistryManager.SetStartupProjectRegistry(App.GetCompanyName() + " " + App.GetProductName(), new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath, new List<string>() { "silent" }))
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("REGISTRY1"), DCTEvent.EventType.Error));
                e.Handled = false;
            }
        }

        /// <summary>
        /// Removes the startup entry under the same name. A failure is reported the same way, and
        /// the check box stays cleared.
        /// </summary>
        private void cbPreloadComponents_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!StartupRegistryManager.RemoveStartupProjectRegistry(App.GetCompanyName() + " " + App.GetProductName()))
            {
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("REGISTRY1"), DCTEvent.EventType.Error));
                e.Handled = false;
            }
        }
    }
}
