/*
 * Edits a data logger's recording setup for one drive in a WPF window: the signal list with at
 * most one trigger row, the trigger operator with its limits, bitmask and fault ID, and storage,
 * overwrite, mode, trigger position and sample rate. InitView copies the DLSettings held in
 * m_Settings into the controls. GetSettingsFromUI builds a fresh DLSettings back from them,
 * reports any problem and returns null on failure. Loading from the data logger, from its logged
 * files or from a .vdl file replaces m_Settings and calls InitView. Saving sends the built
 * settings to the data logger or writes them to a file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using GalbeVan;
using RendaNia;
using RendaNia.EventReporting;
using DataLogger;

namespace DCT
{
    public partial class DataLoggerSettings : Window
    {
        /// <summary>
        /// Maps each operator's combo text (symbol plus localized name) to its OperatorType. The
        /// keys themselves are the combo items, so the selected string is looked up here to get the
        /// operator back.
        /// </summary>
        Dictionary<string, OperatorType> m_Operands;
        /// <summary>
        /// Settings shown by the window. InitView reads it and the load handlers replace it, while
        /// saving builds a separate object from the controls rather than changing this one.
        /// </summary>
        DLSettings m_Settings;
        /// <summary>
        /// May be null. In that case the default-settings button is disabled and the menus leave
        /// out every data-logger entry. Handlers that cast it require the concrete
        /// DataLogger.DataLogger type.
        /// </summary>
        DLObjectInterface m_DataLogger;
        /// <summary>
        /// Supplies the drive name for reported events and the signal-type and signal-validation
        /// queries, and is passed to every signal row.
        /// </summary>
        Drive m_Drive;

        public DataLoggerSettings(Drive drive, DLObjectInterface datalogger, DLSettings settings)
        {
            m_DataLogger = datalogger;
            m_Settings = settings;
            m_Drive = drive;

            // Each key must be unique, since a duplicate key makes the collection initializer
            // throw. The symbol prefix keeps keys apart even if two localized names happen to
            // match.
            m_Operands = new Dictionary<string, OperatorType>()
            {
                {"!= "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0033"),OperatorType.Different},            
                {"== "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0034"), OperatorType.Equal},
                {"v= "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0035"), OperatorType.Rising},
                {">= "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0036"),OperatorType.GreaterOrEqual},            
                {">  "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0037"),OperatorType.GreaterThan},
                {"c1<x||x<c2 "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0038"), OperatorType.GreaterThanOneOrLessThanTwo},
                {"<= "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0039"),OperatorType.LessOrEqual},  
                {"<  "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0040"),OperatorType.LessThan},
                {"c1>x>c2 "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0041"),OperatorType.LessThanOneAndGreaterThanTwo},
                {"^= "+App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0042"),OperatorType.Falling}            
            };
            
            // Must run first because Localize and InitView write to the named controls it creates.
            InitializeComponent();
            Localize();
            InitView();
            if (m_DataLogger != null)
            {
                // Runs after Localize, so it replaces the localized unit text. With a base
                // interval of 50 the label reads "* 50us". Without a data logger the localized
                // unit stays.
                locLabelSamplerateUnit.Content = "* " + m_DataLogger.DataLoggerBaseInterval.Interval + "us";
            }

            
        }

        /// <summary>
        /// Update the view from the settings object
        /// </summary>
        private void InitView()
        {
            // Everything is reset first because InitView is also called after each load, and the
            // loops below only set what the new settings contain.
            listSignals.Items.Clear();
            cmbDisk.Items.Clear();
            cmbMode.Items.Clear();
            cmbOperand.Items.Clear();
            cmbOverwrite.Items.Clear();
            editLimit1.Text = string.Empty;
            editLimit2.Text = string.Empty;
            editBitmask.Text = string.Empty;
            editFaultTriggerID.Text = string.Empty;
            checkFaultTrigger.IsChecked = false;
            checkTrigger.IsChecked = false;
            
            // Populate Triggers
            DataLoggerSettingsSignal dsignal;
            
            // Triggers
            foreach (var trigger in m_Settings.Triggers)
            {
                // Trigger entries with a signal category become trigger rows in the list.
                // Constants, the fault ID and the bitmask fill the trigger edit boxes instead.
                switch (trigger.ActualCategory)
                {
                    case SignalCategoryType.VariableName:
                    case SignalCategoryType.MTR:
                    case SignalCategoryType.ID:
                    case SignalCategoryType.RAM:
                        {
                            // This value is overwritten by CheckTrigger at the end, which derives
                            // the check box from whether any row is marked as trigger.
                            checkTrigger.IsChecked = true;
                            dsignal = new DataLoggerSettingsSignal(m_Drive, trigger);
                            dsignal.IsTrigger = true;
                            listSignals.Items.Add(dsignal);
                            break;
                        }
                    case SignalCategoryType.Constant:
                        {
                            // Constants fill the limits in arrival order: the first goes to Limit
                            // 1 and the second to Limit 2, and any further one overwrites Limit 2.
                            // GetSettingsFromUI writes them in that same order.
                            if (editLimit1.Text.Length == 0)
                            {
                                editLimit1.Text = trigger.Signal;
                            }
                            else
                            {
                                editLimit2.Text = trigger.Signal;
                            }
                            break;
                        }
                    case SignalCategoryType.FaultID:
                        {
                            checkFaultTrigger.IsChecked = true;
                            editFaultTriggerID.Text = trigger.Signal;
                            break;
                        }
                    case SignalCategoryType.BitMask:
                        {
                            // Stored bitmasks carry a "0x" prefix that the edit box's input filter
                            // does not accept, since it parses bare hex. The prefix is stripped
                            // here and added back when saving, so "0x1F" shows as "1F".
                            editBitmask.Text = trigger.Signal.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? trigger.Signal.Substring(2) : trigger.Signal;
                            break;
                        }

                }
            }

            // Signals
            DataLoggerSettingsSignal signal;
            // Plain signals are listed after the trigger rows, and their order in the list is the
            // order in which GetSettingsFromUI saves them.
            foreach (DLSignal dlsignal in m_Settings.Signals)
            {
                signal = new DataLoggerSettingsSignal(m_Drive, dlsignal);                
                listSignals.Items.Add(signal);
            }
                        
            int id;
            foreach (var item in m_Operands)
            {
                // Each key is added as an item, and the one matching the config operator is
                // selected. If none matches, nothing is selected, and with the trigger on,
                // GetSettingsFromUI then fails its operator lookup and reports it.
                id = cmbOperand.Items.Add(item.Key);
                if (item.Value == m_Settings.Config.Operator)
                {
                    cmbOperand.SelectedIndex = id;
                }
            }
            // Shows the trigger condition as text built from the loaded settings.
            // btnOpConditionUpdate_Click later refreshes it from the controls.
            editOpCondition.Content = m_Settings.GetTriggerAsString();
                       
            cmbDisk.Items.Add(new ComboBoxItem() { Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0043") });
            cmbDisk.Items.Add(new ComboBoxItem() { Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0044") });
            // Combo indexes encode the enums. Index 0 is Flash, Yes or Auto, and
            // GetSettingsFromUI reads them back with the same mapping, so the item order must not
            // change.
            if (m_Settings.Config.Disk == MemoryType.Flash)
            {
                cmbDisk.SelectedIndex = 0;
            }
            else
            {
                cmbDisk.SelectedIndex = 1;
            }

            cmbOverwrite.Items.Add(new ComboBoxItem() { Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0045") });
            cmbOverwrite.Items.Add(new ComboBoxItem() { Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0046") });
            if (m_Settings.Config.OverWrite == OverWriteType.Yes)
            {
                cmbOverwrite.SelectedIndex = 0;
            }
            else
            {
                cmbOverwrite.SelectedIndex = 1;
            }
                        
            cmbMode.Items.Add(new ComboBoxItem() { Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0047") });
            cmbMode.Items.Add(new ComboBoxItem() { Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0048") });
            if (m_Settings.Config.Mode == TriggerMode.Auto)
            {
                cmbMode.SelectedIndex = 0;
            }
            else
            {
                cmbMode.SelectedIndex = 1;
            }
            // GetSettingsFromUI turns the slider value back into a byte with Convert.ToByte.
            sliderTrigger.Value = m_Settings.Config.TriggerPosition;
            editSampleRate.Text = m_Settings.Config.SampleRate.ToString();

            if (m_DataLogger == null)
            {
                locBtnDefaultSettings.IsEnabled = false;
            }

            // Runs last so the overall trigger check box reflects the trigger rows just added,
            // replacing the value set inside the trigger loop.
            CheckTrigger();
        }

        /// <summary>
        /// Builds a new DLSettings from the controls and validates it as it goes. Every failure is
        /// reported as an event and gives null, whether it is an exception or a failed
        /// trigger-condition check. Exceptions include a non-numeric or over-65535 sample rate, or
        /// no operator selected while the trigger is on. Callers must test for null before using
        /// the result.
        /// </summary>
        private DLSettings GetSettingsFromUI()
        {
            try
            {
                CultureInfo culture = CultureInfo.InvariantCulture;
                NumberFormatInfo numberFormat = (NumberFormatInfo)culture.NumberFormat.Clone();

                DLSettings settingstoload = new DLSettings();
                settingstoload.Triggers.Clear(); // Load triggers from UI

                // Trigger rows are not added to Signals. They become DLTrigger entries below, and
                // only when the trigger check box is on.
                for (int i = 0; i < listSignals.Items.Count; i++)
                {
                    DataLoggerSettingsSignal item = (DataLoggerSettingsSignal)listSignals.Items[i];
                    if (!item.IsTrigger)
                    {
                        settingstoload.Signals.Add(item.Signal);
                    }
                }

                // With the trigger off, the trigger row, limits and bitmask are all left out,
                // though the fault trigger below can still be added.
                if (checkTrigger.IsChecked == true)
                {
                    settingstoload.Config.Operator = m_Operands[cmbOperand.SelectedItem as string];

                    for (int i = 0; i < listSignals.Items.Count; i++)
                    {
                        DataLoggerSettingsSignal item = (DataLoggerSettingsSignal)listSignals.Items[i];
                        if (item.IsTrigger)
                        {
                            // Triggers are added in a fixed order: trigger signal, Limit 1, then
                            // Limit 2 or the bitmask, then the fault ID. InitView relies on the
                            // constants arriving as Limit 1 before Limit 2.
                            settingstoload.Triggers.Add(new DLTrigger(item.Signal));
                        }
                    }

                    if (editLimit1.Text.Length > 0)
                    {
                        DLTrigger temptrigger = new DLTrigger("", SignalCategoryType.Constant, "");
                        temptrigger.Signal = editLimit1.Text.ToString(numberFormat);
                        settingstoload.Triggers.Add(temptrigger);
                    }

                    // Range operators use Limit 2 as their second bound, and every other operator
                    // may pair Limit 1 with a bitmask. This matches which box
                    // cmbOperand_SelectionChanged enables. For example, "c1>x>c2" with limits 10
                    // and 20 adds two constants and no bitmask.
                    OperatorType notBitmaskType = m_Operands[cmbOperand.SelectedItem as string];

                    if (notBitmaskType == OperatorType.LessThanOneAndGreaterThanTwo || notBitmaskType == OperatorType.GreaterThanOneOrLessThanTwo)
                    {
                        if (editLimit2.Text.Length > 0)
                        {
                            DLTrigger temptrigger = new DLTrigger("", SignalCategoryType.Constant, "");
                            temptrigger.Signal = editLimit2.Text.ToString(numberFormat);
                            settingstoload.Triggers.Add(temptrigger);
                        }
                    }
                    else if (editLimit1.Text.Length > 0 && editBitmask.Text.Length > 0)
                    {
                        // The bitmask is saved only together with Limit 1, so a bitmask with an
                        // empty Limit 1 is dropped. The prefix restores the "0x" that InitView
                        // strips.
                        DLTrigger temptrigger = new DLTrigger("0x" + editBitmask.Text, SignalCategoryType.BitMask, "");
                        settingstoload.Triggers.Add(temptrigger);
                    }
                }

                // Independent of the signal trigger check box: a checked fault trigger is saved
                // even when there is no trigger row.
                if (checkFaultTrigger.IsChecked == true)
                {
                    settingstoload.Triggers.Add(new DLTrigger(editFaultTriggerID.Text, SignalCategoryType.FaultID, ""));
                }

                // Index 0 maps to Flash, Yes and Auto, the same mapping InitView uses when
                // selecting them.
                if (cmbDisk.SelectedIndex == 0)
                {
                    settingstoload.Config.Disk = MemoryType.Flash;
                }
                else
                {
                    settingstoload.Config.Disk = MemoryType.RAM;
                }

                if (cmbOverwrite.SelectedIndex == 0)
                {
                    settingstoload.Config.OverWrite = OverWriteType.Yes;
                }
                else
                {
                    settingstoload.Config.OverWrite = OverWriteType.No;
                }

                if (cmbMode.SelectedIndex == 0)
                {
                    settingstoload.Config.Mode = TriggerMode.Auto;
                }
                else
                {
                    settingstoload.Config.Mode = TriggerMode.Single;
                }

                // Convert.ToByte rounds the slider value to the nearest integer, with halves going
                // to even. It throws OverflowException outside 0 to 255, which the catch reports.
                settingstoload.Config.TriggerPosition = Convert.ToByte(sliderTrigger.Value);
                // Throws FormatException on empty text and OverflowException above 65535. The
                // input filters only check single keystrokes, so these cases surface here and are
                // caught.
                settingstoload.Config.SampleRate = Convert.ToUInt16(editSampleRate.Text);

                // Rejects zero values that the text-change guard lets through, such as "00".
                if (settingstoload.Config.SampleRate == 0)
                {
                    throw new Exception("Sample rate cannot be zero.");
                }

                // At most 8 recorded signals are allowed. Trigger rows do not count because they
                // were left out of Signals.
                if (settingstoload.Signals.Count > 8)
                {
                    throw new Exception("Too many signals!");
                }

                // On failure, the check runs a second time only to fetch its exception message for
                // the report.
                if (settingstoload.ValidateTriggerConditions().OperationSuccessful)
                {
                    return settingstoload;
                }
                else
                {
                    EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0049") + Environment.NewLine + settingstoload.ValidateTriggerConditions().Exception.Message, m_Drive.DriveName, DCTEvent.EventType.Light));
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception above, including a failed operator lookup, is reported under the
                // same header text as a failed trigger check, and the method returns null.
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0049") + Environment.NewLine + EventDefinitionManager.FormatException(ex.Message), m_Drive.DriveName, DCTEvent.EventType.Light)); return null; }
        }

        /// <summary>
        /// Change Variable based constants from floating point to integers.
        /// </summary>
        /// <param name="settings"></param>
        private void ValidateLoadedSettings(DLSettings settings)
        {
            // Only a non-null trigger variable whose drive signal type code is 10 has its
            // constants converted. This is the counterpart of the ConvertConstantsToREAL4 call in
            // ValidateTrigger, applied under the same type code.
            if (settings.TriggerVariable != null && m_Drive.DriveCommunication.GetSignalType(settings.TriggerVariable) == 10)
            {
                settings.ConvertConstantsFromREAL4();
            }
        }

        /// <summary>
        /// Check against the drive indexes
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        private bool ValidateSettingsFromDrive(DLSettings settings)
        {
            List<DLSignal> notfound;
            // The drive returns the signals it could not find. Their names are appended one per
            // line after the localized header, so two missing signals give the header followed by
            // two lines.
            if (!m_Drive.DriveCommunication.ValidateDataLoggerSettingSignals(settings, out notfound))
            {
                string notfoundString = string.Empty;
                foreach (DLSignal item in notfound)
                {
                    notfoundString += Environment.NewLine + item.Signal;
                }
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0051") + notfoundString, App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0050"), DCTEvent.EventType.Light));
                // SaveCurrent_Click calls this only after the data logger has rejected the
                // settings, to show which signals the drive does not know.
                return false;
            }
            return true;
        }

        #region Event Handlers

        private void LoadCurrent_Click(object sender, RoutedEventArgs e)
        {
            // Reached only from the load menu, which offers this item only when m_DataLogger is
            // not null.
            var returnvalue = m_DataLogger.GetCurrentSettings();
            if (returnvalue.OperationSuccessful)
            {
                m_Settings = returnvalue.ReturnValue;
                // Conversion runs before InitView so the edit boxes show the converted constants.
                ValidateLoadedSettings(m_Settings);
                InitView();
            }
            else
            {
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0081") + EventDefinitionManager.FormatException(returnvalue.ToString()), m_Drive.DriveName, DCTEvent.EventType.Light));
            }
        }

        private void LoadFromPC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0261");
                dlg.FilterIndex = 1;
                // Only .vdl files are offered, the same filter SaveToPC_Click uses.
                dlg.Filter = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0029") + " (.vdl)|*.vdl";

                if (dlg.ShowDialog() == true)
                {
                    string filename = dlg.FileName;
                    // An exception while reading the file goes to the catch below and leaves
                    // m_Settings unchanged.
                    DLSession session = new DLSession(filename);
                    m_Settings = session.Settings;
                    InitView();
                }
            }
            catch (Exception ex)
            {
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0081") + EventDefinitionManager.FormatException(ex.Message), m_Drive.DriveName, DCTEvent.EventType.Light));
            }
        }

        private void SaveCurrent_Click(object sender, RoutedEventArgs e)
        {
            // A null result means GetSettingsFromUI has already reported the problem, so nothing
            // is sent.
            DLSettings settings = GetSettingsFromUI();
            if (settings != null)
            {
                this.Cursor = Cursors.Wait;
                // The settings are rebuilt from their binary encoding, so what is validated and
                // sent is exactly what that encoding carries.
                DLSettings toload = new DLSettings(settings.GetAsBinary());
                // ValidateTrigger may change toload's constants in place and may ask the user to
                // confirm. False means the user cancelled or the constants failed, and the send is
                // skipped.
                if(ValidateTrigger(toload))
                {
                    var returnvalue = m_DataLogger.SetCurrentSettings(toload);
                    if (!returnvalue.OperationSuccessful)
                    {
                        // Logged with AddEvent rather than AddAndReport, after which
                        // ValidateSettingsFromDrive reports any signals the drive does not know.
                        EventStorage.AddEvent(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0082") + EventDefinitionManager.FormatException(returnvalue.ToString()), m_Drive.DriveName, DCTEvent.EventType.Light));
                        ValidateSettingsFromDrive(toload);
                    }                    
                }
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Adjusts the trigger constants to the drive's type for the trigger variable and returns
        /// true when the settings may be sent. Without a trigger variable nothing changes and the
        /// result is true.
        /// </summary>
        private bool ValidateTrigger(DLSettings settings)
        {
            if (settings.TriggerVariable != null)
            {
                int type = m_Drive.DriveCommunication.GetSignalType(settings.TriggerVariable);
                string limit1d1, limit1d2, limit2d1, limit2d2;
                limit1d1 = limit1d2 = limit2d1 = limit2d2 = string.Empty;

                // For signal type code 10 the constants are converted and the result is true,
                // without asking the user.
                if (type == 10)
                {
                    settings.ConvertConstantsToREAL4(out limit1d1, out limit1d2, out limit2d1, out limit2d2);
                }
                else
                {
                    // For other types decimals are removed. The four out strings form one pair per
                    // limit, and each pair is compared and shown as #FIRST# and #SECOND# in the
                    // message.
                    settings.RemoveConstantDesimals(out limit1d1, out limit1d2, out limit2d1, out limit2d2);

                    string message = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0076") + Environment.NewLine;
                    // The user is asked only when the first pair differs. A difference in the
                    // second pair is added to that same message but is not asked about on its own.
                    if (limit1d1 != limit1d2)
                    {
                        message += App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0077").Replace("#FIRST#", limit1d1).Replace("#SECOND#", limit1d2) + Environment.NewLine;
                        if (limit2d1 != limit2d2)
                        {
                            message += App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0078").Replace("#FIRST#", limit2d1).Replace("#SECOND#", limit2d2);
                        }

                        // Needs both the user's OK and a passing ValidateTriggerConstants for this
                        // type. Cancel or a failed check reports an event and blocks the send.
                        if (MessageBox.Show(this, message, App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0079"), MessageBoxButton.OKCancel) == MessageBoxResult.OK && settings.ValidateTriggerConstants(type))
                        {
                            return true;
                        }
                        else
                        {
                            EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0083"), m_Drive.DriveName, DCTEvent.EventType.Light));
                            return false;
                        }

                    }
                }
            }
            return true;
        }

        private void LoadOldSettingsFile(string path)
        {
            // Reads a settings file logged by the data logger, given one of the paths the load
            // menu got from Log_GetLoggedSettingsFilePaths.
            DLFacadeReturn<DLSettings> returnvalue = m_DataLogger.Settings_GetSettingsFile(path);
            if (returnvalue.OperationSuccessful)
            {
                m_Settings = returnvalue.ReturnValue;
                ValidateLoadedSettings(m_Settings);
                InitView();
            }
            else
            {
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0081") + EventDefinitionManager.FormatException(returnvalue.ToString()), m_Drive.DriveName, DCTEvent.EventType.Light));
            }
        }
        
        private void SaveToPC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Built and validated before the dialog opens, so invalid input is reported
                // without asking for a file name.
                DLSettings settings = GetSettingsFromUI();
                if (settings != null)
                {
                    Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_0268");
                    dlg.FilterIndex = 1;
                    dlg.Filter = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0029") + " (.vdl)|*.vdl";

                    if (dlg.ShowDialog() == true)
                    {
                        string fileName = dlg.FileName; // Get the output path from the SaveFileDialog

                        // Only the settings part of the session is filled; the other two
                        // constructor arguments are null.
                        DLSession session = new DLSession(null, settings, null); // Create a new session
                        session.SaveToFile(fileName); // Save settings to file                        
                    }
                }
            }
            catch (Exception ex)
            {
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0082") + EventDefinitionManager.FormatException(ex.Message), m_Drive.DriveName, DCTEvent.EventType.Light));
            }
        }

        private void btnLoadSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The menu is rebuilt on each click, so its entries match whether a data logger exists
            // and whether its connection is open at that moment.
            ContextMenu menu = new ContextMenu();

            if (m_DataLogger != null)
            {
                MenuItem loadCurrent = new MenuItem()
                {
                    Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0052")
                };
                loadCurrent.Click += this.LoadCurrent_Click;
                menu.Items.Add(loadCurrent);

                // The cast requires m_DataLogger to be a DataLogger.DataLogger. The
                // logged-settings submenu is offered only while its connection is open.
                if (((DataLogger.DataLogger)m_DataLogger).IsConnectionOpen)
                {
                    MenuItem LoadOldSettings = new MenuItem()
                    {
                        Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0053")
                    };
                    // If listing the logged files fails, the submenu is still added, but empty.
                    DLFacadeReturn<List<string>> files = ((DataLogger.DataLogger)m_DataLogger).Log_GetLoggedSettingsFilePaths();
                    if (files.OperationSuccessful)
                    {
                        foreach (var path in files.ReturnValue)
                        {
                            MenuItem item = new MenuItem() { Header = Path.GetFileNameWithoutExtension(path) };
                            // Each iteration's foreach variable is captured by its own lambda, so
                            // each item loads its own path. The item shows the file name without
                            // its extension.
                            item.Click += ((sen, ev) => { LoadOldSettingsFile(path); });
                            LoadOldSettings.Items.Add(item);
                        }
                    }
                    menu.Items.Add(LoadOldSettings);
                }
            }

            MenuItem loadPC = new MenuItem() { Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0054") };
            loadPC.Click += this.LoadFromPC_Click;
            menu.Items.Add(loadPC);

            // Opening the ContextMenu directly shows it without attaching it to the button.
            menu.IsOpen = true;
        }

        private void btnSaveSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ContextMenu menu = new ContextMenu();

            if (m_DataLogger != null)
            {
                // Sending to the data logger is offered only when one exists, while saving to a
                // .vdl file is always offered.
                MenuItem toDataLogger = new MenuItem() { Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0055") };
                toDataLogger.Click += this.SaveCurrent_Click;

                menu.Items.Add(toDataLogger);
            }

            MenuItem toPC = new MenuItem()
            {
                Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0056")
            };
            toPC.Click += this.SaveToPC_Click;
            menu.Items.Add(toPC);

            menu.IsOpen = true;
        }

        private void locBtnDeleteSettings_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ContextMenu menu = new ContextMenu();

            // With no data logger the menu opens with no items.
            if (m_DataLogger != null)
            {
                MenuItem defaultsettings = new MenuItem()
                {
                    Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0057")
                };
                defaultsettings.Click += this.SetDefaultSettings_Click;
                menu.Items.Add(defaultsettings);
            }

            menu.IsOpen = true;
        }

        private void btnAddSignal_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ContextMenu menu = new ContextMenu();

            MenuItem customsignal = new MenuItem() { Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0058") };
            // A custom row starts with an empty VariableName signal whose third argument is "DCT".
            // The user fills in the name in the row.
            customsignal.Click += ((se, ev) => { listSignals.Items.Add(new DataLoggerSettingsSignal(m_Drive, new DLSignal("", SignalCategoryType.VariableName, "DCT"))); });
            menu.Items.Add(customsignal);

            // The signal kinds below are typed in by name; the data logger keeps them as RAM signals.
            MenuItem boolsignal = new MenuItem() { Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0059") };
            boolsignal.Click += ((se, ev) => { listSignals.Items.Add(new DataLoggerSettingsSignal(m_Drive, new DLSignal("", SignalCategoryType.RAM, ""))); });
            menu.Items.Add(boolsignal);

            MenuItem twonbsignal = new MenuItem() { Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0060") };
            twonbsignal.Click += ((se, ev) => { listSignals.Items.Add(new DataLoggerSettingsSignal(m_Drive, new DLSignal("", SignalCategoryType.RAM, ""))); });
            menu.Items.Add(twonbsignal);

            MenuItem Counter1Khzsignal = new MenuItem() { Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0061") };
            Counter1Khzsignal.Click += ((se, ev) => { listSignals.Items.Add(new DataLoggerSettingsSignal(m_Drive, new DLSignal("", SignalCategoryType.RAM, ""))); });
            menu.Items.Add(Counter1Khzsignal);

            MenuItem Counter100Hzsignal = new MenuItem() { Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0062") };
            Counter100Hzsignal.Click += ((se, ev) => { listSignals.Items.Add(new DataLoggerSettingsSignal(m_Drive, new DLSignal("", SignalCategoryType.RAM, ""))); });
            menu.Items.Add(Counter100Hzsignal);

            menu.IsOpen = true;

        }

        private void btnRemoveSignal_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // CheckTrigger runs after removal, so deleting the trigger row also clears and
            // disables the overall trigger check box.
            listSignals.Items.Remove(listSignals.SelectedItem);
            CheckTrigger();
        }

        /// <summary>
        /// Handles each row's trigger check box; the row is taken from the check box's DataContext.
        /// </summary>
        private void checkIsTrigger_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox check = sender as CheckBox;
            if (check != null)
            {
                DataLoggerSettingsSignal item = check.DataContext as DataLoggerSettingsSignal;
                for (int i = 0; i < listSignals.Items.Count; i++)
                {
                    DataLoggerSettingsSignal signal = (DataLoggerSettingsSignal)listSignals.Items[i];
                    // Clearing every other row leaves at most one row marked as trigger after this
                    // handler runs.
                    if (!ReferenceEquals(signal, item))
                    {
                        signal.IsTrigger = false;
                    }
                }
            }
            CheckTrigger();
        }

        /// <summary>
        /// Keeps the overall trigger check box in step with the rows. It is enabled and checked
        /// when any row is a trigger, and disabled and unchecked when none is. Switching the signal
        /// trigger on therefore goes through marking a row.
        /// </summary>
        private void CheckTrigger()
        {
            bool triggerfound = false;
            for (int i = 0; i < listSignals.Items.Count; i++)
            {
                DataLoggerSettingsSignal item = (DataLoggerSettingsSignal)listSignals.Items[i];
                if (item.IsTrigger)
                {
                    triggerfound = true;
                }
            }

            if (!triggerfound)
            {
                checkTrigger.IsEnabled = false;
                checkTrigger.IsChecked = false;
            }
            else
            {
                checkTrigger.IsEnabled = true;
                checkTrigger.IsChecked = true;
            }
        }

        /// <summary>
        /// Sets every localized caption. The unit label set here is replaced in the constructor
        /// when a data logger exists.
        /// </summary>
        private void Localize()
        {
            Title = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0066");
            locSignalsGroupbox.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0001");
            locBtnAddSignal.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0002");
            locBtnRemoveSignal.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0003");
            locHdrSource.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0004");
            locHdrSignal.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0005");
            locHdrTrigger.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0006");
            locTriggersGroupbox.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0007");
            checkTrigger.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0008");
            checkFaultTrigger.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0009");
            locLabelLimit1.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0010");
            locLabelLimit2.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0011");
            locLabelBitmask.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0012");
            locLabelOperand.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0013");
            locLabelFaultTrigger.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0014");
            locSettingsGroupbox.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0015");
            locLabelDisk.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0016");
            locLabelOverwrite.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0017");
            locLabelMode.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0018");
            locLabelTriggerPos.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0019");
            locLabelSamplerate.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0020");
            locLabelSamplerateUnit.Content = "* " + App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0021");
            locLoadSaveSettings.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0022");
            locBtnLoadSettings.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0025");
            locBtnSaveSettings.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0026");
            editOpGB.Header = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0027");
            btnOpConditionUpdate.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0064");
            locBtnDefaultSettings.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0063");
            locBtnClose.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0071");

            // The icon is loaded from Images\options.png under the application's base directory.
            Icon = WPFTools.LoadIconFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Images\options.png"));
        }
        #endregion

        private void SetDefaultSettings_Click(object sender, RoutedEventArgs e)
        {
            // Requires the concrete DataLogger.DataLogger type. A null return is treated as
            // success, and the view is not reloaded afterwards.
            var returnvalue = ((DataLogger.DataLogger)m_DataLogger).Settings_SetDefaultSettings();
            if (returnvalue != null && !returnvalue.OperationSuccessful)
            {
                EventStorage.AddAndReport(new DCTEvent(App.Language.GetValueFromLanguageFileByID("lang_text_dct_datalogger_0084") + EventDefinitionManager.FormatException(returnvalue.ToString()), m_Drive.DriveName, DCTEvent.EventType.Light));
            }
        }

        // Validate Input
        private void cmbOperand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when nothing is selected, and the lookup below would throw on a
            // null key, hence the guard.
            if (cmbOperand.SelectedItem != null)
            {
                OperatorType selected = m_Operands[cmbOperand.SelectedItem as string];
                // Range operators need a second bound, so Limit 2 is enabled and the bitmask
                // disabled; every other operator takes a bitmask instead. Text left in a disabled
                // box stays but is ignored by GetSettingsFromUI.
                if (selected == OperatorType.GreaterThanOneOrLessThanTwo || selected == OperatorType.LessThanOneAndGreaterThanTwo)
                {
                    editLimit2.IsEnabled = true;
                    editBitmask.IsEnabled = false;
                }
                else
                {
                    editLimit2.IsEnabled = false;
                    editBitmask.IsEnabled = true;
                }
            }
        }

        private void editLimit_TextChanged(object sender, TextChangedEventArgs e)
        {
            double i;
            Double.TryParse(((TextBox)sender).Text, out i);
        }

        private void editLimit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double i;
            // The new text is checked as if appended to the end, whatever the caret position. A
            // keystroke that would make the whole text unparsable is dropped, using the current
            // culture's number format, except a lone minus sign that starts a negative value.
            string text = ((TextBox)sender).Text + e.Text;
            // With an en-US culture, "12" plus "." gives "12.", which parses and is kept, while
            // "12" plus "a" is dropped.
            e.Handled = !double.TryParse(text, out i) && text != CultureInfo.CurrentCulture.NumberFormat.NegativeSign;
        }

        private void editFaultTriggerID_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            uint i;
            // In effect only digits pass: a lone "-" fails to parse, and a value above 4294967295
            // overflows. For example, "429496729" plus "6" is refused.
            e.Handled = !uint.TryParse(((TextBox)sender).Text + e.Text, out i);
        }

        private void editBitmask_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string bitmask = ((TextBox)sender).Text + e.Text;
            ulong value;
            // Only bare hex digits pass, because AllowHexSpecifier accepts no "0x" prefix, and the
            // value must fit a ulong. "FFFFFFFFFFFFFFFF" plus another "F" overflows and is
            // refused.
            e.Handled = !ulong.TryParse(bitmask, NumberStyles.AllowHexSpecifier, new CultureInfo("en-US").NumberFormat, out value);
        }


        private void checkIsTrigger_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking a row can leave no trigger row, so the overall check box is recomputed.
            CheckTrigger();
        }

        private void btnOpConditionUpdate_Click(object sender, RoutedEventArgs e)
        {
            DLSettings settings = GetSettingsFromUI();
            if(settings != null)
            {
                // Settings are built here only to show the condition text. On failure
                // GetSettingsFromUI has already reported the problem, and the label keeps its old
                // text.
                editOpCondition.Content = settings.GetTriggerAsString();
            }            
        }
        /// <summary>
        /// Text of the sample-rate box just before the latest keystroke, used by
        /// editSampleRate_TextChanged to undo a lone "0".
        /// </summary>
        string editSampleRatePreviousText;

        private void editSampleRate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            editSampleRatePreviousText = ((TextBox)sender).Text;
            ushort i;            
            // Only the typed characters are checked, so any digit is accepted. The whole value can
            // still exceed 65535, which Convert.ToUInt16 in GetSettingsFromUI rejects.
            e.Handled = !ushort.TryParse(e.Text, out i);            
        }

        private void editSampleRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the exact text "0" is undone, so typing "0" into an empty box restores the
            // empty text. "10" and "00" stay, and "00" is rejected later by GetSettingsFromUI as a
            // zero rate.
            if (((TextBox)sender).Text.Equals("0"))
            {
                ((TextBox)sender).Text = editSampleRatePreviousText;
            }
        }

        private void locBtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void checkTrigger_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning the overall trigger off clears every row's trigger mark. GetSettingsFromUI
            // then saves the former trigger row as a plain signal, where it counts toward the
            // 8-signal limit.
            for (int i = 0; i < listSignals.Items.Count; i++)
            {
                DataLoggerSettingsSignal signal = (DataLoggerSettingsSignal)listSignals.Items[i];
                if (signal.IsTrigger)
                {
                    signal.IsTrigger = false;
                }
            }
        }
       
    }
}
