/*
 * Runs a modal settings window for a monitor view: it loads a MonitorUISettings object, a
 * MonitorSignalGroup and the column layout of a signal table into tabs, then writes user changes
 * back. Display options, column visibility, trigger fields and step settings are validated and
 * stored together in StoreSettings, which OK and Apply both call. Line colour, symbol and
 * auxiliary line edits instead go straight into the selected MonitorSignal as the user makes them.
 * Columns move between the table's visible GridView and a separate hidden GridView, and are then
 * reordered by the saved column order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Input;
using System.IO;
using DCT.Help;
using GalbeVan;
using static GalbeVan.Item;
using RendaNia.UIComponents;
using DCT.Monitoring;

namespace DCT {
	public partial class MonitorSettingsDialog : Window {

		/// <summary>
		/// Symbols offered in the symbol combo; the SymbolList setter can replace this list before
		/// UpdateComboSymbolsBox runs.
		/// </summary>
		List<string> m_SymbolList = new List<string>();
		Drive m_Drive;
		MonitorView m_MonitorView;


		/// <summary>
		/// Localized texts filled by SetLanguageBindings; the constructor calls it before building
		/// the time combo and info text, which read these fields.
		/// </summary>
		String m_fromDrivetime = string.Empty;
		String m_fromZero = string.Empty;
		String m_actual = string.Empty;
		String m_minMax = string.Empty;
		String m_triggerRising = string.Empty;
		String m_triggerFalling = string.Empty;
		String m_triggerDerivate = string.Empty;


		MonitorUISettings m_uiSettings;
		MonitorSignalGroup m_group;
		/// <summary>
		/// The GridView of the table's ListView; columns shown in the table live here.
		/// </summary>
		GridView m_visibleGrids;
		/// <summary>
		/// Holds columns removed from the table, so they can be moved back into m_visibleGrids
		/// later.
		/// </summary>
		GridView m_nonVisibleGrids;
		/// <summary>
		/// Column headers in the order they should appear, used by both sort functions.
		/// </summary>
		List<String> m_SignalListColumnOrder;

		#region Initialization

		/// <summary>
		/// Needs a non-null listControl whose View is a GridView, and a non-null hiddenListControl,
		/// since both are enumerated without checks; a null drive disables the step tab and a null
		/// selectedSignal leaves the default tab selected.
		/// </summary>
		public MonitorSettingsDialog(MonitorUISettings settings, MonitorSignalGroup signalGroup,
			ListView listControl, GridView hiddenListControl, List<string> SignalListColumnOrder, MonitorSignal selectedSignal,
			List<string> Symbols, Drive drive, MonitorView view) {

			m_Drive = drive;
			m_SymbolList = Symbols;
			m_SignalListColumnOrder = SignalListColumnOrder;
			m_MonitorView = view;

			InitializeComponent();
			string path = AppDomain.CurrentDomain.BaseDirectory;
			// The icon path is resolved from the application's base directory, not the working
			// directory.
			Icon = RendaNia.WPFTools.LoadIconFromFile(Path.Combine(path, @"Images\monitoring_settings.png"));
			// Must run before the combo items below, which take their text from the fields this
			// fills.
			SetLanguageBindings(App.Language);

			m_uiSettings = settings;
			m_group = signalGroup;

			// Content is cleared so each colour button shows only its brush as a swatch;
			// StoreSettings later reads the colour back from that brush.
			btnBGColor.Content = null;
			btnBGColor.Background = new SolidColorBrush(m_uiSettings.BackgroundColor);
			btnGridLines.Content = null;
			btnGridLines.Background = new SolidColorBrush(m_uiSettings.GridLinesColor);
			btnSeparators.Content = null;
			btnSeparators.Background = new SolidColorBrush(m_uiSettings.ColorSeparators);

			editInterval.Text = m_uiSettings.SampleInterval.ToString();

			// Item order matters: index 0 is drive time and index 1 is time from zero, as
			// StoreSettings reads it back by index.
			ComboBoxItem timeFromDriveTime = new ComboBoxItem();
			timeFromDriveTime.Content = m_fromDrivetime;

			ComboBoxItem timeFromZero = new ComboBoxItem();
			timeFromZero.Content = m_fromZero;

			comboTime.Items.Add(timeFromDriveTime);
			comboTime.Items.Add(timeFromZero);

			if (m_uiSettings.TimeFromZero) {
				comboTime.SelectedItem = timeFromZero;
			} else {
				comboTime.SelectedItem = timeFromDriveTime;
			}

			editYMax.Text = settings.CommonYMax.ToString("0.0");
			editYMin.Text = settings.CommonYMin.ToString("0.0");

			// One combo entry per signal in group order, so a combo index is also an index into
			// MonitorSignals. The auxiliary and info fields are overwritten on each pass, leaving
			// the values of the last signal.
			if (signalGroup.MonitorSignals.Count > 0) {
				foreach (MonitorSignal signal in signalGroup.MonitorSignals) {
					ComboBoxItem item = new ComboBoxItem();
					item.Content = App.Language.GetValueFromLanguageFileByID("lang_text_dct_parameter_0013") + " " + signal.ID;
					if (signal.Name != string.Empty) {
						item.Content += " - " + signal.Name;
					}
					comboLines.Items.Add(item);

					checkAuxiliary.IsChecked = signal.AuxiliaryLine;
					edit1stLine.Text = signal.Auxiliary1st.ToString("F3");
					edit2ndLine.Text = signal.Auxiliary2nd.ToString("F3");
					textInfo.Text = m_actual + " " + signal.Value + "\n" + m_minMax + " " + signal.DefaultMinLimit.ToString("F3") + "/" + signal.DefaultMaxLimit.ToString("F3");
					if (!signal.AuxiliaryLine) {
						edit2ndLine.IsEnabled = false;
						edit1stLine.IsEnabled = false;
					}
				}
				// Selects the first line; a group with no signals disables the lines tab instead.
				comboLines.SelectedIndex = 0;
			} else {
				tabLines.IsEnabled = false;
			}

			listSignalColumns.Items.Clear();

			// Every visible column gets a checked box and every hidden column an unchecked box,
			// all in one list.
			m_visibleGrids = listControl.View as GridView;

			foreach (GridViewColumn Column in m_visibleGrids.Columns) {
				CheckBox chkBox = new CheckBox();
				chkBox.Content = Column.Header;
				chkBox.IsChecked = true;
				listSignalColumns.Items.Add(chkBox);
			}

			m_nonVisibleGrids = hiddenListControl;

			foreach (GridViewColumn Column in m_nonVisibleGrids.Columns) {
				CheckBox chkBox = new CheckBox(); ;
				chkBox.Content = Column.Header;
				chkBox.IsChecked = false;
				listSignalColumns.Items.Add(chkBox);
			}

			// Tabellen innehåller alla kolummner, både dolda och synliga.
			SortLBItems(ref listSignalColumns);
			// Tabellen innehåller nu kolummer i rätt ordning.

			if (selectedSignal != null) {
				// Picks the first combo entry whose text contains both the signal's name and its
				// ID, e.g. "... 3 - Speed" for ID 3 and name Speed.
				tabLines.IsSelected = true;
				foreach (ComboBoxItem item in comboLines.Items) {
					if (item.Content.ToString().Contains(selectedSignal.Name)) {
						if (item.Content.ToString().Contains(selectedSignal.ID.ToString())) {
							comboLines.SelectedItem = item;
							break;
						}
					}
				}
			}

			if (m_Drive != null) {
				DriveItemComboFillerHelper filler = new DriveItemComboFillerHelper();
				// Fills the step variable combo with the drive's parameters before
				// ReadStepSettings tries to select the stored step item in it.
				filler.FillItems(m_Drive, comboPulseVariable, ItemType.Parameter);
				ReadStepSettings();
			} else {
				tabStepper.IsEnabled = false;
			}

			if (App.Options.MonitorOptions.EnableSignalPropertiesWindow == false) {
				// The tab is filled above and only removed here, so the rest of the code can still
				// use its controls.
				tabControl.Items.Remove(tabLines);
			}

			Loaded += MonitorSettingsDialog_Loaded;

			this.PreviewKeyUp += MonitorSettingsDialog_PreviewKeyUp;
		}

		/// <summary>
		/// Copies the stored step mode, value, interval and variable into the step tab. Each branch
		/// also calls radioStep_Checked directly so the enabled state of the inputs matches the
		/// mode; that handler does not use its event argument, so passing null is accepted. The
		/// variable is matched by reference against the items FillItems created.
		/// </summary>
		private void ReadStepSettings() {
			if (m_uiSettings.StepType == MonitorUISettings.StepTypes.None) {
				radioStepDisabled.IsChecked = true;
				radioStep_Checked(radioStepDisabled, null);
			} else if (m_uiSettings.StepType == MonitorUISettings.StepTypes.Manual) {
				radioManualStep.IsChecked = true;
				radioStep_Checked(radioManualStep, null);
			} else if (m_uiSettings.StepType == MonitorUISettings.StepTypes.Pulse) {
				radioPulse.IsChecked = true;
				radioStep_Checked(radioPulse, null);
			}
			textPulseValue1.Text = m_uiSettings.StepValue.ToString();
			textPulseInterval.Text = m_uiSettings.StepInterval.ToString();
			if (m_uiSettings.StepItem != null) {
				foreach (DriveItemComboBoxItem dcbcItem in comboPulseVariable.Items) {
					if (dcbcItem.Item == m_uiSettings.StepItem) {
						comboPulseVariable.SelectedItem = dcbcItem;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns false if either text is not a long, or if manual or pulse stepping is chosen
		/// with no variable selected. The value is written before the interval is parsed, so value
		/// "5" with interval "abc" stores StepValue 5 and still returns false. With stepping
		/// disabled and nothing selected, the previous StepItem is kept.
		/// </summary>
		private bool WriteStepSettings() {
			long stepValue;
			if (long.TryParse(textPulseValue1.Text, out stepValue) == false) {
				return false;
			}
			m_uiSettings.StepValue = stepValue;
			if (long.TryParse(textPulseInterval.Text, out stepValue) == false) {
				return false;
			}
			m_uiSettings.StepInterval = stepValue;

			bool stepEnabled = false;
			if (radioStepDisabled.IsChecked == true) {
				m_uiSettings.StepType = MonitorUISettings.StepTypes.None;
			} else if (radioManualStep.IsChecked == true) {
				m_uiSettings.StepType = MonitorUISettings.StepTypes.Manual;
				stepEnabled = true;
			} else if (radioPulse.IsChecked == true) {
				m_uiSettings.StepType = MonitorUISettings.StepTypes.Pulse;
				stepEnabled = true;
			}

			DriveItemComboBoxItem dcbcItem = comboPulseVariable.SelectedItem as DriveItemComboBoxItem;
			if (dcbcItem != null) {
				m_uiSettings.StepItem = dcbcItem.Item;
			} else if (stepEnabled) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads each text by ID from the language manager; the commented English names are for
		/// orientation only.
		/// </summary>
		private void SetLanguageBindings(LanguageManager languageManager) {
			m_fromDrivetime = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0084");
			m_fromZero = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0085");
			m_actual = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0099");
			m_minMax = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0100");
			m_triggerRising = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0104");
			m_triggerFalling = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0105");
			m_triggerDerivate = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0106");


			Title = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0076");

			btnOK.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0146");
			btnCancel.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0147");
			btnApply.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_0192");

			tabMonitor.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0077");	// Monitoring
			MonitoringGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0078");			// Monitoring settings
			SampleIntervalTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0079");		// Sampling interval
			YAxisMinTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0080");			// Y-axis minimum
			YAxisMaxTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0081");			// Y-axis maximum
			StyleColorsGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0082");	// Style and colors
			TimeFormatTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0083");				// Timeaxis format
			BackgroundTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0086");		// Background color
			textGridLine.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0087");					// Grid line color
			textSeparators.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0088");				//LED trigger line color

			tabLines.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0089");			// Lines
			LinePropertiesGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0090");			// Line properties
			LineTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0091");							// Line
			GeneralGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0092");						// General
			LineColorTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0093");						// Line color
			GraphicalSymbolTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0094");					// Graph symbols
			AuxiliaryLinesGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0095");				// Auxiliary lines
			checkAuxiliary.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0096");						// Show auxiliary lines
			FirstLineTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0097");						// First line
			SecondLineTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0098");					// Second line
			TriggerGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0101");						// Trigger
			checkTrigger.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0102");							// Use LED trigger
			TriggerTypeTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0103");					// Trigger type
			PostSamplingTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0107");					// Post sampling
			TriggerLimitTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0108");					// Trigger limit
			DerivateTimeTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0109");					// Derivate time (samples)

			tabSignals.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0110");				// Signal table
			SignalTableColumnsGroupBox.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0111");
			InfoTextBlock.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0112");

			tabStepper.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0113");				// Change variable
			groupBoxStep.Header = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0114");							// Variable change function
			radioStepDisabled.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0115");						// Disabled
			radioManualStep.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0116");						// Manual step
			radioPulse.Content = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0117");							// Pulse signal
			textStepVariable.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0118");							// Variable
			textStepValue.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0119");							// Value
			textStepInterval.Text = languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0120");						// Pulse interval (ms)
		}
		#endregion

		#region Set and get dialog values

		/// <summary>
		/// Write-only; replaces the list UpdateComboSymbolsBox draws from.
		/// </summary>
		public List<String> SymbolList { set { m_SymbolList = value; } }

		#endregion

		/// <summary>
		/// Colours both Y limit boxes white only when both parse as doubles and min is strictly
		/// below max, otherwise red. For example "0.0" and "10.0" turn white, while "5" and "5" or
		/// any non-number turn both red. The null checks cover events raised before both boxes are
		/// assigned.
		/// </summary>
		void editYLimits_TextChanged(object sender, TextChangedEventArgs e) {
			if (editYMin == null || editYMax == null)
				return;
			double min;
			double max;
			if (double.TryParse(editYMin.Text, out min) == false)
				min = double.NaN;
			if (double.TryParse(editYMax.Text, out max) == false)
				max = double.NaN;
			if (min != double.NaN && max != double.NaN && min < max) {
				editYMin.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
				editYMax.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
			} else {
				editYMin.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
				editYMax.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
			}
		}

		/// <summary>
		/// Only whole numbers turn the box white, so "2.5" or an empty box shows red, matching the
		/// parse StoreSettings uses.
		/// </summary>
		void editInterval_TextChanged(object sender, TextChangedEventArgs e) {
			if (editInterval == null)
				return;
			int i;
			if (int.TryParse(editInterval.Text, out i) == false) {
				editInterval.Background = new SolidColorBrush(System.Windows.Media.Colors.Red);
			} else {
				editInterval.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
			}
		}

		#region Sort Functions

		/// <summary>
		/// Rebuilds the checkbox list in the saved column order. Boxes whose header matches an
		/// entry in m_SignalListColumnOrder are moved first, in that order, and the rest follow in
		/// their current order. With boxes [Value, ID, Name] and order [ID, Name] the result is
		/// [ID, Name, Value]. The Items collection must be empty before ItemsSource is set, which
		/// is why every box is moved out.
		/// </summary>
		private void SortLBItems(ref ListBox listSignals) {

			ListBox tempList = new ListBox();

			foreach (String GridColumn in m_SignalListColumnOrder) {
				foreach (CheckBox currentHeader in listSignals.Items) {
					if (Convert.ToString(currentHeader.Content) == GridColumn) {
						// Breaking right after the removal keeps the foreach from continuing over
						// a collection that has just changed.
						listSignals.Items.Remove(currentHeader);
						tempList.Items.Add(currentHeader);
						break;
					}
				}
			}

			if (listSignals.Items.Count == 0) {
				listSignals.ItemsSource = tempList.Items;
				return;
			}

			while (listSignals.Items.Count > 0) {
				CheckBox header = (CheckBox)listSignals.Items[0];
				listSignals.Items.Remove(header);
				tempList.Items.Add(header);
			}

			listSignals.ItemsSource = tempList.Items;
		}

		/// <summary>
		/// Moves the columns named in m_SignalListColumnOrder to the end of listSignals, in that
		/// order, after any columns not named there. With columns [C, A, B] and order [A, B], the
		/// first loop leaves [C] and gathers [A, B], and the second loop gives [C, A, B].
		/// </summary>
		private void SortGWItems(ref GridView listSignals) {

			GridView tempList = new GridView();

			foreach (String GridColumn in m_SignalListColumnOrder) {
				foreach (GridViewColumn currentHeader in listSignals.Columns) {
					if (Convert.ToString(currentHeader.Header) == GridColumn) {
						listSignals.Columns.Remove(currentHeader);
						tempList.Columns.Add(currentHeader);
						break;
					}
				}
			}

			while (tempList.Columns.Count > 0) {
				GridViewColumn header = (GridViewColumn)tempList.Columns[0];
				tempList.Columns.Remove(header);
				listSignals.Columns.Add(header);
			}
		}

		/// <summary>
		/// Moves the named column from the hidden view to the end of the visible one; a name not
		/// found among hidden columns, such as one already visible, changes nothing.
		/// </summary>
		private void SetColumnVisible(string name) {
			foreach (GridViewColumn column in m_nonVisibleGrids.Columns) {
				if (column.Header.ToString() == name) {
					m_nonVisibleGrids.Columns.Remove(column);
					m_visibleGrids.Columns.Add(column);
					// Returning at once avoids enumerating the collection after it was modified.
					return;
				}
			}
		}

		/// <summary>
		/// Moves the named column from the visible view to the end of the hidden one; a name not
		/// found changes nothing.
		/// </summary>
		private void HideColumn(string name) {
			foreach (GridViewColumn column in m_visibleGrids.Columns) {
				if (column.Header.ToString() == name) {
					m_visibleGrids.Columns.Remove(column);
					m_nonVisibleGrids.Columns.Add(column);
					return;
				}
			}
		}
		#endregion

		/// <summary>
		/// Opens the Windows Forms colour picker on the given colour and converts between the WPF
		/// and System.Drawing colour types channel by channel. If the picker is cancelled, the
		/// input colour is returned unchanged.
		/// </summary>
		private System.Windows.Media.Color EditColor(System.Windows.Media.Color color) {
			System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
			colorDialog.AllowFullOpen = true;
			colorDialog.ShowHelp = false;
			colorDialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

			if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				System.Drawing.Color colorNew = colorDialog.Color;
				color = System.Windows.Media.Color.FromArgb(colorNew.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
			}

			return color;
		}

		/// <summary>
		/// Writes the trigger inputs into the signal; a box that does not parse as an int leaves
		/// that property unchanged, so "abc" as the limit keeps the old limit.
		/// </summary>
		private void StoreSignal(MonitorSignal signal) {
			int number;
			if (int.TryParse(editDerivateTime.Text, out number)) {
				signal.TriggerDerivateTime = number;
			}
			if (int.TryParse(editPostSamples.Text, out number)) {
				signal.TriggerPostSamples = number;
			}
			if (int.TryParse(editTriggerLimit.Text, out number)) {
				signal.TriggerLimit = number;
			}
			signal.TriggerEnabled = checkTrigger.IsChecked.Value;
		}


		/// <summary>
		/// Lists the symbols not used by any other signal in the group, and selects the one the
		/// given signal uses. If signals 1 and 2 use "x" and "o" and signal 2 is given, "x" is left
		/// out and "o" is listed and selected. selectedSignal must not be null, since its Symbol is
		/// read for each listed symbol.
		/// </summary>
		public void UpdateComboSymbolsBox(MonitorSignal selectedSignal) {
			comboSymbols.Items.Clear();
			bool viableSymbol;
			foreach (string symbol in m_SymbolList) {
				// Exclude a symbol that is in use by any other signal
				viableSymbol = true;
				foreach (MonitorSignal signal in m_group.MonitorSignals) {
					if (signal.Symbol == symbol) {
						if (signal == selectedSignal) {
							// The first signal using this symbol decides: if it is the given
							// signal, the symbol stays viable.
							break;
						} else {
							viableSymbol = false;
							break;
						}
					}
				}
				// Add the symbol to the list ONLY if it is not in use by any signal or is in use by the currently selected signal
				if (viableSymbol) {
					ComboBoxItem item = new ComboBoxItem();
					item.Content = symbol;
					comboSymbols.Items.Add(item);

					// Sätter vilken symbol som valt enligt den parameter som anges
					if (symbol == selectedSignal.Symbol) {
						comboSymbols.SelectedItem = item;
					}
				}
			}
		}

		private void MonitorSettingsDialog_PreviewKeyUp(object sender, KeyEventArgs e) {
			if (e.Key == Key.F1) {
				App.Help.OpenPage(HelpManager.HelpPages.Monitor_Settings);
			}
		}

		private void MonitorSettingsDialog_Loaded(object sender, RoutedEventArgs e) {
			App.Help.UpdatePage(HelpManager.HelpPages.Monitor_Settings);
		}

		/// <summary>
		/// Stores the dialog settings into the currently used monitor settings and view
		/// </summary>
		private bool StoreSettings() {
			// The interval box is marked red while its text is not a whole number; nothing is
			// stored until it is corrected.
			int interval;
			if (int.TryParse(editInterval.Text, out interval) == false) {
				editInterval.Focus();
				return false;
			}

			m_uiSettings.BackgroundColor = ((SolidColorBrush)btnBGColor.Background).Color;
			m_uiSettings.GridLinesColor = ((SolidColorBrush)btnGridLines.Background).Color;
			m_uiSettings.ColorSeparators = ((SolidColorBrush)btnSeparators.Background).Color;

			double min;
			double max;
			if (double.TryParse(editYMax.Text, out max) &&
				double.TryParse(editYMin.Text, out min) && min < max) {
				m_uiSettings.CommonYMax = max;
				m_uiSettings.CommonYMin = min;
			} else {
				MessageBox.Show(App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0002"), App.Language.GetValueFromLanguageFileByID("lang_text_reporting_0006"), MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}

			// Index 0 is the drive time entry added first in the constructor.
			if (comboTime.SelectedIndex == 0) {
				m_uiSettings.TimeFromZero = false;
			} else {
				m_uiSettings.TimeFromZero = true;
			}

			// Each box moves its column to the visible or hidden view; the visible columns are
			// then reordered by the saved column order.
			foreach (CheckBox dialogBox in listSignalColumns.Items) {
				if (dialogBox.IsChecked == true) {
					SetColumnVisible(dialogBox.Content.ToString());
				} else {
					HideColumn(dialogBox.Content.ToString());
				}
			}

			SortGWItems(ref m_visibleGrids);


			MonitorSignal ms;

			try {
				// Text like "2.5" was refused at the start, before any setting was changed. Values
				// under 20 ask for confirmation only when the option is enabled.
				m_uiSettings.SampleInterval = interval;
				// The interval is already in m_uiSettings when the user answers No, and false is
				// returned without the later steps running.
				if (App.Options.MonitorOptions.ShowWarningIfSmallSamplingInterval && m_uiSettings.SampleInterval < 20) {
					if (MessageBox.Show(App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0001"), App.Language.GetValueFromLanguageFileByID("lang_text_reporting_0006"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
						return false;
					}
				}
			} catch (Exception) {
				// Any exception from the assignment or the message box counts as a failed store.
				return false;
			}

			// Only the selected line's trigger inputs are on screen, so only that signal is
			// written here; other signals were written when the selection left them.
			if (comboLines.SelectedIndex >= 0) {
				ms = m_group.MonitorSignals[comboLines.SelectedIndex];
				if (ms != null) {
					StoreSignal(ms);
				}
			}

			if (WriteStepSettings() == false) {
				return false;
			}

			return true;
		}


		#region Events
		/// <summary>
		/// The window closes only when every setting was stored.
		/// </summary>
		private void btnOK_Click(object sender, RoutedEventArgs e) {
			if (StoreSettings()) {
				DialogResult = true;
				Close();
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// Keeps the window open and asks the view to use the stored settings.
		/// </summary>
		private void btnApply_Click(object sender, RoutedEventArgs e) {
			// Apply changes
			if (StoreSettings()) {
				m_MonitorView.ApplyNewSettings();
			}
		}

		private void btnBGColor_Click(object sender, RoutedEventArgs e) {
			// The picker starts from the value in m_uiSettings, which changes only when
			// StoreSettings runs, not from the button's current swatch.
			System.Windows.Media.Color newColor = EditColor(m_uiSettings.BackgroundColor);
			btnBGColor.Background = new SolidColorBrush(newColor);
		}

		private void btnGridLines_Click(object sender, RoutedEventArgs e) {
            System.Windows.Media.Color newColor = EditColor(m_uiSettings.GridLinesColor);
			btnGridLines.Background = new SolidColorBrush(newColor);
		}

		private void btnSeparators_Click(object sender, RoutedEventArgs e) {
            System.Windows.Media.Color newColor = EditColor(m_uiSettings.ColorSeparators);
			btnSeparators.Background = new SolidColorBrush(newColor);
		}

		/// <summary>
		/// Trigger inputs are not written as they are edited, so the signal being left is stored
		/// first, found by the combo index of the removed item, and then the inputs are refilled
		/// from the new signal.
		/// </summary>
		private void comboLines_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
			if (ms != null) {
				if (e.RemovedItems.Count > 0 && e.RemovedItems[0] != null) {
					int removedIndex = comboLines.Items.IndexOf(e.RemovedItems[0]);
					if (removedIndex >= 0 && removedIndex < m_group.MonitorSignals.Count && m_group.MonitorSignals[removedIndex] != null) {
						StoreSignal(m_group.MonitorSignals[removedIndex]);
					}
				}

				btnLineColor.Background = new SolidColorBrush(ms.Color);
				UpdateComboSymbolsBox(ms);
				checkAuxiliary.IsChecked = ms.AuxiliaryLine;
				edit1stLine.Text = ms.Auxiliary1st.ToString("F3");
				edit2ndLine.Text = ms.Auxiliary2nd.ToString("F3");
				textInfo.Text = m_actual + " " + ms.Value.ToString() + "\n" + m_minMax + ms.DefaultMinLimit.ToString("F3") + "/" + ms.DefaultMaxLimit.ToString("F3");
				if (!ms.AuxiliaryLine) {
					edit2ndLine.IsEnabled = false;
					edit1stLine.IsEnabled = false;
				}

				editTriggerLimit.Text = ms.TriggerLimit.ToString();
				editPostSamples.Text = ms.TriggerPostSamples.ToString();
				editDerivateTime.Text = ms.TriggerDerivateTime.ToString();
				checkTrigger.IsChecked = ms.TriggerEnabled;
				
				// Items are re-added in the order rising, falling, derivate, the same index
				// mapping comboTrigger_SelectionChanged uses.
				comboTrigger.Items.Clear();
				comboTrigger.Items.Add(m_triggerRising);
				comboTrigger.Items.Add(m_triggerFalling);
				comboTrigger.Items.Add(m_triggerDerivate);
				switch (ms.TriggerType) {
					case MonitorSignal.TriggerTypes.Rising:
						comboTrigger.SelectedIndex = 0;
						break;
					case MonitorSignal.TriggerTypes.Falling:
						comboTrigger.SelectedIndex = 1;
						break;
					case MonitorSignal.TriggerTypes.Derivate:
						comboTrigger.SelectedIndex = 2;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// The new colour goes straight into the selected signal, not through StoreSettings; Cancel
		/// only closes the window.
		/// </summary>
		private void btnLineColor_Click(object sender, RoutedEventArgs e) {
			SolidColorBrush slb = btnLineColor.Background as SolidColorBrush;
			if (slb != null) {
                System.Windows.Media.Color newColor = EditColor(slb.Color);
				btnLineColor.Background = new SolidColorBrush(newColor);
				MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
				if (ms != null) {
					ms.Color = newColor;
				}
			}
		}

		/// <summary>
		/// A null selection, as when UpdateComboSymbolsBox clears the items, is ignored so the
		/// signal's symbol is not changed.
		/// </summary>
		private void comboSymbols_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (comboSymbols.SelectedItem == null) {
				return;
			}

			string symbol = ((ComboBoxItem)comboSymbols.SelectedItem).Content.ToString();
			MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
			if (ms != null) {
				ms.Symbol = symbol;
			}
		}

		/// <summary>
		/// Sets the flag on the selected signal right away and enables both auxiliary value boxes.
		/// </summary>
		private void checkAuxiliary_Checked(object sender, RoutedEventArgs e) {
			if (comboLines.SelectedIndex >= 0) {
				MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
				if (ms != null) {
					ms.AuxiliaryLine = true;
				}

				edit1stLine.IsEnabled = true;
				edit2ndLine.IsEnabled = true;
			}
		}

		private void checkAuxiliary_Unchecked(object sender, RoutedEventArgs e) {
			if (comboLines.SelectedIndex >= 0) {
				MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
				if (ms != null) {
					ms.AuxiliaryLine = false;
				}

				edit1stLine.IsEnabled = false;
				edit2ndLine.IsEnabled = false;
			}
		}

		/// <summary>
		/// Writes each parsable value into the selected signal as it is typed; text that does not
		/// parse, such as "1.", is ignored.
		/// </summary>
		private void edit1stLine_TextChanged(object sender, TextChangedEventArgs e) {
			double d;
			if (double.TryParse(edit1stLine.Text, out d) && comboLines.SelectedIndex >= 0) {
				MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
				if (ms != null) {
					ms.Auxiliary1st = d;
				}
			}
		}

		private void edit2ndLine_TextChanged(object sender, TextChangedEventArgs e) {
			double d;
			if (double.TryParse(edit2ndLine.Text, out d) && comboLines.SelectedIndex >= 0) {
				MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
				if (ms != null) {
					ms.Auxiliary2nd = d;
				}
			}
		}

		/// <summary>
		/// These enable states are set only by the trigger check box events; StoreSignal reads the
		/// inputs whether or not they are enabled.
		/// </summary>
		private void checkTrigger_Checked(object sender, RoutedEventArgs e) {
			editTriggerLimit.IsEnabled = true;
			editPostSamples.IsEnabled = true;
			editDerivateTime.IsEnabled = true;
			comboTrigger.IsEnabled = true;
		}

		private void checkTrigger_Unchecked(object sender, RoutedEventArgs e) {
			editTriggerLimit.IsEnabled = false;
			editPostSamples.IsEnabled = false;
			editDerivateTime.IsEnabled = false;
			comboTrigger.IsEnabled = false;
		}

		/// <summary>
		/// Index 0, 1 and 2 map to rising, falling and derivate; an index of -1, as after the items
		/// are cleared, changes nothing.
		/// </summary>
		private void comboTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (comboLines.SelectedIndex != -1) {
				MonitorSignal ms = m_group.MonitorSignals[comboLines.SelectedIndex];
				if (comboTrigger.SelectedIndex == 0) {
					ms.TriggerType = MonitorSignal.TriggerTypes.Rising;
				}
				if (comboTrigger.SelectedIndex == 1) {
					ms.TriggerType = MonitorSignal.TriggerTypes.Falling;
				}
				if (comboTrigger.SelectedIndex == 2) {
					ms.TriggerType = MonitorSignal.TriggerTypes.Derivate;
				}
			}
		}

		/// <summary>
		/// Does nothing until the window reports IsInitialized. All step inputs are disabled first,
		/// then manual step enables value and variable, and pulse also enables the interval.
		/// Choosing manual or pulse with an empty variable combo shows a warning and checks the
		/// disabled option instead.
		/// </summary>
		private void radioStep_Checked(object sender, RoutedEventArgs e) {
			if (this.IsInitialized) {
				textPulseValue1.IsEnabled = comboPulseVariable.IsEnabled = textPulseInterval.IsEnabled = false;

				if (sender == radioManualStep || sender == radioPulse) {
					if (comboPulseVariable.Items.Count == 0) {
						CustomMessageBox.Show(this, RendaNia.EventDefinitionManager.GetDefinitionText("MONITOR3"), RendaNia.EventDefinitionManager.GetDefinitionText("MONITOR2"), MessageBoxButton.OK, MessageBoxImage.Warning);
						radioStepDisabled.IsChecked = true;
						return;
					}
				}
				if (sender == radioManualStep) {
					textPulseValue1.IsEnabled = comboPulseVariable.IsEnabled = true;
				} else if (sender == radioPulse) {
					textPulseValue1.IsEnabled = comboPulseVariable.IsEnabled = textPulseInterval.IsEnabled = true;
				}
			}
		}
	}
	#endregion
}
