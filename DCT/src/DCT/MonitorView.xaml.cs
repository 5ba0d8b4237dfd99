/*
 * Hosts one live monitoring view for a drive: a list of signals bound to a MonitorSignalGroup, and
 * a plot control whose lines receive sampled values. A MonitorSampleThread delivers samples
 * through NewValue. NewValue appends them while Running, buffers them per signal while Paused and
 * drops them while Stopped. StartMonitoring, PauseMonitoring and StopMonitoring move MonitorState
 * and manage the pulse, trigger and timed-stop DispatcherTimers. MonitorUISettings and
 * MonitorSignalGroup share the sampling interval, so callers copy it from the group into the
 * settings before anything that calls ApplyNewSettings, which writes it back. Signal edits go
 * through MonitorFileModified, which does nothing until ViewActivated clears the loading flag and
 * then rewrites the default signal file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DCT.Monitoring;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PrintUtils;
using DCT.Settings;
using RendaNia.EventReporting;
using System.Printing;
using DCT.Help;
using RendaNia;
using RendaNia.UIComponents;

namespace DCT
{
    /// <summary>
    /// Interaction logic for MonitorView.xaml
    /// </summary>
    public partial class MonitorView : LiveUserControlBase
    {
        #region RoutedUICommands
        /// <summary>
        /// Static routed commands for the toolbar. Being static, every MonitorView instance shares
        /// the same command objects, and each view's command bindings decide which handler runs
        /// inside that view.
        /// </summary>
        public static RoutedUICommand tbSettingsCmd = new RoutedUICommand();
        public static RoutedUICommand tbStartCmd = new RoutedUICommand();
        public static RoutedUICommand tbPauseCmd = new RoutedUICommand();
        public static RoutedUICommand tbStopCmd = new RoutedUICommand();
        public static RoutedUICommand tbClearCmd = new RoutedUICommand();
        public static RoutedUICommand tbZoomRuler = new RoutedUICommand();
        public static RoutedUICommand tbZoomLasso = new RoutedUICommand();
        public static RoutedUICommand tbAutoscroll = new RoutedUICommand();
        public static RoutedUICommand tbZoomReset = new RoutedUICommand();
        public static RoutedUICommand tbRulersToScreen = new RoutedUICommand();
        public static RoutedUICommand tbHRulersEnable = new RoutedUICommand();
        public static RoutedUICommand tbVRulersEnable = new RoutedUICommand();
        public static RoutedUICommand tbSaveSnapshot = new RoutedUICommand();
        /// <summary>
        /// The names "MoveItemUp" and "MoveItemDown" are the strings ctxMoveItemExecute and
        /// ctxMoveItemCanExecute compare against RoutedCommand.Name, so both sides must change
        /// together. CreateContextMenus also attaches these commands to its move entries.
        /// </summary>
        public static RoutedUICommand bMoveItemUp = new RoutedUICommand("Move item up routed command.", "MoveItemUp", typeof(MonitorView));
        public static RoutedUICommand bMoveItemDown = new RoutedUICommand("Move item down routed command.", "MoveItemDown", typeof(MonitorView));
        #endregion

        #region Propnets
        /// <summary>
        /// Current run state, set only inside this class and Stopped by default. NewValue reads it
        /// to decide whether a sample is drawn, buffered or dropped, and most CanExecute handlers
        /// key off it.
        /// </summary>
        public MonitorStates MonitorState { get; private set; }

        /// <summary>
        /// The signals shown in the list and plotted. Destroy swaps in a new empty group and
        /// rebinds listSignals to it, so a reference taken earlier keeps pointing at the old
        /// collection.
        /// </summary>
        public MonitorSignalGroup MonitorSignalGroup { get; private set; }

        /// <summary>
        /// Display and stepping settings edited by MonitorSettingsDialog. Its SampleInterval
        /// mirrors MonitorSignalGroup.SamplingInterval, and ApplyNewSettings copies it into the
        /// group.
        /// </summary>
        public MonitorUISettings MonitorUISettings { get; private set; }

        /// <summary>
        /// Taken once from the application-wide monitor options in the constructor.
        /// </summary>
        public Settings.MonitoringOptions.DrawingStyle LineDrawStyle { get; private set; }

        /// <summary>
        /// When true, MonitorFileModified returns at once, so edits made in that window neither
        /// rewrite the default signal file nor mark the drive file modified.
        /// </summary>
        public bool Initializing { get; set; }

        public int Index { get; set; }

        public string SaveMonitorFilePath { get; set; }

        /// <summary>
        /// Elapsed recording time. A nonzero value makes StartMonitoring add an axis splitter
        /// instead of resetting the origin time; clearing the plot and Destroy set it back to zero.
        /// </summary>
        public double MonitorTime { get; set; }

        public string MonitorName
        {
            get
            {
                return GetMonitoringName();
            }
        }

        /// <summary>
        /// Read from MonitorUISettings, not from the signal group. The two agree only after code
        /// copies one into the other.
        /// </summary>
        public int SampleInterval
        {
            get
            {
                return MonitorUISettings.SampleInterval;
            }
        }
        #endregion

        /// <summary>
        /// Public constructors funnel into the private one; this one loads the given group's
        /// signals when it is not null.
        /// </summary>
        public MonitorView(GalbeVan.Drive drive, MonitorSignalGroup signalGroup)
            : this(drive, false, signalGroup )
        {

        }

        /// <summary>
        /// With restoreDefaults true, the view reloads the signals last saved to the default signal
        /// file.
        /// </summary>
        public MonitorView(GalbeVan.Drive drive, bool restoreDefaults)
            : this(drive, restoreDefaults, null )
        {

        }

        /// <summary>
        /// Default signal file in the application data folder. SavePreviousSignals writes it, and
        /// the restoreDefaults constructor path reads it.
        /// </summary>
        String m_signalFilePath = App.GetApplicationDataLocation() + "MonitorSignals.xml";
        /// <summary>
        /// Supplies random colors once every GoodColors entry has been handed out.
        /// </summary>
        Random m_ColorRandom = new Random();

        #region Private atributes
        /// <summary>
        /// Lower bound that Thumb_DragDelta enforces when a list column is resized.
        /// </summary>
        private const int COLUMN_MIN_WIDTH = 20;
        private const int COLUMN_MAX_WIDTH = 250;

        /// <summary>
        /// Fifteen preset line colors that AddParameterToMonitor hands out in order, using
        /// m_CurrentColor as the next index.
        /// </summary>
        private static Color[] GoodColors = new Color[]
            {
                Colors.Red,
                Colors.Green,
                Colors.Blue,
                Colors.Purple,
                Colors.Brown,
                Colors.Cyan,
                Colors.DarkRed,
                Colors.DarkGreen,
                Colors.DarkOrange,
                Colors.DarkBlue,
                Colors.Lime,
                Colors.DarkGray,
                Colors.Teal,
                Colors.Maroon,
                Colors.Fuchsia,
            };

        /// <summary>
        /// Index of the next GoodColors entry. LoadSignals also advances it once per loaded signal,
        /// so signals added by hand afterwards continue past those slots.
        /// </summary>
        private int m_CurrentColor;
        /// <summary>
        /// Plot symbols cycled by GetSymbol. The list starts with letters and digits and grows when
        /// a signal carries a symbol not yet listed. The same list object is handed to
        /// MonitorSettingsDialog.
        /// </summary>
        private List<String> m_Symbols = new List<string>();
        private int m_currentSymbol;
        private GridView m_hiddenListSignals = new GridView();
        /// <summary>
        /// Autoscroll setting remembered on stop and pause and restored on start and resume; it
        /// starts true.
        /// </summary>
        private bool m_AutoscrollStateBeforeStop = true;
        private GalbeVan.Drive m_Drive;
        /// <summary>
        /// Sampling worker created with this view. Interval and signal-list changes are reported to
        /// it through SampleIntervalChanged and SignalsChanged.
        /// </summary>
        private MonitorSampleThread m_SampleThread;
        /// <summary>
        /// m_TriggerTimer and m_TimedStopTimer are one-shot timers that end a run. m_PulseStepTimer
        /// repeats while a run with the pulse step type is active.
        /// </summary>
        private DispatcherTimer m_TriggerTimer;
        private DispatcherTimer m_TimedStopTimer;
        private DispatcherTimer m_PulseStepTimer;
        /// <summary>
        /// The signal whose trigger started m_TriggerTimer; it is used only for the message shown
        /// when that timer fires.
        /// </summary>
        private MonitorSignal m_TriggeredSignal;
        private GridLength m_listSignalsHeight = new GridLength();
        private string m_selectText = String.Empty;
        /// <summary>
        /// Tooltip template with #ITEMNAME# and #VALUE# placeholders. SetLanguageBindings loads it,
        /// and ApplyNewSettings and btnStep_Click fill it.
        /// </summary>
        private string m_StepTooltipText = String.Empty;
        /// <summary>
        /// Column header texts in column order. SetLanguageBindings rebuilds the list and it is
        /// passed to MonitorSettingsDialog.
        /// </summary>
        private List<string> m_SignalListColumnOrder;
        /// <summary>
        /// Per-signal points that arrived while paused. The buffer is non-null only between
        /// PauseMonitoring and the next flush by CheckForPointsCollectedDuringPause.
        /// </summary>
        private Dictionary<MonitorSignal, List<Point>> m_PointsCollectedWhilePaused;
        /// <summary>
        /// Set by StopMonitoringByLive so that ViewActivated restarts the run; a stop from the
        /// toolbar or keyboard leaves it false.
        /// </summary>
        private bool m_MonitorStoppedByDCT;
        /// <summary>
        /// Manual stepping toggle; btnStep_Click shows which value each press writes.
        /// </summary>
        private bool m_StepState;
        private LanguageManager m_languageManager;
        /// <summary>
        /// Number shown in the tab name, taken from the drive's monitoring counter in the
        /// constructor.
        /// </summary>
        private int m_monitorIndex = 1;
        private MonitorViewTextBoxNavigator m_TextboxNavi;
        /// <summary>
        /// True until the first ViewActivated. Until then MonitorFileModified ignores changes made
        /// while the view is being set up.
        /// </summary>
        private bool m_monitorJustLoading = true;
        private long m_realSampleRate;
        /// <summary>
        /// Snapshot of listSignals' displayed order, taken after adds, removes and header sorts.
        /// ctxMoveItemExecute uses it to bring the underlying collection into that order before
        /// moving. Once synced, it may hold the group's own collection instance.
        /// </summary>
        private ObservableCollection<MonitorSignal> m_listSignalTempOrder;
        #endregion


        #region Constructors / Devastructors
        /// <summary>
        /// Builds the view in an order the later steps rely on. The language manager comes before
        /// the context menus and combos that look up text. The sample thread and MonitorUISettings
        /// come before ApplyNewSettings and LoadSignals, which use both. Any exception is reported
        /// as a warning event for the drive, and the view is then emptied through CloseView.
        /// </summary>
        private MonitorView(GalbeVan.Drive drive, bool restoreDefaults, MonitorSignalGroup signalGroup)
            : base(drive)
        {
            try
            {
                // Must run first: named elements such as listSignals and monitorControl are null
                // until the XAML is loaded.
                InitializeComponent();

                MainWindow page = Application.Current.MainWindow as MainWindow;

                // Get reference to Language Manager object
                m_languageManager = App.Language;

                // Set language bindings
                SetLanguageBindings();

                //create a new textboxnavigator object
                m_TextboxNavi = new MonitorViewTextBoxNavigator();

                // Set toolbar icons
                SetToolbarIcons();

                //Symbol list (for plots)
                for (int i = 65; i < 91; i++)
                {
                    // Codes 65 to 90 add the uppercase letters A to Z. The next loop adds the
                    // digits 0 to 9, giving 36 symbols in the order GetSymbol hands them out.
                    m_Symbols.Add(((char)i).ToString());
                }
                for (int i = 48; i < 58; i++)
                {
                    m_Symbols.Add(((char)i).ToString());
                }

                // Extended selection lets the format, reset and remove commands act on several
                // signals at once; the move commands still require exactly one.
                listSignals.SelectionMode = SelectionMode.Extended;

                // These control events keep each signal's Min, Max and ruler readouts in step with
                // zooming and ruler drags on the plot.
                monitorControl.MinMaxLimitsChanged += new Monitor.LineAxisValuesChangedHandler(monitorControl_MinMaxLimitsChanged);
                monitorControl.RulerPositionChanged += new Monitor.RulerPositionChangedHandler(monitorControl_RulerPositionChanged);

                // Post-increment: this view takes the drive's current count and the drive's
                // counter moves on. For example, a count of 3 gives this view the number 3 and
                // leaves 4 for the next view.
                m_monitorIndex = drive.MonitoringCount++;
                m_Drive = drive;

                // Starts with an empty group tied to the drive's communication info. LoadSignals
                // later compares that info's MCode and DeviceType against groups it loads.
                MonitorSignalGroup = new MonitorSignalGroup(drive.CommunicationSettings.Info);

                CreateContextMenus();
                CreateAddSignalCombos();
                
                // The list binds directly to the group's collection, so adds, removes and moves on
                // it appear in the list without further code.
                listSignals.ItemsSource = MonitorSignalGroup.MonitorSignals;

                // A double-click anywhere in the list opens the properties dialog for the selected
                // signal.
                listSignals.AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(listSignals_DoubleClick));

                m_SampleThread = new MonitorSampleThread(this);

                // The UI settings start from the group's interval. SampleIntervalChanged is called
                // after each such change in this class, before ApplyNewSettings writes the
                // interval back to the group.
                MonitorUISettings = new MonitorUISettings();
                MonitorUISettings.SampleInterval = MonitorSignalGroup.SamplingInterval;

                m_SampleThread.SampleIntervalChanged();
                ApplyNewSettings();
                // Set after ApplyNewSettings, so the first display shows clock time whatever
                // TimeFromZero says, until ApplyNewSettings runs again.
                monitorControl.XAxis.ShowTime = true;

                monitorControl.EnableAutoscroll = true;

                LineDrawStyle = App.Options.MonitorOptions.DrawStyle;

                // The final argument is true so that column-resize drags reach Thumb_DragDelta
                // even after the column header has marked them handled.
                listSignals.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);

                // Makes the list text one unit smaller than the size it inherits.
                this.listSignals.FontSize -= 1;

                this.KeyDown += new KeyEventHandler(MonitorView_KeyDown);

                // ApplyMonitorSettings also calls SetLanguageBindings again, which rebuilds the
                // bindings and the column order list.
                ApplyMonitorSettings();
                // An explicit group wins over restoreDefaults; with neither, the view starts
                // empty.
                if (signalGroup != null)
                {
                    LoadSignals(signalGroup);
                }
                else if (restoreDefaults)
                {
                    // DeserializeCollection returns null when the file is missing or unreadable,
                    // and LoadSignals then adds nothing.
                    LoadSignals(DeserializeCollection(m_signalFilePath));
                }
            }
            catch (Exception e)
            {
                // The warning text combines the MONITOR1 event definition with the formatted
                // exception message.
                EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText("MONITOR1") + 
                    EventDefinitionManager.FormatException(e.Message), drive.DriveName, DCTEvent.EventType.Warning));
                CloseView();
            }
        }

        /// <summary>
        /// Keyboard shortcuts. F5 starts when CanMonitorStart allows it, F3 toggles pause while a
        /// run is active, and F6 stops any run that is not already stopped.
        /// </summary>
        public void MonitorView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5 && this.MonitorState == MonitorStates.Stopped && this.CanMonitorStart())
            {
                StartMonitoring();
            }
            if (e.Key == Key.F3 && ( this.MonitorState == MonitorStates.Running || this.MonitorState == MonitorStates.Paused ) )
            {
                PauseMonitoring();
            }
            if( e.Key == Key.F6 && this.MonitorState != MonitorStates.Stopped )
            {
                StopMonitoring();
            }
        }

        /// <summary>
        /// Writes the current signal group to the default signal file. An empty list is not
        /// written, so removing the last signal leaves the previous file in place. Failures are
        /// only written to the console.
        /// </summary>
        private void SavePreviousSignals()
        {
            try
            {
                if (this.MonitorSignalGroup.MonitorSignals.Count == 0)
                {
                    return;
                }
                SerializeCollection(this.MonitorSignalGroup, m_signalFilePath);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Save failed " + e.Message);
            }
        }

        /// <summary>
        /// Overwrites filePath with the XML form of the group. Exceptions reach the caller;
        /// SavePreviousSignals catches them, LoadSignals does not.
        /// </summary>
        private void SerializeCollection(MonitorSignalGroup signals, String filePath)
        {
            XmlSerializer formatter =
                   new XmlSerializer(typeof(MonitorSignalGroup));
            TextWriter writer = new StreamWriter(filePath);
            formatter.Serialize(writer, signals);
            writer.Close();
        }

        /// <summary>
        /// Reads a group back from XML with DTD processing prohibited and no resolver for external
        /// resources. It returns null when the file does not exist or reading throws, and writes
        /// the error to the console.
        /// </summary>
        private MonitorSignalGroup DeserializeCollection(String filePath)
        {
            MonitorSignalGroup Signals = null;
            try
            {
                if (File.Exists(filePath))
                {
                    XmlSerializer formatter =
                       new XmlSerializer(typeof(MonitorSignalGroup));
                    TextReader reader = new StreamReader(filePath);
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
                    {
                        Signals = (MonitorSignalGroup)formatter.Deserialize(xmlReader);
                    }
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Load failed " + e.Message);
            }
            return Signals;
        }


        /// <summary>
        /// Adds copies of the signals in collection. Serializing to a temporary file and reading it
        /// back yields new MonitorSignal objects, so the caller's group is never attached to this
        /// view's lines or events. The copy is used only when its target MCode and DeviceType match
        /// this drive's; otherwise nothing changes.
        /// </summary>
        private void LoadSignals(MonitorSignalGroup collection)
        {

            if (collection != null)
            {
                String tempSignalFilePath = Path.GetTempFileName();
                SerializeCollection(collection, tempSignalFilePath);
                MonitorSignalGroup interimCollection = DeserializeCollection(tempSignalFilePath);
                File.Delete(tempSignalFilePath);

                if (this.MonitorSignalGroup.TargetInfo.MCode == interimCollection.TargetInfo.MCode &&
                    this.MonitorSignalGroup.TargetInfo.DeviceType == interimCollection.TargetInfo.DeviceType)
                {
                    // The loaded interval goes into both the UI settings and the group, and then
                    // the sample thread is told.
                    MonitorUISettings.SampleInterval = MonitorSignalGroup.SamplingInterval = interimCollection.SamplingInterval;
                    m_SampleThread.SampleIntervalChanged();

                    // Each copied signal is reattached to this drive and added through the
                    // MonitorSignal overload, which keeps its stored color, visibility, scaling
                    // and any non-empty symbol.
                    foreach (MonitorSignal s in interimCollection.MonitorSignals)
                    {
                        s.ParentDrive = m_Drive;
                        AddParameterToMonitor(s);
                        // Advances the color and symbol cursors once per loaded signal. For
                        // example, after three signals are loaded into a new view, the next signal
                        // added by hand takes GoodColors[3].
                        m_CurrentColor++;
                        m_currentSymbol++;
                    }
                    // Reapplies colors and auxiliary lines to every signal, including the ones
                    // just added.
                    ApplyNewSettings();
                }
            }
        }

        /// <summary>
        /// Depth-first search of group and its subgroups for the first item whose ItemID equals ID,
        /// visiting children in order. Returns null when nothing matches.
        /// </summary>
        GalbeVan.Item FindItemWithID(GalbeVan.ItemGroup group, int ID)
        {
            foreach (GalbeVan.Element elem in group.Children)
            {
                if (elem is GalbeVan.Item)
                {
                    if (((GalbeVan.Item)elem).ItemID != ID)
                    {
                        continue;
                    }

                    return (GalbeVan.Item)elem;
                }
                else if (elem is GalbeVan.ItemGroup)
                {
                    GalbeVan.Item i = FindItemWithID((GalbeVan.ItemGroup)elem, ID);
                    if (i != null)
                    {
                        return i;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the next symbol and advances the cursor, wrapping to the first symbol once the
        /// cursor has passed the end. With 36 symbols, a cursor of 36 resets to 0, returns "A" and
        /// leaves the cursor at 1.
        /// </summary>
        String GetSymbol()
        {
            if (m_currentSymbol < m_Symbols.Count)
            {
                return m_Symbols[m_currentSymbol++];
            }
            else
            {
                m_currentSymbol = 0;
                return m_Symbols[m_currentSymbol++];
            }
        }

        /// <summary>
        /// A signal with an empty Symbol gets the next one from GetSymbol, while a loaded signal
        /// keeps its own. A symbol not yet in m_Symbols is appended, so it shows up in the list
        /// handed to the settings dialog. The symbol is then copied to the plot line's PrintSymbol.
        /// </summary>
        void AssignSymbolToSignal(MonitorSignal signal)
        {
            if (signal.Symbol == "")
                signal.Symbol = GetSymbol();

            if (!m_Symbols.Contains(signal.Symbol))
                m_Symbols.Add(signal.Symbol);

            signal.Line.PrintSymbol = signal.Symbol;

            if (!m_Symbols.Contains(signal.Symbol))
                m_Symbols.Add(signal.Symbol);
        }

        /// <summary>
        /// Central hook after a user edit to the signals. It is skipped while loading or
        /// Initializing; otherwise it rewrites the default signal file and flags the drive's file
        /// as modified. Exceptions are rethrown wrapped with a message.
        /// </summary>
        private void MonitorFileModified()
        {
            try
            {
                if (m_monitorJustLoading || this.Initializing)
                {
                    return;
                }

                this.SavePreviousSignals();
                m_Drive.DriveProperties.FileModified = true;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to set file modified status. " + e.Message);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Fills the type picker with a Parameter entry and a MonitorSignal entry, selecting the
        /// MonitorSignal one. UpdateComboItems uses the selected entry's ItemType to list drive
        /// items.
        /// </summary>
        private void CreateAddSignalCombos()
        {
            DriveItemComboBoxItem paramComboItem = new DriveItemComboBoxItem(GalbeVan.Item.ItemType.Parameter);
            paramComboItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0010");
            this.comboTypes.Items.Add(paramComboItem);

            DriveItemComboBoxItem monitorComboItem = new DriveItemComboBoxItem(GalbeVan.Item.ItemType.MonitorSignal);
            monitorComboItem.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0011");
            this.comboTypes.Items.Add(monitorComboItem);

            this.comboTypes.SelectedItem = monitorComboItem;
        }

        /// <summary>
        /// Builds the list's context menu: a submenu of three value formats, reset limits, remove
        /// line, and a submenu to move the selected signal up or down. Each format entry gets its
        /// own RoutedCommand, whose Name ctxViewValueAsExecute compares. Bindings go into this
        /// control's CommandBindings, so they apply only within this view.
        /// </summary>
        private void CreateContextMenus()
        {
            ContextMenu cm = new ContextMenu();

            MenuItem mi = new MenuItem();
            mi.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0012");
            mi.IsEnabled = true;

            MenuItem subMi1 = new MenuItem();
            subMi1.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0013");
            subMi1.IsEnabled = true;
            // The names given to these three commands must match the strings tested in
            // ctxViewValueAsExecute.
            RoutedCommand rc1 = new RoutedCommand("ViewDecimal", typeof(MonitorView));
            subMi1.Command = rc1;
            CommandBindings.Add(new CommandBinding(rc1, ctxViewValueAsExecute, ctxViewValueAsCanExecute));

            MenuItem subMi2 = new MenuItem();
            subMi2.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0015");
            subMi2.IsEnabled = true;
            RoutedCommand rc2 = new RoutedCommand("ViewHexaDecimal", typeof(MonitorView));
            subMi2.Command = rc2;
            CommandBindings.Add(new CommandBinding(rc2, ctxViewValueAsExecute, ctxViewValueAsCanExecute));

            MenuItem subMi3 = new MenuItem();
            subMi3.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0014");
            subMi3.IsEnabled = true;
            RoutedCommand rc3 = new RoutedCommand("ViewBinary", typeof(MonitorView));
            subMi3.Command = rc3;
            CommandBindings.Add(new CommandBinding(rc3, ctxViewValueAsExecute, ctxViewValueAsCanExecute));

            mi.Items.Add(subMi1);
            mi.Items.Add(subMi2);
            mi.Items.Add(subMi3);

            MenuItem mi2 = new MenuItem();
            mi2.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0016");
            mi2.IsEnabled = true;
            RoutedCommand rc6 = new RoutedCommand("ResetLimits", typeof(MonitorView));
            mi2.Command = rc6;
            CommandBindings.Add(new CommandBinding(rc6, ctxResetLimitsExecute, ctxResetLimitsCanExecute));

            MenuItem mi3 = new MenuItem();
            mi3.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0017");
            mi3.IsEnabled = true;
            RoutedCommand rc5 = new RoutedCommand("RemoveLine", typeof(MonitorView));
            mi3.Command = rc5;
            CommandBindings.Add(new CommandBinding(rc5, ctxRemoveLineExecute, ctxRemoveLineCanExecute));

            MenuItem mi4 = new MenuItem();
            mi4.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0018");
            mi4.IsEnabled = true;

            MenuItem miX3 = new MenuItem();
            miX3.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0020");
            miX3.IsEnabled = true;
            // The move entries reuse the static commands declared at the top of the class, whose
            // names the move handlers compare.
            miX3.Command = bMoveItemUp;

            MenuItem miX4 = new MenuItem();
            miX4.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0021");
            miX4.IsEnabled = true;
            miX4.Command = bMoveItemDown;

            mi4.Items.Add(miX3);
            mi4.Items.Add(miX4);

            cm.Items.Add(mi);
            cm.Items.Add(mi2);
            cm.Items.Add(mi3);
            cm.Items.Add(mi4);

            listSignals.ContextMenu = cm;
        }

        /// <summary>
        /// Builds the tab title from a language text plus this view's index; errors are rethrown
        /// wrapped.
        /// </summary>
        public string GetMonitoringName()
        {
            try
            {
                MainWindow page = Application.Current.MainWindow as MainWindow;

                return m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0078") + " " + m_monitorIndex.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get tab name. " + e.Message);
            }
        }

        /// <summary>
        /// Method for applying monitor specific changes
        /// </summary>
        public void ApplyMonitorSettings()
        {
            // Samplerate is shown / hidden
            if (App.Options.MonitorOptions.ShowActualSampleRate)
            {
                // The sample-rate label, value and unit are shown or hidden together, following
                // the application-wide option. Hidden keeps their layout space, unlike Collapsed.
                labelSamplerate.Visibility = Visibility.Visible;
                textSamplerate.Visibility = Visibility.Visible;
                labelSamplerateUnit.Visibility = Visibility.Visible;
            }
            else
            {
                labelSamplerate.Visibility = Visibility.Hidden;
                textSamplerate.Visibility = Visibility.Hidden;
                labelSamplerateUnit.Visibility = Visibility.Hidden;
            }


            // Rebinding the language also refreshes the column headers and rebuilds
            // m_SignalListColumnOrder.
            SetLanguageBindings();
        }

        /// <summary>
        /// Pushes MonitorUISettings into the plot control and signal group, re-syncs every line's
        /// color and auxiliary lines, updates the stepper panel and restarts the pulse timer. It
        /// copies SampleInterval from the UI settings into the group. Callers therefore copy the
        /// group's interval into the settings first whenever the group may hold the newer value.
        /// </summary>
        public void ApplyNewSettings()
        {
            this.monitorControl.BackgroundColor = MonitorUISettings.BackgroundColor;
            this.monitorControl.GridLineColor = MonitorUISettings.GridLinesColor;
            this.monitorControl.SeparatorColor = MonitorUISettings.ColorSeparators;

            this.MonitorSignalGroup.SamplingInterval = MonitorUISettings.SampleInterval;

            // TimeFromZero true shows elapsed time on the X axis instead of clock time.
            this.monitorControl.XAxis.ShowTime = !MonitorUISettings.TimeFromZero;

            foreach (MonitorSignal signal in MonitorSignalGroup.MonitorSignals)
            {
                signal.Line.Color = signal.Color;

                // Earlier auxiliary lines are removed before the configured ones are attached
                // again, so each call starts from a clean line.
                this.monitorControl.RemoveAuxiliaryLines(signal.Line);

                if (signal.AuxiliaryLine == true)
                {
                    this.monitorControl.AttachAuxiliaryLine(signal.Line, signal.Auxiliary1st);
                    this.monitorControl.AttachAuxiliaryLine(signal.Line, signal.Auxiliary2nd);
                }
            }


            // The stepper panel appears only when the step type is not None and a StepItem is
            // chosen.
            if (MonitorUISettings.StepType == MonitorUISettings.StepTypes.None || MonitorUISettings.StepItem == null)
            {
                btnStep.ToolTip = "";
                StepperPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                StepperPanel.Visibility = Visibility.Visible;
                btnStep.Visibility = Visibility.Visible;
                // The #VALUE# placeholder shows the value the next manual press will write. That
                // is StepValue only when m_StepState is true; otherwise it is "0".
                string temp = this.m_StepTooltipText;
                temp = temp.Replace("#ITEMNAME#", MonitorUISettings.StepItem.ItemName);
                if (m_StepState && MonitorUISettings.StepType == MonitorUISettings.StepTypes.Manual)
                {
                    temp = temp.Replace("#VALUE#", MonitorUISettings.StepValue.ToString());
                    this.labelStepper.Content = this.m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0116") + " " + MonitorUISettings.StepItem.ItemName + ":";
                }
                else
                {
                    temp = temp.Replace("#VALUE#", "0");
                    this.labelStepper.Content = this.m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0117") + " " + MonitorUISettings.StepItem.ItemName + ":";
                }
                btnStep.ToolTip = temp;

                // Binding the button's Content to StepItem's ItemFormattedValue replaces the
                // language binding SetLanguageBindings put on the same property, so the button
                // shows the item's live value.
                Binding valueBinding = new Binding("ItemFormattedValue");
                valueBinding.Source = MonitorUISettings.StepItem;
                btnStep.SetBinding(ContentControl.ContentProperty, valueBinding);

            }

            // Any pulse timer is stopped. A new one starts only for the pulse step type while
            // Running, so changing settings while paused or stopped leaves no pulse timer ticking.
            if (m_PulseStepTimer != null)
            {
                m_PulseStepTimer.Stop();
            }

            if (MonitorUISettings.StepType == MonitorUISettings.StepTypes.Pulse && MonitorState == MonitorStates.Running)
            {
                m_PulseStepTimer = new DispatcherTimer();
                // StepInterval is read as milliseconds; for example, 250 gives a tick every
                // quarter second.
                m_PulseStepTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)MonitorUISettings.StepInterval);
                m_PulseStepTimer.Tick += new EventHandler(PulseStepTimer_Tick);
                m_PulseStepTimer.Start();
            }



        }

        /// <summary>
        /// Starts a new run, or continues after a stop. A view that is already running or paused is
        /// left as is; resuming goes through PauseMonitoring.
        /// </summary>
        public void StartMonitoring()
        {
            // If monitoring is running, don't start again
            if (this.MonitorState == MonitorStates.Running)
            {
                return;
            }

            // If monitoring is paused, don't start again
            if (this.MonitorState == MonitorStates.Paused)
            {
                return;
            }

            #region Settings related
            // Buffer limit per line from the file size option: megabytes times 1,000,000, divided
            // by 12 and then by the signal count, in integer arithmetic. For example, 10 MB with 4
            // signals gives 10000000 / 12 = 833333, then / 4 = 208333.
            long maxFileSizeNumber = (long)App.Options.MonitorOptions.FileMaxSizeMb;
            long fileMaxDataSize = maxFileSizeNumber * 1000000 / 12 / this.MonitorSignalGroup.MonitorSignals.Count;
            monitorControl.MaxDataBufferSize(fileMaxDataSize);

            // Set monitor starting time if did not continue from previous recording
            if (MonitorTime != 0)
            {
                // Get start time
                DateTime resumingTime = System.DateTime.Now;

                // Add split
                this.monitorControl.AddAxisSplitter(MonitorTime, resumingTime, this.m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0052") + ": " + resumingTime.ToLongTimeString(), false);
            }
            else
            {
                // A fresh recording starts its time axis now. When MonitorTime is nonzero, the
                // axis instead gets a splitter at that time, labelled with the resume clock time,
                // so earlier data stays on the same axis.
                this.monitorControl.XAxis.OriginTime = System.DateTime.Now;
            }

            foreach (MonitorSignal signal in this.MonitorSignalGroup.MonitorSignals)
            {
                // Clears each signal's DerivateTime at the start of every run.
                signal.DerivateTime = null;
            }

            // Timed stop
            if (App.Options.MonitorOptions.StopOption == DCT.Settings.MonitoringOptions.StopCriteria.RecordPredefinedTime)
            {
                // StopTime is used only when it is exactly 8 characters long. It is split on ':'
                // into hours, minutes and seconds, so "01:30:00" stops the run after 1 h 30 min.
                // Any other length starts no timer, and a non-numeric piece makes Int32.Parse
                // throw.
                string temp = App.Options.MonitorOptions.StopTime;
                if (temp.Length == 8)
                {
                    string[] pieces = temp.Split(new char[] { ':' });
                    m_TimedStopTimer = new DispatcherTimer();
                    m_TimedStopTimer.Interval = new System.TimeSpan(Int32.Parse(pieces[0]), Int32.Parse(pieces[1]), Int32.Parse(pieces[2]));
                    m_TimedStopTimer.Tick += new EventHandler(TimedStopTimer_Tick);
                    m_TimedStopTimer.Start();
                }
            }
            else if (m_TimedStopTimer != null)
            {
                // With any other stop option, a timer left over from an earlier run is stopped and
                // dropped.
                m_TimedStopTimer.Stop();
                m_TimedStopTimer = null;
            }
            #endregion

            // Restore Autoscroll to its last state
            this.monitorControl.EnableAutoscroll = m_AutoscrollStateBeforeStop;
            // A start clears the flag StopMonitoringByLive sets, so a later ViewActivated does not
            // start the run a second time.
            m_MonitorStoppedByDCT = false;

            if (MonitorUISettings.StepType == MonitorUISettings.StepTypes.Pulse)
            {
                m_PulseStepTimer = new DispatcherTimer();
                m_PulseStepTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)MonitorUISettings.StepInterval);
                m_PulseStepTimer.Tick += new EventHandler(PulseStepTimer_Tick);
                m_PulseStepTimer.Start();
            }

            // The sampler starts before MonitorState becomes Running. Values delivered in between
            // reach NewValue while the state is still Stopped and are dropped.
            m_SampleThread.Start(MonitorSignalGroup.SamplingInterval);

            // Show working status.
            m_Drive.SetWorkingStatus(GalbeVan.Drive.WorkingStatusSource.Monitoring, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0053"), true);

            // Set monitoring state to : Monitoring Started.
            MonitorState = MonitorStates.Running;
        }

        /// <summary>
        /// Ends the run. The state changes first, so NewValue stops drawing and buffering
        /// immediately. Then the sampler and the timers are stopped, points held from a pause are
        /// flushed to the lines, and the autoscroll setting is kept for the next start. The pulse
        /// timer is stopped but not dropped.
        /// </summary>
        public void StopMonitoring()
        {
            // Set monitoring state to : Monitoring Stopped.
            MonitorState = MonitorStates.Stopped;

            m_SampleThread.Stop();

            if (m_TimedStopTimer != null)
            {
                m_TimedStopTimer.Stop();
                m_TimedStopTimer = null;
            }

            if (m_TriggerTimer != null)
            {
                m_TriggerTimer.Stop();
                m_TriggerTimer = null;
            }

            if (m_PulseStepTimer != null)
            {
                m_PulseStepTimer.Stop();
            }

            // A stop during a pause still draws the points gathered while paused.
            CheckForPointsCollectedDuringPause();

            // Save Autoscrolling status
            m_AutoscrollStateBeforeStop = this.monitorControl.EnableAutoscroll;
            // Hide working status.
            m_Drive.SetWorkingStatus(GalbeVan.Drive.WorkingStatusSource.Monitoring, "", false);
        }

        /// <summary>
        /// Stop requested from outside the view. Only an active run is stopped, and the flag makes
        /// the next ViewActivated restart it.
        /// </summary>
        public void StopMonitoringByLive()
        {
            if (MonitorState == MonitorStates.Running || MonitorState == MonitorStates.Paused)
            {
                m_MonitorStoppedByDCT = true;
                StopMonitoring();
            }
        }

        /// <summary>
        /// Toggles between Running and Paused without touching the sampler. Pausing routes incoming
        /// values into a new buffer instead of the lines. Resuming restores autoscroll, replays the
        /// buffer into the lines and only then sets Running.
        /// </summary>
        public void PauseMonitoring()
        {
            if (this.MonitorState != MonitorStates.Paused)
            {
                // Save Autoscrolling status
                m_AutoscrollStateBeforeStop = this.monitorControl.EnableAutoscroll;

                m_PointsCollectedWhilePaused = new Dictionary<MonitorSignal, List<Point>>();

                // Show working status.
                m_Drive.SetWorkingStatus(GalbeVan.Drive.WorkingStatusSource.Monitoring, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0054"), true);


                // Set monitoring state to : Paused.
                MonitorState = MonitorStates.Paused;
            }
            else
            {
                // Restore autoscroll mode
                this.monitorControl.EnableAutoscroll = m_AutoscrollStateBeforeStop;

                CheckForPointsCollectedDuringPause();

                // Show working status.
                m_Drive.SetWorkingStatus(GalbeVan.Drive.WorkingStatusSource.Monitoring, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0053"), true);

                // Set monitoring state to : Started.
                MonitorState = MonitorStates.Running;
            }
        }

        /// <summary>
        /// Flushes points buffered during a pause, in the same way StopMonitoring does.
        /// </summary>
        public void SampleThreadShutdown()
        {
            CheckForPointsCollectedDuringPause();
        }

        /// <summary>
        /// Fills a print template and the XPS document with the plot image and one table row per
        /// signal. A first pass adds rows only to find where the first page overflows and estimate
        /// totalPages. The template is then reset and the diagram added. A second pass adds the
        /// rows again, starting a new page each time AddLine reports no room. Exceptions are
        /// rethrown wrapped.
        /// </summary>
        public void FillPrintData(ref PrintQueue printQueue, ref DocumentTemplate template, ref XPS xpsDocument,
            Int32 currentPageNumber, Int32 totalPages, String comment, String driveName, String filePath, String viewName)
        {
            try
            {
                // Only a MonitorTemplate can hold monitor rows; any other template type is
                // rejected.
                if (template is MonitorTemplate == false)
                {
                    throw new Exception("Template not valid. Must be MonitorTemplate.");
                }

                MainWindow page = Application.Current.MainWindow as MainWindow;

                // Do updatelayout() and arrange() for monitor control in order
                // to ensure proper drawing of data.
                this.monitorControl.UpdateLayout();
                // The control is arranged at its current actual size before GetViewAsImage renders
                // it.
                this.monitorControl.Arrange(new Rect(0.0, 0.0, this.monitorControl.ActualWidth, this.monitorControl.ActualHeight));

                String name, unit, leftRuler, rightRuler, rulerDelta, topRuler, bottomRuler, rulerDeltaY, min, max, symbol, colorString;
                Color color;

                for (Int32 index = 0; index < MonitorSignalGroup.MonitorSignals.Count; index++)
                {
                    // Get signal attributes as string
                    name = this.MonitorSignalGroup.MonitorSignals[index].Name;
                    color = this.MonitorSignalGroup.MonitorSignals[index].Color;
                    symbol = this.MonitorSignalGroup.MonitorSignals[index].Symbol;
                    colorString = this.MonitorSignalGroup.MonitorSignals[index].SignalType;
                    unit = this.MonitorSignalGroup.MonitorSignals[index].Unit;
                    leftRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerLeft.ToString();
                    rightRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerRight.ToString();
                    rulerDelta = this.MonitorSignalGroup.MonitorSignals[index].RulerDelta.ToString();
                    rulerDeltaY = this.MonitorSignalGroup.MonitorSignals[index].RulerDeltaY.ToString();
                    topRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerTop.ToString();
                    bottomRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerBottom.ToString();
                    min = Math.Round(this.MonitorSignalGroup.MonitorSignals[index].Min, 3).ToString();
                    max = Math.Round(this.MonitorSignalGroup.MonitorSignals[index].Max, 3).ToString();

                    // If AddLine() return false, we know that template cannot accommodate more data lines on
                    // this page. Therefore, we calculate how many pages there are to be made and exit for-loop.
                    if (template.AddLine(name, colorString, color, symbol, unit, min, max, leftRuler, rightRuler, rulerDelta, topRuler, bottomRuler, rulerDeltaY) == false)
                    {
                        // Page estimate from the overflow position. If AddLine fails at index 11,
                        // pageBreakIndex is 10, and with 25 signals 25 / 10 + 0.5 = 3.0 rounds to
                        // 3 pages. totalPages is a by-value parameter, so the estimate goes to
                        // ResetTemplate and is not returned to the caller.
                        Decimal pageBreakIndex = Convert.ToDecimal(index - 1);   // - 1 because we started filling this page from the previous one.
                        Decimal totalSignals = Convert.ToDecimal(this.MonitorSignalGroup.MonitorSignals.Count);
                        Decimal pagesLeft = totalSignals / pageBreakIndex;
                        totalPages = Convert.ToInt32(Math.Round(pagesLeft + 0.5m));
                        break;
                    }

                }

                // Continue filling remaining signals to new pages
                page.ResetTemplate(ref template, currentPageNumber, totalPages, comment, driveName, filePath, viewName);

                // Now the MonitorView has noted that there are more signals than can fit to this page.
                // Therefore, we divide signals to new pages.
                template.AddDiagram(this.monitorControl.GetViewAsImage(App.Options.MonitorOptions.ShowSymbolsInPrint));

                // True when the last row went onto the current page, meaning that page still has
                // to be added after the loop. With no signals the loop never runs, this stays
                // false and no page is added.
                Boolean pageFilled = false;

                for (Int32 index = 0; index < MonitorSignalGroup.MonitorSignals.Count; index++)
                {
                    // Get signal attributes as string
                    name = this.MonitorSignalGroup.MonitorSignals[index].Name;
                    color = this.MonitorSignalGroup.MonitorSignals[index].Color;
                    symbol = this.MonitorSignalGroup.MonitorSignals[index].Symbol;
                    colorString = this.MonitorSignalGroup.MonitorSignals[index].SignalType;
                    unit = this.MonitorSignalGroup.MonitorSignals[index].Unit;
                    leftRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerLeft.ToString();
                    rightRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerRight.ToString();
                    rulerDelta = this.MonitorSignalGroup.MonitorSignals[index].RulerDelta.ToString();
                    rulerDeltaY = this.MonitorSignalGroup.MonitorSignals[index].RulerDeltaY.ToString();
                    topRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerTop.ToString();
                    bottomRuler = this.MonitorSignalGroup.MonitorSignals[index].RulerBottom.ToString();
                    min = Math.Round(this.MonitorSignalGroup.MonitorSignals[index].Min, 3).ToString();
                    max = Math.Round(this.MonitorSignalGroup.MonitorSignals[index].Max, 3).ToString();

                    // On overflow the full page is finished: columns are fixed, the page is
                    // appended and the page number advances. The template is then reset, and
                    // index-- makes the loop retry the same signal on the new page.
                    if (template.AddLine(name, colorString, color, symbol, unit, min, max, leftRuler, rightRuler, rulerDelta, topRuler, bottomRuler, rulerDeltaY) == false)
                    {
                        // Fix canvas column positions
                        template.FixCanvasColumns();

                        // Xps document is into previous page. Therefore, we need to create a new one.
                        xpsDocument.AddPage(printQueue, template.PageContent);
                        currentPageNumber++;

                        page.ResetTemplate(ref template, currentPageNumber, totalPages, comment, driveName, filePath, viewName);

                        // Reset page is filled flag.
                        pageFilled = false;

                        // Reset index to draw the last line to the new page
                        index--;
                    }
                    else
                    {
                        // Set page is filled flag.
                        pageFilled = true;
                    }
                }

                // Adds the last, partly filled page before the document is marked ready.
                if (pageFilled == true)
                {
                    // Xps document is into previous page. Therefore, we need to create a new one.
                    template.FixCanvasColumns();
                    xpsDocument.AddPage(printQueue, template.PageContent);
                }

                xpsDocument.DocumentIsReady();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to fill data to the template. " + e.Message);
            }

        }

        /// <summary>
        /// Adds a drive item as a new plotted signal with the next preset color, or a random one
        /// once GoodColors runs out, and the next symbol. With the warning option on and 30 or more
        /// signals present, the user can decline and the method returns false. It returns true once
        /// the signal is added and the sample thread is told.
        /// </summary>
        public bool AddParameterToMonitor(GalbeVan.Item param)
        {
            MainWindow page = Application.Current.MainWindow as MainWindow;

            if (App.Options.MonitorOptions.ShowWarningIfTooManySignals)
            {
                if (MonitorSignalGroup.MonitorSignals.Count >= 30)
                {
                    if (MessageBox.Show(App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0003"), App.Language.GetValueFromLanguageFileByID("lang_text_reporting_0006"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }

            MonitorSignal signal = new MonitorSignal(param, null);

            // The line is created with the signal's own Min and Max as its axis limits.
            signal.Line = monitorControl.AddLine(signal.Min, signal.Max);

            // These handlers keep the plot line and the default signal file in step with edits
            // made to the signal in the list or the dialogs.
            signal.EventAutoScaleChange += new ChangedAutoScaleEventHandler(signal_EventAutoScaleChange);
            signal.EventColorChange += new ChangedColorEventHandler(signal_EventColorChange);
            signal.EventLimitsChange += new ChangedLimitsEventHandler(signal_EventLimitsChange);
            signal.EventVisibilityChange += new ChangedVisibilityEventHandler(signal_EventVisibilityChange);

            MonitorSignalGroup.MonitorSignals.Add(signal);

            // Refreshes the displayed-order snapshot that ctxMoveItemExecute relies on.
            this.SaveMonitorSignalCollectionOrder();

            if (m_CurrentColor < GoodColors.Length)
            {
                signal.Color = GoodColors[m_CurrentColor];
                m_CurrentColor++;
            }
            else
            {
                // Beyond the fifteen preset colors, each channel comes from Random.Next(0, 255),
                // which yields 0 to 254, with full opacity.
                Color t = new Color();
                t.R = (byte)m_ColorRandom.Next(0, 255);
                t.G = (byte)m_ColorRandom.Next(0, 255);
                t.B = (byte)m_ColorRandom.Next(0, 255);
                t.A = (byte)255;
                signal.Color = t;
            }
            AssignSymbolToSignal(signal);

            monitorControl.UpdateLayout();

            m_SampleThread.SignalsChanged();

            return true;
        }

        /// <summary>
        /// Adds an existing signal, such as one copied by LoadSignals, keeping its stored color,
        /// visibility and autoscale on the new line. Unlike the item overload it asks nothing,
        /// consumes no color slot and returns nothing.
        /// </summary>
        public void AddParameterToMonitor(MonitorSignal signal)
        {
            signal.EventAutoScaleChange += new ChangedAutoScaleEventHandler(signal_EventAutoScaleChange);
            signal.EventColorChange += new ChangedColorEventHandler(signal_EventColorChange);
            signal.EventLimitsChange += new ChangedLimitsEventHandler(signal_EventLimitsChange);
            signal.EventVisibilityChange += new ChangedVisibilityEventHandler(signal_EventVisibilityChange);

            signal.Line = monitorControl.AddLine(signal.Min, signal.Max);
            signal.Line.Color = signal.Color;
            signal.Line.Visible = signal.IsVisible;
            signal.Line.Autoscale = signal.Scale;

            MonitorSignalGroup.MonitorSignals.Add(signal);

            this.SaveMonitorSignalCollectionOrder();

            AssignSymbolToSignal(signal);

            monitorControl.UpdateLayout();

            m_SampleThread.SignalsChanged();
        }

        /// <summary>
        /// Clears the view. It stops any run, removes every plot line, drops one navigator row per
        /// signal and replaces the group with a new empty one that the list is rebound to. The
        /// color and symbol cursors are left as they are.
        /// </summary>
        public void Destroy()
        {
            if (MonitorState != MonitorStates.Stopped)
            {
                StopMonitoring();
            }

            for (int index = 0; index < MonitorSignalGroup.MonitorSignals.Count; index++)
            {
                MonitorSignal s = MonitorSignalGroup.MonitorSignals[index];
                monitorControl.RemoveLine(s.Line);
                // Always index 0: each call removes the first row, so the loop drops as many rows
                // as there are signals.
                m_TextboxNavi.RemoveIndex(0);
            }

            MonitorSignalGroup = new MonitorSignalGroup(m_Drive.CommunicationSettings.Info);
            listSignals.ItemsSource = MonitorSignalGroup.MonitorSignals;
            MonitorTime = 0;
        }

        /// <summary>
        /// Saving a monitor file is allowed only while stopped.
        /// </summary>
        public bool SaveDMDCanExecute()
        {
            if (MonitorState == MonitorStates.Stopped)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Delegates to MonitorFileIO with SaveMonitorFilePath, which the caller sets beforehand.
        /// </summary>
        public void SaveMonitorFile(SaveAs.Type type)
        {
            MonitorFileIO io = new MonitorFileIO(m_Drive, this, monitorControl);
            
            io.SaveMonitorFile(type, SaveMonitorFilePath);
            
        }

        public bool LoadDMDCanExecute()
        {
            if (MonitorState == MonitorStates.Stopped)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the current signals and data with a file's contents. The view is emptied first,
        /// and MonitorFileIO loads the file under a wait cursor. The group's interval is then
        /// copied into the UI settings; otherwise ApplyNewSettings would overwrite the loaded
        /// interval with the old setting.
        /// </summary>
        public void OpenDMDFile(string filePath)
        {
            Destroy();

            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            MonitorFileIO io = new MonitorFileIO(m_Drive, this, monitorControl);
            io.LoadDMDFile(filePath);

            // Forces a garbage collection after the load, before the cursor is restored.
            System.GC.Collect();
            System.Windows.Input.Mouse.OverrideCursor = null;

            MonitorUISettings.SampleInterval = MonitorSignalGroup.SamplingInterval;
            ApplyNewSettings();
        }
        #endregion
        #region Eventhandlers
        /// <summary>
        /// Stops a column being dragged narrower than COLUMN_MIN_WIDTH: once its actual width drops
        /// below 20, it is set back to 20. Drags from thumbs that are not inside a
        /// GridViewColumnHeader are ignored.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Thumb t = (e.OriginalSource as Thumb);
            GridViewColumnHeader h = (t.TemplatedParent) as GridViewColumnHeader;
            if (h == null)
                return;
            if (h.Column.ActualWidth < COLUMN_MIN_WIDTH)
            {
                h.Column.Width = COLUMN_MIN_WIDTH;
            }
        }

        /// <summary>
        /// Opens MonitorSettingsDialog focused on the double-clicked signal, if one is selected and
        /// the signal properties option is enabled. Accepted changes are applied with
        /// ApplyNewSettings. InvalidateRequerySuggested makes the commands re-evaluate CanExecute
        /// after the modal dialog.
        /// </summary>
        void listSignals_DoubleClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (listSignals.SelectedItem == null)
            {
                return;
            }

            MainWindow page = Application.Current.MainWindow as MainWindow;

            // If not enabled to modify settings during monitoring -> return.
            if (App.Options.MonitorOptions.EnableSignalPropertiesWindow == false)
            {
                return;
            }

            // Copies the group's interval into the settings before the dialog, so the dialog edits
            // the current value.
            MonitorUISettings.SampleInterval = MonitorSignalGroup.SamplingInterval;
            m_SampleThread.SampleIntervalChanged();

            MonitorSettingsDialog ms = new MonitorSettingsDialog(MonitorUISettings, MonitorSignalGroup, listSignals, m_hiddenListSignals, m_SignalListColumnOrder,
                    listSignals.SelectedItem as MonitorSignal, m_Symbols, m_Drive, this);
            ms.ShowInTaskbar = true;
            ms.SymbolList = this.m_Symbols;
            ms.UpdateComboSymbolsBox(listSignals.SelectedItem as MonitorSignal);
            ms.ShowDialog();
            CommandManager.InvalidateRequerySuggested();

            // Returns focus to the hosting tab and restores the monitoring help page after the
            // modal dialog.
            if (Parent is TabItemWithClose)
            {
                ((TabItemWithClose)Parent).Focus();
            }
            App.Help.UpdatePage(HelpManager.HelpPages.Monitoring);
            if (ms.DialogResult == true)
            {
                ApplyNewSettings();
            }
        }

        /// <summary>
        /// Refreshes every signal's ruler readouts from the control, whichever ruler moved. The
        /// argument is not read, so the toolbar handlers pass null after resetting or toggling
        /// rulers. Left and right values are stored as text; top and bottom are stored as returned.
        /// </summary>
        void monitorControl_RulerPositionChanged(Monitor.Ruler changedRuler)
        {
            foreach (MonitorSignal signal in MonitorSignalGroup.MonitorSignals)
            {
                signal.RulerLeft = this.monitorControl.GetRulerValueAt(signal.Line, Monitor.RulerType.Left).ToString();
                signal.RulerRight = this.monitorControl.GetRulerValueAt(signal.Line, Monitor.RulerType.Right).ToString();
                signal.RulerTop = this.monitorControl.GetRulerValueAt(signal.Line, Monitor.RulerType.Top);
                signal.RulerBottom = this.monitorControl.GetRulerValueAt(signal.Line, Monitor.RulerType.Bottom);
            }
        }

        /// <summary>
        /// Copies the plot's new limits for changedLine into its signal and marks the file
        /// modified.
        /// </summary>
        void monitorControl_MinMaxLimitsChanged(Monitor.Line changedLine, double min, double max)
        {
            foreach (MonitorSignal signal in MonitorSignalGroup.MonitorSignals)
            {
                if (signal.Line == changedLine)
                {
                    // The limits handler is detached around the two assignments. Any
                    // EventLimitsChange they raise then does not run signal_EventLimitsChange and
                    // push the same limits back into the axis. The loop stops at the first
                    // matching signal.
                    signal.EventLimitsChange -= new ChangedLimitsEventHandler(signal_EventLimitsChange);
                    signal.Min = min;
                    signal.Max = max;
                    signal.EventLimitsChange += new ChangedLimitsEventHandler(signal_EventLimitsChange);
                    break;
                }
            }
            this.MonitorFileModified();
        }

        /// <summary>
        /// The reverse direction: limits edited on the signal are applied to its line's axis.
        /// </summary>
        void signal_EventLimitsChange(object sender)
        {
            MonitorSignal changedSignal = (sender as MonitorSignal);
            changedSignal.Line.Axis.SetMinMax(changedSignal.Min, changedSignal.Max);
            this.MonitorFileModified();
        }

        void signal_EventColorChange(object sender)
        {
            MonitorSignal changedSignal = (sender as MonitorSignal);
            changedSignal.Line.Color = changedSignal.Color;
            this.MonitorFileModified();
        }

        /// <summary>
        /// Autoscale on fits the axis to the data and keeps autoscaling; off puts the axis back to
        /// the signal's default limits.
        /// </summary>
        void signal_EventAutoScaleChange(object sender)
        {
            MonitorSignal changedSignal = (sender as MonitorSignal);
            if (changedSignal.Scale)
            {
                changedSignal.Line.ScaleToFit();
                changedSignal.Line.Autoscale = true;
            }
            else
            {
                changedSignal.Line.Axis.SetMinMax(changedSignal.DefaultMinLimit, changedSignal.DefaultMaxLimit);
                changedSignal.Line.Autoscale = false;
            }
            this.MonitorFileModified();
        }

        void signal_EventVisibilityChange(object sender)
        {
            MonitorSignal changedSignal = (sender as MonitorSignal);
            changedSignal.Line.Visible = changedSignal.IsVisible;
            this.MonitorFileModified();
        }

        /// <summary>
        /// Entry point for sampled values. While Running the point goes straight to the signal's
        /// line, while Paused it is kept per signal, and while Stopped it is dropped. The buffer is
        /// locked because CheckForPointsCollectedDuringPause reads it under the same lock.
        /// </summary>
        public void NewValue(MonitorSignal signal, double X, double Y)
        {
            if (MonitorState == MonitorStates.Running)
            {
                signal.Line.AppendData(X, Y);
            }
            else if (MonitorState == MonitorStates.Paused)
            {
                lock (m_PointsCollectedWhilePaused)
                {
                    if (!m_PointsCollectedWhilePaused.ContainsKey(signal))
                    {
                        m_PointsCollectedWhilePaused[signal] = new List<Point>();
                    }
                    m_PointsCollectedWhilePaused[signal].Add(new Point(X, Y));
                }
            }
        }

        public void ThreadStopMonitoring()
        {
            StopMonitoring();
        }

        /// <summary>
        /// Schedules the end of a run after a trigger. The timer interval is TriggerPostSamples
        /// milliseconds, so 500 stops the run half a second later, and the signal is kept for the
        /// message shown then.
        /// </summary>
        public void TriggerSignal(MonitorSignal signal)
        {
            m_TriggerTimer = new DispatcherTimer();

            m_TriggerTimer.Interval = new TimeSpan(0, 0, 0, 0, signal.TriggerPostSamples);
            m_TriggerTimer.Tick += new EventHandler(TriggerTimer_Tick);
            m_TriggerTimer.Start();

            m_TriggeredSignal = signal;
        }

        /// <summary>
        /// Measured sample rate, exposed with change notification so that UI bound to it updates
        /// when it is set.
        /// </summary>
        public long RealSampleRate
        {
            get
            {
                return m_realSampleRate;
            }
            set
            {
                m_realSampleRate = value;
                this.NotifyChanged("RealSampleRate");
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped and dropped before the run is stopped. A message then
        /// names the triggering signal, or leaves the placeholder empty when none is recorded.
        /// </summary>
        private void TriggerTimer_Tick(object sender, EventArgs e)
        {
            m_TriggerTimer.Stop();
            m_TriggerTimer = null;

            StopMonitoring();

            String text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0028");
            String caption = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0027");

            if (m_TriggeredSignal != null)
            {
                text = text.Replace("#ITEMNAME#", m_TriggeredSignal.Name);
                MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                text = text.Replace("#ITEMNAME#", "");
                MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            m_TriggeredSignal = null;
        }

        /// <summary>
        /// Reads total physical memory from the WMI Win32_ComputerSystem class and divides by
        /// 1048576 to give megabytes, so 8589934592 bytes gives 8192. Only the first result is
        /// used; a failure or no result gives 0.
        /// </summary>
        private double GetRAMSizeInMB()
        {
            try
            {
                System.Management.ManagementObjectSearcher searchProcedure = new System.Management.ManagementObjectSearcher("Select * From Win32_ComputerSystem");
                foreach (System.Management.ManagementObject item in searchProcedure.Get())
                {
                    double sizeInBytes = Convert.ToDouble(item["TotalPhysicalMemory"]);
                    double sizeInMB = sizeInBytes / 1048576;
                    return sizeInMB;
                }
            }
            catch (Exception)
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// One-shot timed stop: the timer is stopped and dropped, the run is stopped, and then the
        /// user is told.
        /// </summary>
        private void TimedStopTimer_Tick(object sender, EventArgs e)
        {
            m_TimedStopTimer.Stop();
            m_TimedStopTimer = null;

            StopMonitoring();

            String text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0034");
            String caption = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0033");

            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #region Toolbar related eventhanders
        /// <summary>
        /// Settings toolbar command: same flow as the row double-click, but with no signal
        /// preselected in the dialog.
        /// </summary>
        private void tbSettingsCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            MonitorUISettings.SampleInterval = MonitorSignalGroup.SamplingInterval;
            m_SampleThread.SampleIntervalChanged();

            MainWindow page = Application.Current.MainWindow as MainWindow;
            MonitorSettingsDialog ms = new MonitorSettingsDialog(MonitorUISettings, MonitorSignalGroup, listSignals, m_hiddenListSignals, m_SignalListColumnOrder, null, m_Symbols, m_Drive, this);
            ms.ShowInTaskbar = true;
            ms.ShowDialog();
            CommandManager.InvalidateRequerySuggested();
            if (Parent is TabItemWithClose)
            {
                ((TabItemWithClose)Parent).Focus();
            }
            App.Help.UpdatePage(HelpManager.HelpPages.Monitoring);
            if (ms.DialogResult == true)
            {
                ApplyNewSettings();
            }
        }
        private void tbSettingsCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        private void tbStartCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // e may be null, so this handler can also be called directly.
            if (e != null)
            {
                e.Handled = true;
            }
        
            StartMonitoring();
        }

        /// <summary>
        /// Replays buffered pause points into their signals' lines, per signal in the order they
        /// arrived. It then clears and nulls the buffer, so the next pause starts with a new one.
        /// Nothing happens when no buffer exists.
        /// </summary>
        private void CheckForPointsCollectedDuringPause()
        {
            if (m_PointsCollectedWhilePaused != null)
            {
                lock (m_PointsCollectedWhilePaused)
                {
                    foreach (KeyValuePair<MonitorSignal, List<Point>> kvp in m_PointsCollectedWhilePaused)
                    {
                        MonitorSignal signal = kvp.Key;
                        List<Point> points = kvp.Value;

                        if (points != null)
                        {
                            foreach (Point p in points)
                            {
                                signal.Line.AppendData(p.X, p.Y);
                            }
                        }
                    }
                }
                m_PointsCollectedWhilePaused.Clear();
                this.m_PointsCollectedWhilePaused = null;
            }
        }

        /// <summary>
        /// A start requires no active run, at least one signal and a drive Mode equal to 1; a null
        /// group or drive skips its check. StartMonitoring divides by the signal count, and both
        /// the F5 shortcut and the start command check here first.
        /// </summary>
        private Boolean CanMonitorStart()
        {
            Boolean start = true;
            if (MonitorState == MonitorStates.Running || MonitorState == MonitorStates.Paused)
            {
                start = false;
            }
            if ((MonitorSignalGroup != null) && (MonitorSignalGroup.MonitorSignals.Count == 0))
            {
                start = false;
            }
            if ((m_Drive != null) && (m_Drive.Mode != 1))
            {
                start = false;
            }
            return start;
        }

        private void tbStartCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = CanMonitorStart();
        }

        private void tbPauseCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }
            PauseMonitoring();
        }

        /// <summary>
        /// Enabled while Running or Paused. Each requery also syncs the pause toggle button's
        /// checked state with Paused.
        /// </summary>
        private void tbPauseCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Boolean pause = false;
            if (MonitorState == MonitorStates.Running)
            {
                pause = true;
            }
            if (MonitorState == MonitorStates.Paused)
            {
                pause = true;
            }
            btnMonitorPause.IsChecked = (MonitorState == MonitorStates.Paused);
            e.CanExecute = pause;
            e.Handled = true;
        }

        private void tbStopCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }
            StopMonitoring();
        }

        /// <summary>
        /// Stop is enabled whenever the state is Running or Paused.
        /// </summary>
        private void tbStopCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            Boolean stop = false;

            if (MonitorState != MonitorStates.Stopped)
            {
                stop = true;
            }
            e.CanExecute = stop;  // Monitoring is stopped initially
            e.Handled = true;
        }

        /// <summary>
        /// Asks for confirmation. On OK the plot data is cleared and MonitorTime reset, so the next
        /// start begins a new time origin instead of adding a splitter.
        /// </summary>
        private void tbClearCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            MessageBoxResult res = MessageBoxResult.OK;
                
                MainWindow page = Application.Current.MainWindow as MainWindow;
                ConfirmActionMessageBox ins = new ConfirmActionMessageBox(page, App.Language.GetValueFromLanguageFileByID("lang_text_dct_0281"), App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0075"));
                res = ins.Show();

            if (res == MessageBoxResult.OK)
            {
                this.monitorControl.Clear();
                MonitorTime = 0;
            }
        }

        /// <summary>
        /// Clearing is allowed only while stopped.
        /// </summary>
        private void tbClearCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (MonitorState == MonitorStates.Stopped)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        private void tbZoomRulerCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            this.monitorControl.StartRulerZoom();
        }

        private void tbZoomRulerCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Boolean draw = true;
            e.CanExecute = draw;
            e.Handled = true;
        }

        private void tbZoomLassoCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            this.monitorControl.StartStopLassoZoom();
        }

        /// <summary>
        /// Requery keeps the lasso toggle button checked while the control is in lasso mode.
        /// </summary>
        private void tbZoomLassoCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.monitorControl != null)
            {
                btnZoomLasso.IsChecked = this.monitorControl.IsLassoZooming;
            }

            Boolean draw = true;
            e.CanExecute = draw;
            e.Handled = true;
        }

        private void tbAutoscrollCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Toggles autoscroll; the CanExecute handler mirrors the new state onto the toggle
            // button.
            this.monitorControl.EnableAutoscroll = !this.monitorControl.EnableAutoscroll;
        }

        private void tbAutoscrollCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.monitorControl != null)
            {
                btnAutoscroll.IsChecked = this.monitorControl.EnableAutoscroll;
            }

            Boolean draw = true;
            e.CanExecute = draw;
            e.Handled = true;
        }

        private void tbZoomResetCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            this.monitorControl.UndoLastZoom();
        }

        /// <summary>
        /// Undo zoom is enabled only after a zoom has been done.
        /// </summary>
        private void tbZoomResetCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.monitorControl != null)
            {
                e.CanExecute = this.monitorControl.IsZoomingDone;
            }
            e.Handled = true;
        }

        private void tbRulersToScreenCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Moves the rulers back on screen, then refreshes the ruler readouts in the list.
            this.monitorControl.ResetRulers();
            monitorControl_RulerPositionChanged(null);
        }

        private void tbRulersToScreenCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        #endregion Toolbar related eventhandlers

        #region ContextMenu Items Command eventhandlers
        private void tbHRulersEnableCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // After toggling, the readouts are refreshed for every signal.
            this.monitorControl.EnableHorizontalRulers = !this.monitorControl.EnableHorizontalRulers;
            monitorControl_RulerPositionChanged(null);
        }

        private void tbHRulersEnableCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.monitorControl != null)
            {
                btnHRulers.IsChecked = this.monitorControl.EnableHorizontalRulers;
            }
            e.CanExecute = true;
            e.Handled = true;
        }

        private void tbVRulersEnableCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            this.monitorControl.EnableVerticalRulers = !this.monitorControl.EnableVerticalRulers;
            monitorControl_RulerPositionChanged(null);
        }

        private void tbVRulersEnableCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (this.monitorControl != null)
            {
                btnVRulers.IsChecked = this.monitorControl.EnableVerticalRulers;
            }
            e.CanExecute = true;
            e.Handled = true;
        }

        #endregion ContextMenu Command CanExecute eventhanders
        #region Context menu command eventhandlers
        /// <summary>
        /// Sets the display format of each selected signal from the executing command's Name. A
        /// name other than the three created in CreateContextMenus leaves signals unchanged.
        /// </summary>
        private void ctxViewValueAsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            RoutedCommand routedUiCommand = e.Command as RoutedCommand;
            if (routedUiCommand != null)
            {
                for (int i = 0; i < listSignals.SelectedItems.Count; i++)
                {
                    MonitorSignal signal = listSignals.SelectedItems[i] as MonitorSignal;
                    if (signal != null)
                    {
                        if (routedUiCommand.Name == "ViewDecimal")
                            signal.ShowValue = MonitorSignal.ShowValueType.Decimal;
                        else if (routedUiCommand.Name == "ViewHexaDecimal")
                            signal.ShowValue = MonitorSignal.ShowValueType.Hexadecimal;
                        else if (routedUiCommand.Name == "ViewBinary")
                            signal.ShowValue = MonitorSignal.ShowValueType.Binary;
                    }
                }
            }
        }

        private void ctxViewValueAsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Resets each selected signal's limits and turns its autoscale off, marking the file
        /// modified once per signal.
        /// </summary>
        private void ctxResetLimitsExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            RoutedCommand routedUiCommand = e.Command as RoutedCommand;
            if (routedUiCommand != null)
            {
                for (int i = 0; i < listSignals.SelectedItems.Count; i++)
                {
                    MonitorSignal signal = listSignals.SelectedItems[i] as MonitorSignal;
                    if (signal != null)
                    {
                        signal.ResetLimits();

                        signal.Scale = false;
                        MonitorFileModified();
                    }
                }
            }
        }

        private void ctxResetLimitsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Removes the selected signals. The selection is copied first because removing items from
        /// the bound collection changes listSignals.SelectedItems during the loop. Each removal
        /// takes the row's displayed index for the navigator, removes the plot line and tells the
        /// sample thread. Afterwards the order snapshot and the default signal file are refreshed
        /// directly, not through MonitorFileModified.
        /// </summary>
        private void ctxRemoveLineExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            RoutedCommand routedUiCommand = e.Command as RoutedCommand;
            if (routedUiCommand != null)
            {
                List<MonitorSignal> list = new List<MonitorSignal>();
                for (int i = 0; i < listSignals.SelectedItems.Count; i++)
                {
                    list.Add(listSignals.SelectedItems[i] as MonitorSignal);
                }

                foreach (MonitorSignal signal in list)
                {
                    int removedIndex = listSignals.Items.IndexOf(signal);
                    monitorControl.RemoveLine(signal.Line);
                    m_TextboxNavi.RemoveIndex(removedIndex);
                    MonitorSignalGroup.MonitorSignals.Remove(signal);
                    m_SampleThread.SignalsChanged();
                }

                this.SaveMonitorSignalCollectionOrder();
                this.SavePreviousSignals();
            }
        }

        /// <summary>
        /// Enabled when at least one row is selected.
        /// </summary>
        private void ctxRemoveLineCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (listSignals.SelectedItem != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Stores listSignals.Items in displayed order, including any header sort, as a new
        /// collection, so it never equals the group's collection by reference.
        /// </summary>
        private void SaveMonitorSignalCollectionOrder()
        {
            m_listSignalTempOrder = new ObservableCollection<MonitorSignal>();

            foreach (MonitorSignal sig in this.listSignals.Items)
            {
                this.m_listSignalTempOrder.Add(sig);
            }
        }

        /// <summary>
        /// Moves the single selected signal one place up or down in the underlying collection. Sort
        /// descriptions are removed first, and the collection is reordered to match the last
        /// displayed order, so the move is relative to what the user saw.
        /// </summary>
        private void ctxMoveItemExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            RoutedCommand routedUiCommand = e.Command as RoutedCommand;
            if (routedUiCommand != null)
            {
                MonitorSignal selected = (MonitorSignal)listSignals.SelectedItem;
                ListViewSorter.RemoveSortDescriptions(listSignals);

                // First check is ListView items order changed when GridViewHeader click occured
                if (m_listSignalTempOrder != this.MonitorSignalGroup.MonitorSignals)
                {
                    // Removing and appending each signal in snapshot order rebuilds that order. A
                    // snapshot [C, A, B] over [A, B, C] gives [A, B, C], then [B, C, A], then [C,
                    // A, B]. The snapshot then points at the group's collection, so later moves
                    // skip this step until the next add, remove or sort.
                    foreach (MonitorSignal sig in this.m_listSignalTempOrder)
                    {
                        this.MonitorSignalGroup.MonitorSignals.Remove(sig);
                        this.MonitorSignalGroup.MonitorSignals.Add(sig);
                    }
                    this.m_listSignalTempOrder = this.MonitorSignalGroup.MonitorSignals;
                }

                // Bounds come from ctxMoveItemCanExecute: up only above index 0, down only above
                // the last row. For example, a signal at index 2 moved up is removed and
                // reinserted at 1.
                int index = (int)MonitorSignalGroup.MonitorSignals.IndexOf(selected);
                MonitorSignalGroup.MonitorSignals.RemoveAt(index);
                if (routedUiCommand.Name == "MoveItemUp")
                {
                    MonitorSignalGroup.MonitorSignals.Insert(--index, selected);
                }
                else if (routedUiCommand.Name == "MoveItemDown")
                {
                    MonitorSignalGroup.MonitorSignals.Insert(++index, selected);
                }
                listSignals.SelectedItem = selected;
                listSignals.ScrollIntoView(selected);

                this.MonitorFileModified();

            }
        }

        /// <summary>
        /// Enabled only when there is more than one row, exactly one is selected and the move stays
        /// inside the list. A missing snapshot is replaced by the group's own collection.
        /// </summary>
        private void ctxMoveItemCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool canExec = false;
            if (listSignals != null && listSignals.Items.Count > 1 && listSignals.SelectedItems.Count == 1)
            {
                if (listSignals.SelectedItem != null)
                {
                    RoutedCommand routedUiCommand = e.Command as RoutedCommand;
                    Object selected = listSignals.SelectedItem;

                    if (routedUiCommand != null)
                    {
                        if (m_listSignalTempOrder == null)
                        {
                            m_listSignalTempOrder = this.MonitorSignalGroup.MonitorSignals;
                        }

                        int index = m_listSignalTempOrder.IndexOf((MonitorSignal)selected);

                        if (routedUiCommand.Name == "MoveItemUp" && index > 0)
                        {
                            canExec = true;
                        }
                        else if (routedUiCommand.Name == "MoveItemDown" && index < listSignals.Items.Count - 1)
                        {
                            canExec = true;
                        }
                    }
                }
            }
            e.CanExecute = canExec;
            e.Handled = true;
        }

        #endregion Context menu command eventhandlers
        #region SignalListPanel eventhandlers
        private void HideButton_Checked(object sender, RoutedEventArgs e)
        {
            // The height of grid row 1 is stored, then row 2 gets zero height and the splitter is
            // disabled. The Unchecked handler gives row 2 the stored height.
            m_listSignalsHeight = MonitorGrid.RowDefinitions[1].Height;
            MonitorGrid.RowDefinitions[2].Height = new GridLength(0);
            gridSplitter.IsEnabled = false;
            e.Handled = true;
            HideButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0122");
        }

        private void HideButton_Unchecked(object sender, RoutedEventArgs e)
        {
            MonitorGrid.RowDefinitions[2].Height = m_listSignalsHeight;
            gridSplitter.IsEnabled = true;
            e.Handled = true;
            HideButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0007");
        }

        /// <summary>
        /// Toggles the item picker combos and keeps the toggle button in step. It ignores its
        /// arguments, so comboItems_ItemSelected calls it with null to close the pickers.
        /// </summary>
        private void btnAddSignal_Click(object sender, RoutedEventArgs e)
        {
            if (comboItems.Visibility == Visibility.Collapsed)
            {
                btnAddSignal.IsChecked = true;
                comboItems.Visibility = Visibility.Visible;
                comboTypes.Visibility = Visibility.Visible;
            }
            else
            {
                btnAddSignal.IsChecked = false;
                comboItems.Visibility = Visibility.Collapsed;
                comboTypes.Visibility = Visibility.Collapsed;
            }
        }

        private void comboTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateComboItems();
            e.Handled = true;
        }


        /// <summary>
        /// Refills the item combo with the drive items of the selected type from the drive's root
        /// group. The wait cursor is restored in the finally block even if filling throws.
        /// </summary>
        private void UpdateComboItems()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                DriveItemComboBoxItem selected;
                if ((selected = this.comboTypes.SelectedItem as DriveItemComboBoxItem) != null)
                {
                    DriveItemComboFillerHelper filler = new DriveItemComboFillerHelper();
                    List<GalbeVan.Item.ItemType> itemTypes = new List<GalbeVan.Item.ItemType>();
                    itemTypes.Add(selected.ItemType);
                    comboItems.ItemsSource = filler.GetComboBoxItems(m_Drive.RootGroup, itemTypes, false);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Adds the chosen item as a signal, marks the file modified, closes the pickers and clears
        /// the combo selection. Entries without a drive item are ignored.
        /// </summary>
        void comboItems_ItemSelected(object sender, object selectedItem)
        {
            AutoCompleteComboBoxItem selected;
            if ((selected = selectedItem as AutoCompleteComboBoxItem) != null)
            {
                if (selected.Item != null)
                {
                    this.AddParameterToMonitor(selected.Item);
                    this.MonitorFileModified();
                    btnAddSignal_Click(this, null);
                    comboItems.SelectedItem = null;
                }
            }
        }



        /// <summary>
        /// Keyboard handling for the min and max boxes. Return or Escape moves focus to the list
        /// and back, so the box loses focus once; a TextBox.Text binding with the default LostFocus
        /// trigger updates its source at that point. Up and Down go to the same column in the
        /// neighbouring row, or stay put at the ends. Tab switches between the min and max box of
        /// the same row.
        /// </summary>
        private void editMinMax_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb;
            if ((tb = sender as TextBox) != null)
            {
                if (e.Key == Key.Return || e.Key == Key.Escape)
                {
                    listSignals.Focus();
                    tb.Focus();
                    tb.SelectAll();
                    e.Handled = true;
                }
                else if (e.Key == Key.Down)
                {
                    listSignals.Focus();
                    TextBox t = m_TextboxNavi.GetBoxVertical(sender as TextBox, true);
                    if (t != null)
                    {
                        t.Focus();
                        t.SelectAll();
                    }
                    else
                    {
                        tb.Focus();
                        tb.SelectAll();
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Up)
                {
                    listSignals.Focus();
                    TextBox t = m_TextboxNavi.GetBoxVertical(sender as TextBox, false);
                    if (t != null)
                    {
                        t.Focus();
                        t.SelectAll();
                    }
                    else
                    {
                        tb.Focus();
                        tb.SelectAll();
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Tab)
                {
                    listSignals.Focus();
                    TextBox t = m_TextboxNavi.GetBoxHorizontal(tb);
                    if (t != null)
                    {
                        t.Focus();
                    }
                    e.Handled = true;
                }
            }
        }

        private void MinTextBox_Initialized(object sender, EventArgs e)
        {
            // Boxes are registered as the XAML creates them, so navigator indexes follow row
            // creation order. Removals by index keep the two lists aligned with the signal rows.
            m_TextboxNavi.AddMinBox(sender as TextBox);
        }

        private void MaxTextBox_Initialized(object sender, EventArgs e)
        {
            m_TextboxNavi.AddMaxBox(sender as TextBox);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            TextBox t;
            if ((t = sender as TextBox) != null)
            {
                t.SelectAll();
            }
        }

        private void TextBox_Selected(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
            TextBox t;
            if ((t = sender as TextBox) != null)
            {
                t.SelectAll();
            }
        }

        private void TextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            TextBox t;
            if ((t = sender as TextBox) != null)
            {
                t.SelectAll();
            }
        }

        /// <summary>
        /// The press is always marked handled, so the TextBox does not place the caret or start a
        /// selection. An unfocused box is focused instead, and its GotFocus handler then selects
        /// all text.
        /// </summary>
        private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            TextBox t;
            if (((t = sender as TextBox) != null) &&
                (!t.IsKeyboardFocusWithin))
            {
                e.Handled = true;
                t.Focus();
            }
        }

        #endregion
        #region Stepping eventhandlers

        #endregion
        #endregion
        #region SignalListPanel eventhandlers
        #region Help command eventhandlers
        /// <summary>
        /// Saves a snapshot under the next free file name: the base name (default "snap"), a
        /// six-digit counter from 000000 and the format name as extension. For example,
        /// snap000000.PNG is used, or snap000001.PNG if that exists. DMD saves the visible X range
        /// through MonitorFileIO; PNG renders MonitorGrid at 96 dpi. A fading popup by the snapshot
        /// button then shows the saved path.
        /// </summary>
        private void tbSaveSnapshotCmdExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            String snapName;
            String snapPath = App.Options.MonitorOptions.SnapFilePath;
            String snapBaseName = App.Options.MonitorOptions.SnapName;
            if (snapBaseName.Length == 0)
                snapBaseName = "snap";
            if (snapPath.Length == 0)
                snapPath = System.Environment.CurrentDirectory;
            int fileIndex = 0;
            String snapNameNoPath;
            do
            {
                snapNameNoPath = snapBaseName;
                snapNameNoPath += String.Format("{0:000000}", fileIndex);
                snapNameNoPath += ".";
                snapNameNoPath += App.Options.MonitorOptions.SnapShotFormatOption.ToString();
                snapName = Path.Combine(snapPath, snapNameNoPath);
                fileIndex++;
            }
            while (File.Exists(snapName));

            if (App.Options.MonitorOptions.SnapShotFormatOption == Settings.MonitoringOptions.SnapShotFormats.DMD)
            {
                MonitorFileIO io = new MonitorFileIO(m_Drive, this, this.monitorControl);
                io.SaveDMDFile(snapName, monitorControl.XAxis.Min, monitorControl.XAxis.Max);
            }
            else if (App.Options.MonitorOptions.SnapShotFormatOption == Settings.MonitoringOptions.SnapShotFormats.PNG)
            {
                double height = MonitorGrid.ActualHeight;
                double width = MonitorGrid.ActualWidth;

                RenderTargetBitmap bmp = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Default);
                bmp.Render(MonitorGrid);

                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));

                FileStream fs = new FileStream(snapName, FileMode.Create);
                encoder.Save(fs);
                fs.Close();
            }

            Popup popup = new Popup();
            popup.AllowsTransparency = true;
            popup.PopupAnimation = PopupAnimation.Fade;

            string tbSnapText = App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0121");
            tbSnapText = tbSnapText + ": " + snapName;
            popup.Child = new TextBlock()
            {
                Text = tbSnapText,
                Background = new SolidColorBrush(Colors.LightYellow)
            };
            popup.PlacementTarget = btnSnapshot;
            popup.IsOpen = true;
            // StaysOpen false closes the popup on the next click outside it.
            popup.StaysOpen = false;

        }

        /// <summary>
        /// Enabled only when the configured snapshot folder exists.
        /// </summary>
        private void tbSaveSnapshotCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            String folderPath = App.Options.MonitorOptions.SnapFilePath;
            if (System.IO.Directory.Exists(folderPath))
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }
        #endregion
        #region Steering eventhandlers
        /// <summary>
        /// Writes a step value to StepItem on the drive. In manual mode presses alternate: starting
        /// with m_StepState false, the first press writes "0" and sets the state true, and the
        /// second writes StepValue and sets it false. In the other modes a press writes "0". The
        /// tooltip then shows the value the next manual press will write.
        /// </summary>
        private void btnStep_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            if (MonitorUISettings.StepItem == null)
            {
                return;
            }
            if (MonitorUISettings.StepType == MonitorUISettings.StepTypes.Manual)
            {
                lock (MonitorUISettings.StepItem)
                {
                    if (m_StepState)
                    {
                        MonitorUISettings.StepItem.ItemEditableValue = MonitorUISettings.StepValue.ToString();
                    }
                    else
                    {
                        MonitorUISettings.StepItem.ItemEditableValue = "0";
                    }
                    m_StepState = !m_StepState;
                }
            }
            else
            {
                lock (MonitorUISettings.StepItem)
                {
                    MonitorUISettings.StepItem.ItemEditableValue = "0";
                }
            }

            if (m_Drive != null)
            {
                Byte invalidSyntax = 0;
                // invalidSyntax is passed by reference for WriteValue to fill; its value is not
                // checked here.
                this.m_Drive.WriteValue(MonitorUISettings.StepItem, false, ref invalidSyntax);
            }

            String temp = this.m_StepTooltipText;
            temp = temp.Replace("#ITEMNAME#", MonitorUISettings.StepItem.ItemName);
            if (m_StepState && MonitorUISettings.StepType == MonitorUISettings.StepTypes.Manual)
            {
                temp = temp.Replace("#VALUE#", MonitorUISettings.StepValue.ToString());
            }
            else
            {
                temp = temp.Replace("#VALUE#", "0");
            }
            btnStep.ToolTip = temp;
        }

        /// <summary>
        /// Each pulse timer tick writes StepValue to StepItem on the drive, holding the item's lock
        /// while the value is set.
        /// </summary>
        private void PulseStepTimer_Tick(object sender, EventArgs e)
        {
            if (MonitorUISettings.StepItem == null)
            {
                return;
            }
            if (MonitorUISettings.StepType == MonitorUISettings.StepTypes.Pulse)
            {
                lock (MonitorUISettings.StepItem)
                {
                    MonitorUISettings.StepItem.ItemEditableValue = MonitorUISettings.StepValue.ToString();
                }
            }
            if (m_Drive != null)
            {
                Byte invalidSyntax = 0;
                this.m_Drive.WriteValue(MonitorUISettings.StepItem, false, ref invalidSyntax);
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Sets the images of the toolbar buttons.
        /// </summary>
        private void LoadAndStyleToolbarButton(ButtonBase btn, string file)
        {
            // A missing image leaves the button's existing content. A loaded image gets the shared
            // imgToolBarStyle resource.
            Image img = WPFTools.LoadImageFromFile(file);
            if (img != null)
            {
                img.Style = (System.Windows.Style)Application.Current.Resources["imgToolBarStyle"];
                btn.Content = img;
            }
        }


        /// <summary>
        /// Icons come from the Images folder under the application base directory; any failure is
        /// rethrown wrapped.
        /// </summary>
        private void SetToolbarIcons()
        {
            try
            {
                string path = AppDomain.CurrentDomain.BaseDirectory; // Get start up path

                LoadAndStyleToolbarButton(btnMonitorStart, Path.Combine(path, @"Images\play.png"));
                LoadAndStyleToolbarButton(btnMonitorPause, Path.Combine(path, @"Images\pause.png"));
                LoadAndStyleToolbarButton(btnMonitorStop, Path.Combine(path, @"Images\stop.png"));

                LoadAndStyleToolbarButton(btnMonitorClear, Path.Combine(path, @"Images\clear.png"));
              
                LoadAndStyleToolbarButton(btnAutoscroll, Path.Combine(path, @"Images\autoscroll.png"));

                LoadAndStyleToolbarButton(btnZoomRuler, Path.Combine(path, @"Images\ruler_zoom.png"));
                LoadAndStyleToolbarButton(btnZoomLasso, Path.Combine(path, @"Images\lasso_zoom.png"));
                LoadAndStyleToolbarButton(btnZoomReset, Path.Combine(path, @"Images\reset_zoom.png"));

                LoadAndStyleToolbarButton(btnRulersToScreen, Path.Combine(path, @"Images\center_rulers.png"));
                LoadAndStyleToolbarButton(btnVRulers, Path.Combine(path, @"Images\vertical_rulers.png"));
                LoadAndStyleToolbarButton(btnHRulers, Path.Combine(path, @"Images\horizontal_rulers.png"));
                LoadAndStyleToolbarButton(btnDetach, Path.Combine(path, @"Images\detach_attach.png"));
                LoadAndStyleToolbarButton(btnPrint, Path.Combine(path, @"Images\print_preview.png"));

                LoadAndStyleToolbarButton(btnMonitorSave, Path.Combine(path, @"Images\save.png"));
                LoadAndStyleToolbarButton(btnMonitorSettings, Path.Combine(path, @"Images\monitoring_settings.png"));

                LoadAndStyleToolbarButton(btnHelp, Path.Combine(path, @"Images\help.png"));

                LoadAndStyleToolbarButton(btnSnapshot, Path.Combine(path, @"Images\snapshot.png"));

                LoadAndStyleToolbarButton(btnDetachFullscreen, Path.Combine(path, @"Images\detach_fullscreen.png"));
            }
            catch (Exception e)
            {
                throw new Exception("Failed to set toolbar icons. " + e.Message);
            }
        }



        /// <summary>
        /// Binds tooltips and labels by XPath to the MainWindow's "Language" XmlDataProvider, so
        /// they follow its content. Column headers and a few texts are copied once as plain
        /// strings. It ends by recording the column headers in column order and loading the step
        /// tooltip template. It is called from the constructor and from ApplyMonitorSettings.
        /// </summary>
        private void SetLanguageBindings()
        {
            try
            {
                MainWindow page = Application.Current.MainWindow as MainWindow;

                m_selectText = App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0073");

                // Toolbar
                SetLanguageBinding(this.btnMonitorStart, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0055']");
                SetLanguageBinding(this.btnMonitorPause, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0056']");
                SetLanguageBinding(this.btnMonitorStop, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0057']");

                SetLanguageBinding(this.btnMonitorClear, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0058']");

                SetLanguageBinding(this.btnAutoscroll, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0059']");

                SetLanguageBinding(this.btnZoomRuler, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0061']");
                SetLanguageBinding(this.btnZoomLasso, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0062']");
                SetLanguageBinding(this.btnZoomReset, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0063']");

                SetLanguageBinding(this.btnRulersToScreen, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0064']");
                SetLanguageBinding(this.btnVRulers, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0065']");
                SetLanguageBinding(this.btnHRulers, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0066']");
                SetLanguageBinding(btnDetachFullscreen, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_0093']");
                SetLanguageBinding(btnDetach, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_0092']");
                SetLanguageBinding(this.btnPrint, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0069']");

                SetLanguageBinding(this.btnMonitorSave, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0070']");
                SetLanguageBinding(this.btnMonitorSettings, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0071']");

                SetLanguageBinding(this.btnHelp, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_0052']");

                SetLanguageBinding(this.btnSnapshot, FrameworkElement.ToolTipProperty, "Text[@ID='lang_text_dct_monitor_0074']");

                // Signal items
                SetLanguageBinding(labelStepper, ContentProperty, "Text[@ID='lang_text_dct_monitor_0004']");
                SetLanguageBinding(this.btnStep, ContentProperty, "Text[@ID='lang_text_dct_monitor_0005']");
                SetLanguageBinding(this.btnAddSignal, ContentProperty, "Text[@ID='lang_text_dct_monitor_0006']");
                // HideButton gets a plain string because the hide handlers overwrite its content
                // directly.
                this.HideButton.Content = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0007");
                SetLanguageBinding(this.MoveItemUpButton, ContentProperty, "Text[@ID='lang_text_dct_monitor_0008']");
                SetLanguageBinding(this.MoveItemDownButton, ContentProperty, "Text[@ID='lang_text_dct_monitor_0009']");
                SetLanguageBinding(this.labelSamplerate, ContentProperty, "Text[@ID='lang_text_dct_monitor_0029']");
                SetLanguageBinding(this.labelSamplerateUnit, ContentProperty, "Text[@ID='lang_text_dct_monitor_0030']");

                // Signal list headers
                this.hdrVisible.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0051");
                this.hdrColor.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0037");
                this.hdrType.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0038");
                this.hdrID.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_parameter_0013");
                this.hdrName.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0039");
                this.hdrValue.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0040");
                this.hdrUnit.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0041");
                this.hdrMin.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0042");
                this.hdrMax.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0043");
                this.hdrScale.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0044");
                this.hdrLeftRuler.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0045");
                this.hdrRightRuler.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0046");
                this.hdrRulerDeltaX.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0049");
                this.hdrTopRuler.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0047");
                this.hdrBottomRuler.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0048");
                this.hdrRulerDeltaY.Header = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0050");

                // Rebuilt after the headers are set, so it holds the current language's texts in
                // column order.
                m_SignalListColumnOrder = new List<string>();

                GridView listView = (this.listSignals.View as GridView);

                foreach (GridViewColumn gvc in listView.Columns)
                {
                    m_SignalListColumnOrder.Add(Convert.ToString(gvc.Header));
                }

                m_StepTooltipText = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0026");
            }
            catch (Exception e)
            {
                throw new Exception("Failed to set language bindings. " + e.Message);
            }
        }

        /// <summary>
        /// The binding source is the "Language" resource found from MainWindow; FindResource throws
        /// when that resource is missing.
        /// </summary>
        private void SetLanguageBinding(FrameworkElement element, DependencyProperty property, string xpath)
        {
            MainWindow page = Application.Current.MainWindow as MainWindow;
            Binding languageBinding = new Binding();
            languageBinding.Source = (XmlDataProvider)page.FindResource("Language");
            languageBinding.XPath = xpath;
            element.SetBinding(property, languageBinding);
        }

        /// <summary>
        /// Asks before closing a view whose run is still active; answering No keeps the view open.
        /// </summary>
        public override bool IsClosingViewOK()
        {
            if (MonitorState != MonitorStates.Stopped)
            {
                String text = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0036");
                String caption = m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0035");
                if (MessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Closing empties the view through Destroy.
        /// </summary>
        public override void CloseView()
        {
            this.Destroy();
        }

        /// <summary>
        /// Shows this view's run state in the drive's working status, and restarts a run that
        /// StopMonitoringByLive stopped. It also ends the loading phase, so MonitorFileModified
        /// saves edits from here on, and writes the current signals to the default file.
        /// </summary>
        public override void ViewActivated()
        {
            //Update working status if monitoring is ongoing
            if (MonitorState == MonitorStates.Running)
            {
                        // Show working status.
                        m_Drive.SetWorkingStatus(GalbeVan.Drive.WorkingStatusSource.Monitoring, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0053"), true);
            }
            else if (MonitorState == MonitorStates.Paused)
            {
                        // Show working status.
                        m_Drive.SetWorkingStatus(GalbeVan.Drive.WorkingStatusSource.Monitoring, m_languageManager.GetValueFromLanguageFileByID("lang_text_dct_monitor_0054"), true);
            }
            else
            {
                m_Drive.SetWorkingStatus(GalbeVan.Drive.WorkingStatusSource.Monitoring, "", false);
            }
            // start monitoring if it has been stopped by DCT
            if (this.m_MonitorStoppedByDCT)
            {
                this.m_MonitorStoppedByDCT = false;
                this.StartMonitoring();
            }

            this.m_monitorJustLoading = false;

            this.SavePreviousSignals();

            //->when attached
            if (IsAttached)
            {
                //overwrite the global help manager with this monitorview
                App.Help.UpdatePage(HelpManager.HelpPages.Monitoring);
            }
        }

        /// <summary>
        /// Renders MonitorGrid at its actual size and 96 dpi and places it on the clipboard as a
        /// bitmap.
        /// </summary>
        public override void CopyViewToClipboard()
        {
            // Copy monitoring screen to clipboard
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)this.MonitorGrid.ActualWidth, (int)this.MonitorGrid.ActualHeight, 96, 96, PixelFormats.Default);
            rtb.Render(MonitorGrid);

            Clipboard.SetDataObject(new DataObject(DataFormats.Bitmap, rtb));
        }

        public override bool CopyViewToClipboard_CanExecute()
        {
            return true;
        }

        #region toolbar
        private void listSignals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// A column header click sorts the list by that header's text through ListViewSorter, then
        /// snapshots the new displayed order for the move commands.
        /// </summary>
        void listSignals_Click(Object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null)
            {
                return;
            }
            if (headerClicked.Column == null)
            {
                return;
            }

            ListViewSorter.SortListView(listSignals, headerClicked.Column.Header.ToString());

            this.SaveMonitorSignalCollectionOrder();
        }

        /// <summary>
        /// Tracks the min and max TextBoxes in two parallel lists indexed by row, for arrow and Tab
        /// navigation in the signal list.
        /// </summary>
        internal class MonitorViewTextBoxNavigator
        {
            private List<TextBox> m_MinBoxes;
            private List<TextBox> m_MaxBoxes;

            public MonitorViewTextBoxNavigator()
            {
                m_MaxBoxes = new List<TextBox>();
                m_MinBoxes = new List<TextBox>();
            }

            public void AddMinBox(TextBox box)
            {
                m_MinBoxes.Add(box);
            }

            public void AddMaxBox(TextBox box)
            {
                m_MaxBoxes.Add(box);
            }

            /// <summary>
            /// Removes row i from each list that is long enough; out-of-range indexes are ignored.
            /// </summary>
            public void RemoveIndex(int i)
            {
                if (m_MinBoxes.Count > i)
                {
                    m_MinBoxes.RemoveAt(i);
                }
                if (m_MaxBoxes.Count > i)
                {
                    m_MaxBoxes.RemoveAt(i);
                }
            }

            /// <summary>
            /// Given a box from either list, returns the other column's box in the same row, or
            /// null for an unknown or null box.
            /// </summary>
            public TextBox GetBoxHorizontal(TextBox box)
            {
                if (box != null)
                {
                    int index = m_MaxBoxes.FindIndex(b => b == box);
                    if (index != -1)
                    {
                        return m_MinBoxes[index];
                    }

                    index = m_MinBoxes.FindIndex(b => b == box);
                    if (index != -1)
                    {
                        return m_MaxBoxes[index];
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the box one row below or above in the same column, or null at the ends or
            /// for an unknown box.
            /// </summary>
            public TextBox GetBoxVertical(TextBox box, bool below)
            {
                if (box != null)
                {
                    int index = m_MaxBoxes.FindIndex(b => b == box);
                    if (index != -1)
                    {
                        return below ? BoxBelow(m_MaxBoxes, index) : BoxAbove(m_MaxBoxes, index);
                    }

                    index = m_MinBoxes.FindIndex(b => b == box);
                    if (index != -1)
                    {
                        return below ? BoxBelow(m_MinBoxes, index) : BoxAbove(m_MinBoxes, index);
                    }
                }
                return null;
            }

            /// <summary>
            /// Null for the first row, since nothing lies above it.
            /// </summary>
            private TextBox BoxAbove(List<TextBox> list, int index)
            {
                if (index > 0 && index < list.Count)
                {
                    return list[index - 1];
                }
                return null;
            }

            /// <summary>
            /// Null for the last row; in a three-row list, index 2 returns null.
            /// </summary>
            private TextBox BoxBelow(List<TextBox> list, int index)
            {
                if (index >= 0 && index < list.Count - 1)
                {
                    return list[index + 1];
                }
                return null;
            }
        }

        /// <summary>
        /// Values of MonitorState; Stopped is 0, the default a new view starts in.
        /// </summary>
        public enum MonitorStates
        {
            Stopped = 0,
            Running = 1,
            Paused = 2,
        }
    }
}
