/*
 * Builds the monitor view's named controls in code and wires their events, maps command callbacks
 * onto methods of the same class, and turns monitor signals into signal items. InitializeLayout
 * assigns every named control field and attaches handlers to a few of them. The Connect methods
 * attach handlers to individual controls of the signal list, one control per call. CursorTracker
 * pairs text boxes by list index so that either box of a pair leads to its partner. The two
 * helpers at the end look up a signal's position in MonitorSignalGroup and cast list items back to
 * MonitorSignal.
 */
namespace App.Drives
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using DCT.Monitoring;

    public partial class MonitorView : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        #region Nested Classes

        /// <summary>
        /// Keeps pairs of text boxes and finds the partner of a text box
        /// </summary>
        internal partial class CursorTracker
        {
            /// <summary>
            /// The two lists are matched by index: entry i of leftTextBoxes and entry i of
            /// primaryTextBoxes form one pair. The pairs stay correct only if boxes are added to
            /// both lists in the same order.
            /// </summary>
            private List<TextBox> leftTextBoxes;
            private List<TextBox> primaryTextBoxes;

            public CursorTracker()
            {
                primaryTextBoxes = new List<TextBox>();
                leftTextBoxes = new List<TextBox>();
            }

            public void AddLeftTextBox(TextBox target)
            {
                leftTextBoxes.Add(target);
            }

            /// <summary>
            /// Right-hand boxes go into primaryTextBoxes, which is the list FindTextBox searches
            /// first.
            /// </summary>
            public void AddRightTextBox(TextBox target)
            {
                primaryTextBoxes.Add(target);
            }

            /// <summary>
            /// Each list is checked against index on its own, so a list too short for index is
            /// skipped instead of throwing. Removing shifts later entries down in both lists. For
            /// example, with three pairs, removing index 0 turns the pair at 2 into the pair at 1,
            /// and the lists stay matched while their counts are equal.
            /// </summary>
            public void RemoveTextBoxAt(int index)
            {
                if (leftTextBoxes.Count > index)
                {
                    leftTextBoxes.RemoveAt(index);
                }
                if (primaryTextBoxes.Count > index)
                {
                    primaryTextBoxes.RemoveAt(index);
                }
            }

            /// <summary>
            /// Returns the partner of a box. For example, with primaryTextBoxes [A, B] and
            /// leftTextBoxes [C, D], FindTextBox(B) finds index 1 and returns D. FindTextBox(C)
            /// misses the primary list, finds index 0 in the left list and returns A. A null or
            /// unknown box returns null.
            /// </summary>
            public TextBox FindTextBox(TextBox target)
            {
                if (target != null)
                {
                    // The == lambda compares references, so only the same TextBox instance
                    // matches. The primary list is searched first, so a box stored in both lists
                    // resolves to its left-hand partner.
                    int index = primaryTextBoxes.FindIndex(x => x == target);
                    if (index != -1)
                    {
                        return leftTextBoxes[index];
                    }
                    index = leftTextBoxes.FindIndex(x => x == target);
                    if (index != -1)
                    {
                        return primaryTextBoxes[index];
                    }
                }
                return null;
            }
        }
        #endregion

        #region Layout
        /// <summary>
        /// These fields are null until InitializeLayout assigns them. They are internal, so other
        /// code in the assembly can reach them.
        /// </summary>
        internal ToolBar mainToolBar;
        internal Button StartButton;
        internal CheckBox AutoScaleCheckBox;
        internal CheckBox LogCheckBox;
        internal Button ZoomInButton;
        internal Button ClearButton;
        internal Button ZoomOutButton;
        internal Button FitButton;
        internal CheckBox GridCheckBox;
        internal Button PlayButton;
        internal Button PauseButton;
        internal CheckBox MarkerCheckBox;
        internal CheckBox HorizontalRulersCheckBox;
        internal CheckBox AutoscrollCheckBox;
        internal Button ExportButton;
        internal Button SaveButton;
        internal Button ReloadButton;
        internal Button SettingsButton;
        internal Button HelpButton;
        internal Button ScreenshotButton;
        internal Button CopyButton;
        internal Button RefreshButton;
        internal StackPanel toolbarPanel;
        internal ToggleButton HideToggleButton;
        internal ToggleButton AddSignalToggleButton;
        internal ComboBox SignalTypeComboBox;
        internal ItemSelectorControl SignalEditorPanel;
        internal Button zoomInButton;
        internal Button zoomOutButton;
        internal StackPanel bookmarkPanel;
        internal Label statusLabel;
        internal Button stepButton;
        internal StackPanel sampleRatePanel;
        internal Label cursorLabel;
        internal TextBlock valueText;
        internal Label rangeLabel;
        internal Label unitLabel;
        internal ProgressBar bufferProgress;
        internal Grid chartGrid;
        internal Monitor.Monitor chart;
        internal GridSplitter ChartSplitter;
        internal DockPanel mainDock;
        internal ListView signalList;
        /// <summary>
        /// There are sixteen fixed row controls, numbered 01 to 16. InitializeLayout creates each
        /// one but attaches no events to them.
        /// </summary>
        internal SignalRowControl signalValueLabel01;
        internal SignalRowControl signalValueLabel02;
        internal SignalRowControl signalValueLabel03;
        internal SignalRowControl signalValueLabel04;
        internal SignalRowControl signalValueLabel05;
        internal SignalRowControl signalValueLabel06;
        internal SignalRowControl signalValueLabel07;
        internal SignalRowControl signalValueLabel08;
        internal SignalRowControl signalValueLabel09;
        internal SignalRowControl signalValueLabel10;
        internal SignalRowControl signalValueLabel11;
        internal SignalRowControl signalValueLabel12;
        internal SignalRowControl signalValueLabel13;
        internal SignalRowControl signalValueLabel14;
        internal SignalRowControl signalValueLabel15;
        internal SignalRowControl signalValueLabel16;

        /// <summary>
        /// Creates the named controls of the view and connects their events
        /// </summary>
        private void InitializeLayout()
        {
            // Every field has to be assigned here before any handler or command reads it, or that
            // access would hit null.
            mainToolBar = new ToolBar();
            StartButton = new Button();
            AutoScaleCheckBox = new CheckBox();
            LogCheckBox = new CheckBox();
            ZoomInButton = new Button();
            ClearButton = new Button();
            ZoomOutButton = new Button();
            FitButton = new Button();
            GridCheckBox = new CheckBox();
            PlayButton = new Button();
            PauseButton = new Button();
            MarkerCheckBox = new CheckBox();
            HorizontalRulersCheckBox = new CheckBox();
            AutoscrollCheckBox = new CheckBox();
            ExportButton = new Button();
            SaveButton = new Button();
            ReloadButton = new Button();
            SettingsButton = new Button();
            HelpButton = new Button();
            ScreenshotButton = new Button();
            CopyButton = new Button();
            RefreshButton = new Button();
            toolbarPanel = new StackPanel();

            // Checked and Unchecked each get their own handler, so turning the toggle on and
            // turning it off run different code.
            HideToggleButton = new ToggleButton();
            HideToggleButton.Checked += new RoutedEventHandler(HideButton_Checked);
            HideToggleButton.Unchecked += new RoutedEventHandler(HideButton_Unchecked);

            // This toggle listens to Click instead, so one handler runs on every press whichever
            // state the toggle ends in.
            AddSignalToggleButton = new ToggleButton();
            AddSignalToggleButton.Click += new RoutedEventHandler(btnAddSignal_Click);

            SignalTypeComboBox = new ComboBox();
            SignalTypeComboBox.SelectionChanged += new SelectionChangedEventHandler(comboTypes_SelectionChanged);

            // ItemSelectorControl raises its own ItemSelected delegate type and also a plain
            // EventHandler when its drop-down opens.
            SignalEditorPanel = new ItemSelectorControl();
            SignalEditorPanel.ItemSelected += new ItemSelectorControl.ItemSelectedHandler(comboItems_ItemSelected);
            SignalEditorPanel.DropDownOpened += new EventHandler(ComboItems_OnDropDownOpened);

            zoomInButton = new Button();
            zoomOutButton = new Button();
            bookmarkPanel = new StackPanel();
            statusLabel = new Label();

            // Of the buttons created here, only stepButton gets a Click handler; the others stay
            // without handlers.
            stepButton = new Button();
            stepButton.Click += new RoutedEventHandler(btnStep_Click);

            sampleRatePanel = new StackPanel();
            cursorLabel = new Label();
            valueText = new TextBlock();
            rangeLabel = new Label();
            unitLabel = new Label();
            bufferProgress = new ProgressBar();
            chartGrid = new Grid();
            chart = new Monitor.Monitor();
            ChartSplitter = new GridSplitter();
            mainDock = new DockPanel();

            // The signal list reacts to key releases for editing and to selection changes, each
            // through its own handler.
            signalList = new ListView();
            signalList.KeyUp += new KeyEventHandler(SignalEditingKeyUp);
            signalList.SelectionChanged += new SelectionChangedEventHandler(listSignals_SelectionChanged);
            // AddHandler with ButtonBase.ClickEvent catches Click events that bubble up from
            // buttons inside the list's items. ListView has no Click event of its own to subscribe
            // to. It is registered without handledEventsToo, so clicks already marked handled
            // lower down do not reach it.
            signalList.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(listSignals_Click));

            signalValueLabel01 = new SignalRowControl();
            signalValueLabel02 = new SignalRowControl();
            signalValueLabel03 = new SignalRowControl();
            signalValueLabel04 = new SignalRowControl();
            signalValueLabel05 = new SignalRowControl();
            signalValueLabel06 = new SignalRowControl();
            signalValueLabel07 = new SignalRowControl();
            signalValueLabel08 = new SignalRowControl();
            signalValueLabel09 = new SignalRowControl();
            signalValueLabel10 = new SignalRowControl();
            signalValueLabel11 = new SignalRowControl();
            signalValueLabel12 = new SignalRowControl();
            signalValueLabel13 = new SignalRowControl();
            signalValueLabel14 = new SignalRowControl();
            signalValueLabel15 = new SignalRowControl();
            signalValueLabel16 = new SignalRowControl();
        }

        /// <summary>
        /// Connects a type text block of the signal list
        /// </summary>
        private void ConnectTypeTextBlock(TextBlock textBlock)
        {
            // MouseDown fires on the press, so the handler runs without waiting for the button to
            // be released.
            textBlock.MouseDown += new MouseButtonEventHandler(TypeItemTextBlock_MouseDown);
        }

        /// <summary>
        /// Connects a type combo box of the signal list
        /// </summary>
        private void ConnectTypeComboBox(ComboBox comboBox)
        {
            // Initialized fires once per combo box, after its properties are set, so the setup
            // handler runs for each instance as it is built.
            comboBox.Initialized += new EventHandler(signalListTypeCombo_Init);
        }

        /// <summary>
        /// Connects an item selector of the signal list
        /// </summary>
        private void ConnectItemSelector(ItemSelectorControl selector)
        {
            // This works like ConnectTypeComboBox but for item selectors, with its own Initialized
            // handler.
            selector.Initialized += new EventHandler(signalListItemCombo_Init);
        }

        /// <summary>
        /// Connects a minimum text box of the signal list
        /// </summary>
        private void ConnectMinTextBox(TextBox textBox)
        {
            // ConnectMinTextBox and ConnectMaxTextBox attach the same handlers except for
            // Initialized. Each call adds the handlers again, so connecting one box twice makes
            // every handler run twice.
            textBox.PreviewKeyDown += new KeyEventHandler(editMinMax_PreviewKeyDown);
            textBox.Initialized += new EventHandler(MinTextBox_Initialized);
            // GotKeyboardFocus and GotFocus are both subscribed. The first follows keyboard focus
            // and the second follows logical focus, so moving into the box can raise both.
            textBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_Selected);
            textBox.MouseDoubleClick += new MouseButtonEventHandler(TextBox_MouseDoubleClick);
            // Preview events tunnel down from the root, so this handler and the PreviewKeyDown
            // handler run before the text box handles the mouse press or key itself.
            textBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonDown);
            textBox.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
        }

        /// <summary>
        /// Connects a maximum text box of the signal list
        /// </summary>
        private void ConnectMaxTextBox(TextBox textBox)
        {
            textBox.PreviewKeyDown += new KeyEventHandler(editMinMax_PreviewKeyDown);
            textBox.Initialized += new EventHandler(MaxTextBox_Initialized);
            textBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_Selected);
            textBox.MouseDoubleClick += new MouseButtonEventHandler(TextBox_MouseDoubleClick);
            textBox.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(TextBox_PreviewMouseLeftButtonDown);
            // Being the last handler attached, GotFocus completes the same set of six
            // subscriptions as the minimum box.
            textBox.GotFocus += new RoutedEventHandler(TextBox_GotFocus);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each ExecuteXxx runs the XxxCommand it is named after and each CanExecuteXxx decides
        /// whether that command may run; Settings, ZoomRuler, RulersToScreen and ResetLimits have
        /// no CanExecute method.
        /// </summary>
        private void ExecuteSettings(object parameter)
        {
            StartMonitoring();
        }

        private void ExecuteStart(object parameter)
        {
            RequestFlush();
        }

        private bool CanExecuteStart(object parameter)
        {
            return CanResetView();
        }

        private void ExecuteRecord(object parameter)
        {
            // Recording runs through RecordNow, and CanRecordNow gates it.
            RecordNow();
        }

        private bool CanExecuteRecord(object parameter)
        {
            return CanRecordNow();
        }

        private void ExecutePause(object parameter)
        {
            ReloadSignals();
        }

        private bool CanExecutePause(object parameter)
        {
            return IsMonitorRunning();
        }

        private void ExecuteStop(object parameter)
        {
            ResetMonitor();
        }

        private bool CanExecuteStop(object parameter)
        {
            return IsMonitorPaused();
        }

        private void ExecuteClear(object parameter)
        {
            ShowTimeDialog();
        }

        private bool CanExecuteClear(object parameter)
        {
            return CanRecord();
        }

        private void ExecuteZoomRuler(object parameter)
        {
            ClearChart();
        }

        private void ExecuteAutoscroll(object parameter)
        {
            ToggleAutoscroll();
        }

        private bool CanExecuteAutoscroll(object parameter)
        {
            return SyncAutoscrollChecked();
        }

        private void ExecuteZoomReset(object parameter)
        {
            // ResetZoom runs the zoom reset, and it is enabled while IsZoomComplete returns true.
            ResetZoom();
        }

        private bool CanExecuteZoomReset(object parameter)
        {
            return IsZoomComplete();
        }

        private void ExecuteRulersToScreen(object parameter)
        {
            RefreshChartView();
        }

        private void ExecuteHRulersEnable(object parameter)
        {
            // Horizontal and vertical rulers use separate toggle and sync methods, so each axis is
            // switched on its own.
            ToggleHorizontalRulers();
        }

        private bool CanExecuteHRulersEnable(object parameter)
        {
            return SyncHorizontalRulersChecked();
        }

        private void ExecuteVRulersEnable(object parameter)
        {
            ToggleVerticalRulers();
        }

        private bool CanExecuteVRulersEnable(object parameter)
        {
            return SyncVerticalRulersChecked();
        }

        private void ExecuteSaveSnapshot(object parameter)
        {
            SaveSnapshot();
        }

        private bool CanExecuteSaveSnapshot(object parameter)
        {
            // Saving a snapshot is enabled only while SnapFolderExists returns true.
            return SnapFolderExists();
        }

        private void ExecuteNextBookMark(object parameter)
        {
            ScrollNextSplitter();
        }

        private bool CanExecuteNextBookMark(object parameter)
        {
            // The next and previous bookmark commands each pair a scroll method with a matching
            // CanScroll check in the same direction.
            return CanScrollNext();
        }

        private void ExecutePreviousBookMark(object parameter)
        {
            ScrollPreviousSplitter();
        }

        private bool CanExecutePreviousBookMark(object parameter)
        {
            return CanScrollPrevious();
        }

        private void ExecuteMoveItemUp(object parameter)
        {
            // The flag picks the direction: true moves the selected signal up and false moves it
            // down. CanMoveSelectedSignal gets the same flag, so the check and the action agree.
            ReorderSelectedSignal(true);
        }

        private bool CanExecuteMoveItemUp(object parameter)
        {
            return CanMoveSelectedSignal(true);
        }

        private void ExecuteMoveItemDown(object parameter)
        {
            // Moving down passes false to both the action and the check.
            ReorderSelectedSignal(false);
        }

        private bool CanExecuteMoveItemDown(object parameter)
        {
            return CanMoveSelectedSignal(false);
        }

        private void ExecuteResetLimits(object parameter)
        {
            ScaleSelectedSignals();
        }

        private void ExecuteRemoveLine(object parameter)
        {
            MoveSelectedSignals();
        }

        private bool CanExecuteRemoveLine(object parameter)
        {
            return IsNoSignalSelected();
        }
        #endregion

        /// <summary>
        /// Creates the signal item for a monitor signal from its position in the signal group
        /// </summary>
        /// <param name="signal">Monitor signal</param>
        /// <returns>The signal item</returns>
        private ISignal CreateSignalItem(MonitorSignal signal)
        {
            // ToSignal receives the signal's current position in
            // MonitorSignalGroup.MonitorSignals, looked up on every call. A signal item created
            // after the group is reordered therefore carries the new index.
            return signal.ToSignal(MonitorSignalGroup.MonitorSignals.IndexOf(signal));
        }

        /// <summary>
        /// Get signal from an object.
        /// </summary>
        /// <param name="item">Object</param>
        /// <returns>Signal, or null</returns>
        private static MonitorSignal AsMonitorSignal(object item)
        {
            // The as cast returns null instead of throwing when item is null or is not a
            // MonitorSignal, so callers have to check the result for null.
            return item as MonitorSignal;
        }
    }
}
