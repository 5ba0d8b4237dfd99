/*
 * Hosts a multi-signal trend monitoring view for one drive. The constructor builds a chart view
 * model with a Direct3D renderer, a signal provider backed by the main window's drive manager, a
 * signal grid view model and a toolbar view model, and binds each to its control. All of them
 * share one point data source collection and one value converter list, so a signal added through
 * the provider reaches the chart, the grid and the toolbar alike. Signal selections carry over
 * between sessions: CloseView writes the channel settings of drive trend sources to an XML file
 * under the application data location, and the constructor can read them back. Printing switches
 * symbol and histogram display, pumps the dispatcher so the view redraws, captures it as an image,
 * then sets both flags again.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using MultiMonitor;
using MultiMonitor.View;
using Utils.Core.GUI.Trending.Data;
using D3DRenderer = Utils.Adapter.GUI.Trending.Renderer.D3D.D3DRenderer;
using DCT.MultiMonitoring.Models;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using DCT.Settings;
using GalbeVan;
using CommUtils;
using Utils.GUI.Common.Controls.ViewModels;
using MultiMonitor.VM;
using MultiMonitor.VM.Core;
using RendaNia;
using LiveUserControlBase = DCT.LiveUserControlBase;
using MainWindow3 = DCT.MainWindow;
using DriveKey = GalbeVan.Drive;
using ILogger2 = Utils.Core.IO.Monitoring.ILogger;
using MessageLogger = DCT.Updater.UpdateLogger;
using ISignal = Callbacks.SignalContext;
using ChannelKind = Utils.Core.IO.Monitoring.Enums.SignalType;

namespace App.Drives
{
    public partial class MultiMonitorPanel : LiveUserControlBase
    {
        /// <summary>
        /// Created once in the constructor and handed to the chart state, renderer, signal
        /// provider, archive reader and toolbar view model, so they all log through the same
        /// instance.
        /// </summary>
        private readonly ILogger2 _logger;
        /// <summary>
        /// The single data source collection behind the chart, grid, provider and toolbar; its
        /// constructor argument is read from ConstantPool and cast to uint.
        /// </summary>
        private readonly PointDataSourceCollection _dataSources = new PointDataSourceCollection((uint)ConstantPool.ReadInt32(3036));
        private readonly DriveSignalProvider _signalProvider;
        private readonly MultiMonitorVM _multiMonitorVM;
        private readonly SignalViewVM<Drive, object> _signalViewVm;
        private readonly RecorderToolbarVM _viewManager;
        private readonly MonitoringOptions _monitoringOptions;
        /// <summary>
        /// Filled once in the constructor with the decimals, type and unit converters, then shared
        /// by reference with the signal provider and the toolbar view model.
        /// </summary>
        private readonly IList<IBaseValueConverter<double, ISignal>> _valueConverters;
        /// <summary>
        /// One instance is passed to both the type converter and the unit converter.
        /// </summary>
        private readonly IECTypeConverter _iecTypeConverter = new IECTypeConverter();
        /// <summary>
        /// Built by plain concatenation of the application data location and a StringPool string.
        /// StopMultiMonitoring writes this file and LoadPreviousSignals reads it.
        /// </summary>
        private readonly string _previousSignalsFilePath = string.Concat(DCT.App.GetApplicationDataLocation(), StringPool.ReadString(14640));
        /// <summary>
        /// Height of a MainGrid row, first captured at the end of the constructor and again each
        /// time the signal grid is hidden, so it can be restored when the grid is shown.
        /// </summary>
        private double _signalGridRowSpacing;

        /// <summary>
        /// InitializeComponent has to run before the named controls are touched by SetToolboxIcons,
        /// SetLabelStyles and the DataContext assignments. The provider has to exist before
        /// LoadPreviousSignals hands it the saved signals.
        /// </summary>
        public MultiMonitorPanel(DriveKey driveKey, MonitoringOptions monitoringOptions, bool loadPreviousSignals) : base(driveKey)
        {
            _monitoringOptions = monitoringOptions;
            // ViewName later returns this same automation name.
            AutomationProperties.SetName(this, StringPool.ReadString(14687));
            InitializeComponent();
            var pointValueConverters = new List<IBaseValueConverter<double, ISignal>>();
            pointValueConverters.Add(new DecimalsValueConverter());
            pointValueConverters.Add(new EcTypeValueConverter(_iecTypeConverter));
            pointValueConverters.Add(new EcUnitValueConverter(_iecTypeConverter));
            _valueConverters = pointValueConverters;
            _logger = new MessageLogger();
            // Returns null if the Direct3D renderer cannot be built or the chart state fails to
            // initialize. The null checks in this constructor, in ApplyRendererOptions and in
            // CloseView guard against that case.
            _multiMonitorVM = CreateMultiMonitorVM(_logger, _dataSources);
            // This is a direct cast, so the application's main window has to be a MainWindow3 or
            // the cast throws.
            _signalProvider = new DriveSignalProvider(((MainWindow3)Application.Current.MainWindow).DriveManager, _dataSources, _valueConverters, _logger);

            // The provider is passed for two constructor parameters of the grid view model.
            _signalViewVm = new SignalViewVM<Drive, object>(_dataSources, _signalProvider, _signalProvider);
            _viewManager = new RecorderToolbarVM(_multiMonitorVM, new ArchiveReader(_logger), _signalProvider, _dataSources, DetachCmd, DetachFullScreenCmd, _valueConverters, _logger);

            SetToolboxIcons();
            SetLabelStyles();
            // AutoScroll is on when the ConstantPool value is nonzero, and it is only set when the
            // chart view model was created.
            if (_multiMonitorVM != null)
                _multiMonitorVM.State.AutoScroll = ConstantPool.ReadInt32(3040) != 0;

            MultiMonitorViewControl.DataContext = _multiMonitorVM;
            SignalGridControl.DataContext = _signalViewVm;
            ToolBarMain.DataContext = _viewManager;
            // Pushes the draw style and draw mode from the options onto the renderer once the
            // controls have their data contexts.
            ApplyRendererOptions();
            if (loadPreviousSignals)
                LoadPreviousSignals();
            // The row index comes from ConstantPool, and the value read is the row height declared
            // in XAML, since no code has changed it yet.
            _signalGridRowSpacing = MainGrid.RowDefinitions[ConstantPool.ReadInt32(3044)].Height.Value;
        }

        /// <summary>
        /// Copies the draw style and draw mode from the monitoring options onto the renderer, then
        /// raises a change notification so bindings re-read BindVerticalRulersToView. It does
        /// nothing when the view model or its renderer is missing. Being public, it can be called
        /// again after the options change.
        /// </summary>
        public void ApplyRendererOptions()
        {
            if (_multiMonitorVM != null)
            {
                if (_multiMonitorVM.Renderer != null)
                {
                    _multiMonitorVM.Renderer.DrawStyle = _monitoringOptions.MultiMonitorDrawStyle;
                    _multiMonitorVM.Renderer.DrawMode = _monitoringOptions.MultiMonitorDrawMode;
                    NotifyChanged("BindVerticalRulersToView");
                }
            }
        }

        public bool BindVerticalRulersToView
        {
            // The absolute-position flag becomes 1 or 0 and is compared with a ConstantPool value,
            // so the property is true only when the flag matches that value.
            get { return (_monitoringOptions.VerticalRulerPositionTypeIsAbsolute ? 1 : 0) == ConstantPool.ReadInt32(2824); }
        }

        /// <summary>
        ///     Adds point to MultiMonitorView
        /// </summary>
        /// <param name="signal">DCT point to add to MultiMonitorView</param>
        /// <param name="drive">Drive device the point belongs to</param>
        public void CreateSignalFromItem(Item signal, Drive drive)
        {

            // Finds the selector whose drive equals the given one, taking the first match. If none
            // matches, driveVm stays null and is still passed to CreateSignal further down.
            var devices = _signalProvider.GetDevices();
            ValueSelectorVM<Drive> driveVm = null;
            foreach (var device in devices)
            {
                if (device.Value == drive)
                {
                    driveVm = device;
                    break;
                }
            }
            // ObsItem types become the cyclic choice and Item types the acyclic one. If the
            // provider offers several of one kind, the last one seen wins.
            ValueSelectorVM<ChannelKind> cyclicTypeVm = null;
            ValueSelectorVM<ChannelKind> acyclicTypeVm = null;
            var datas = _signalProvider.GetTypes(drive);
            foreach (var data in datas)
            {
                if (data.Value == ChannelKind.ObsItem)
                {
                    cyclicTypeVm = data;
                }
                else if (data.Value == ChannelKind.Item)
                {
                    acyclicTypeVm = data;
                }
            }

            ValueSelectorVM<ChannelKind> selectedTypeVm = null;
            // Monitor signals are offered among the observed items, parameters among the items. Any
            // other item type adds nothing.
            if (signal.Type == Item.ItemType.MonitorSignal)
            {
                selectedTypeVm = cyclicTypeVm;
            }
            else if (signal.Type == Item.ItemType.Parameter)
            {
                selectedTypeVm = acyclicTypeVm;
            }

            if (selectedTypeVm != null)
            {
                // The loop has no break, so when several entries equal the item, the last one is
                // added. With no match, nothing is created.
                var signals = _signalProvider.GetSignals(drive, selectedTypeVm.Value);
                ValueSelectorVM<object> itemToAdd = null;
                foreach (var p in signals)
                {
                    if (p.Value == signal)
                    {
                        itemToAdd = p;
                    }
                }
                if (itemToAdd != null)
                    _signalProvider.CreateSignal(driveVm, selectedTypeVm, itemToAdd);
            }
        }

        /// <summary>
        /// Initializes a MultiMonitorVM
        /// </summary>
        /// <param name="logger">ILogger</param>
        /// <param name="dataSources">Collection of data sources to monitor</param>
        /// <returns>MultiMonitorVM</returns>
        private MultiMonitorVM CreateMultiMonitorVM(ILogger2 logger, PointDataSourceCollection dataSources)
        {
            // Order matters here. The renderer is built first, its buffer is handed to the chart
            // state, the chart state is initialized over the data sources, and only then is the
            // renderer switched to those sources. Overlay, vertical axis and timer are created
            // last. The method returns null without building a view model if the renderer
            // constructor throws or Initialize returns false.
            MultiMonitorVM monitorVM = null;
            var chartState = new ChartState(logger);
            IRenderer renderer = null;
            try
            {
                renderer = new D3DRenderer(chartState, logger);
            }
            catch (Exception e)
            {
                logger.Error("Initializing MultiMonitor Direct3D renderer failed", e);
                // After logging, an attached debugger stops here. The method then goes on and
                // returns null.
                Debugger.Break();
            }

            if (null == renderer)
                return null;

            var buffer = renderer.Buffer;

            // A false result from Initialize ends construction, and ChangeDataSource is never
            // called.
            if (!chartState.Initialize(dataSources, buffer))
                return null;

            bool rendererInitialized = renderer.ChangeDataSource(dataSources);

            var mos = new MonitorOverlayVM(chartState, dataSources, renderer, (HORIZONTAL_AXIS_DISPLAY_UNIT)ConstantPool.ReadInt32(2868));
            var vvm = new VerticalAxisVM(dataSources);
            // The timer is bound to the dispatcher of the thread running the constructor, with a
            // priority read from ConstantPool.
            var dt = new DispatcherTimer((DispatcherPriority)ConstantPool.ReadInt32(2872), Dispatcher.CurrentDispatcher);

            monitorVM = new MultiMonitorVM(dataSources, chartState, renderer, logger, mos, vvm, dt);
            return monitorVM;
        }

        /// <summary>
        /// Closing is never refused.
        /// </summary>
        public override bool IsClosingViewOK()
        {
            return true;
        }

        /// <summary>
        /// Saving the signals comes first, while the data sources still hold them. Then an active
        /// recording gets its command run, and only after that are the provider disposed and the
        /// chart view model torn down. The null-conditional call covers a view model that failed to
        /// build.
        /// </summary>
        public override void CloseView()
        {
            StopMultiMonitoring();

            if (_viewManager != null)
            {
                if (_viewManager.IsRecording)
                {
                    // The recording command runs with this panel as its parameter, and only while
                    // IsRecording is true.
                    _viewManager.RecordingCommand.Execute(this);
                }
            }
            _signalProvider.Dispose();
            _multiMonitorVM?.TearDown();
        }

        public override void ViewActivated()
        {

        }

        public override void CopyViewToClipboard()
        {
        }

        public override bool CopyViewToClipboard_CanExecute()
        {
            return true;
        }

        public string ViewName
        {
            get { return AutomationProperties.GetName(this); }
        }

        /// <summary>
        ///     Sets the tool icons on the tool bar in the multimonitoring tab;
        /// </summary>
        private void SetToolboxIcons()
        {
            // Each icon path is the application base directory joined with a StringPool string. An
            // image that fails to load leaves its control as it was. Any exception is rethrown as
            // a plain Exception that carries only the original message.
            try
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                SetContentControlImage(PrintButton, Path.Combine(baseDirectory, StringPool.ReadString(12451)));
                SetContentControlImage(HorizontalRulersCheckBox, Path.Combine(baseDirectory, StringPool.ReadString(12482)));
                SetContentControlImage(VerticalRulersCheckBox, Path.Combine(baseDirectory, StringPool.ReadString(12529)));
                SetContentControlImage(DetachButton, Path.Combine(baseDirectory, StringPool.ReadString(12562)));
                SetContentControlImage(DetachFullScreenButton, Path.Combine(baseDirectory, StringPool.ReadString(12593)));
                SetContentControlImage(ZoomInButton, Path.Combine(baseDirectory, StringPool.ReadString(12626)));
                SetContentControlImage(AutoScrollCheckBox, Path.Combine(baseDirectory, StringPool.ReadString(12669)));
                SetContentControlImage(ZoomOutButton, Path.Combine(baseDirectory, StringPool.ReadString(12712)));
                SetContentControlImage(ResetZoomButton, Path.Combine(baseDirectory, StringPool.ReadString(12755)));
                SetContentControlImage(HistogramCheckBox, Path.Combine(baseDirectory, StringPool.ReadString(12804)));
                SetContentControlImage(SymbolsCheckBox, Path.Combine(baseDirectory, StringPool.ReadString(12857)));
                SetContentControlImage(ImportButton, Path.Combine(baseDirectory, StringPool.ReadString(2967)));
                SetContentControlImage(AddSignalButton, Path.Combine(baseDirectory, StringPool.ReadString(3339)));
                SetContentControlImage(ResumeButton, Path.Combine(baseDirectory, StringPool.ReadString(3016)));
                SetContentControlImage(PauseButton, Path.Combine(baseDirectory, StringPool.ReadString(12914)));
                SetContentControlImage(SettingsButton, Path.Combine(baseDirectory, StringPool.ReadString(3084)));
                SetContentControlImage(RemoveSignalButton, Path.Combine(baseDirectory, StringPool.ReadString(12961)));
                SetContentControlImage(ExportButton, Path.Combine(baseDirectory, StringPool.ReadString(13000)));
                SetContentControlImage(MoveUpButton, Path.Combine(baseDirectory, StringPool.ReadString(13057)));
                SetContentControlImage(MoveDownButton, Path.Combine(baseDirectory, StringPool.ReadString(13088)));
            }
            catch (Exception e)
            {
                throw new Exception("Setting toolbar icons failed: " + e.Message);
            }
        }

        /// <summary>
        /// Binds each control's tooltip to an XPath key into the main window's Language resource,
        /// so the tooltips follow whatever that resource holds. Exceptions are rewrapped the same
        /// way as in SetToolboxIcons.
        /// </summary>
        private void SetLabelStyles()
        {
            try
            {
                Bind(PrintButton, ToolTipProperty, StringPool.ReadString(13119));
                Bind(VerticalRulersCheckBox, ToolTipProperty, StringPool.ReadString(13196));
                Bind(DetachButton, ToolTipProperty, StringPool.ReadString(13273));
                Bind(DetachFullScreenButton, ToolTipProperty, StringPool.ReadString(13350));
                Bind(HorizontalRulersCheckBox, ToolTipProperty, StringPool.ReadString(13427));
                Bind(ZoomInButton, ToolTipProperty, StringPool.ReadString(13504));
                Bind(AutoScrollCheckBox, ToolTipProperty, StringPool.ReadString(13581));
                Bind(ZoomOutButton, ToolTipProperty, StringPool.ReadString(13658));
                Bind(ResetZoomButton, ToolTipProperty, StringPool.ReadString(13735));
                Bind(HistogramCheckBox, ToolTipProperty, StringPool.ReadString(13812));
                Bind(SymbolsCheckBox, ToolTipProperty, StringPool.ReadString(13889));
                Bind(ExportButton, ToolTipProperty, StringPool.ReadString(13966));
                Bind(ImportButton, ToolTipProperty, StringPool.ReadString(4259));
                Bind(AddSignalButton, ToolTipProperty, StringPool.ReadString(14027));
                Bind(ResumeButton, ToolTipProperty, StringPool.ReadString(14104));
                Bind(PauseButton, ToolTipProperty, StringPool.ReadString(14181));
                Bind(SettingsButton, ToolTipProperty, StringPool.ReadString(4198));
                Bind(RemoveSignalButton, ToolTipProperty, StringPool.ReadString(14242));
                Bind(MoveUpButton, ToolTipProperty, StringPool.ReadString(14319));
                Bind(MoveDownButton, ToolTipProperty, StringPool.ReadString(14396));
            }
            catch (Exception e)
            {
                throw new Exception("Setting tooltips failed: " + e.Message);
            }
        }

        private static void Bind(FrameworkElement control, DependencyProperty property, string key)
        {
            // When the main window is not a MainWindow3, the control is left without a tooltip
            // binding and no error is raised.
            var app = Application.Current.MainWindow as MainWindow3;
            if (app == null)
            {
                return;
            }
            // FindResource throws when no Language resource can be found. The key is used as an
            // XPath into that resource's XML data.
            var binding = new Binding() { Source = app.FindResource("Language"), XPath = key };
            control.SetBinding(property, binding);
        }
        /// <summary>
        /// Sets the control's image
        /// </summary>
        /// <param name="path"> path of the image file</param>
        private static void SetContentControlImage(ContentControl control, string path)
        {
            // A null image leaves the control's existing content in place. Otherwise the image
            // takes the shared ToolBarImageStyle from the application resources.
            var im = WPFTools.LoadImageFromFile(path);
            if (im == null)
                return;
            im.Style = (Style)Application.Current.Resources["ToolBarImageStyle"];
            control.Content = im;
        }

        /// <returns>returns a list containing source drives and signals.</returns>
        public IList<object> GetDataSourcesDrivesAndSignals()
        {
            // Exposes the grid view model's list of data sources, drives and signals.
            return _signalViewVm.DataSourcesDrivesAndSignals;
        }

        /// <summary>
        /// Symbol display comes from the print options and histogram visibility from ConstantPool.
        /// Symbols are assigned, and the dispatcher is pumped so the chart redraws before capture.
        /// Afterwards both flags are set to ConstantPool values, not to the values they had before
        /// the call.
        /// </summary>
        public Image RenderPrintImage(Size contextSize)
        {
            _multiMonitorVM.Renderer.DisplaySymbolsForSignals = _monitoringOptions.ShowSymbolsInPrint;
            _multiMonitorVM.IsHistogramVisible = ConstantPool.ReadInt32(2884) != 0;

            SignalSymbolRenderer();

            // PushFrame runs a nested message loop until the queued callback clears Continue. Work
            // queued at a higher priority than the callback, such as pending layout or render
            // passes, runs before the capture.
            var frame = new DispatcherFrame();
            var asyncOp = Dispatcher.CurrentDispatcher.BeginInvoke((DispatcherPriority)ConstantPool.ReadInt32(2888), new DispatcherOperationCallback(
                delegate
                {
                    frame.Continue = false;
                    return null;
                }), null);
            Dispatcher.PushFrame(frame);

            // The capture size arguments are read from ConstantPool.
            var image = WPFTools.RendeUIComponentAsImage(MultiMonitorViewControl, ConstantPool.ReadDouble(2892), ConstantPool.ReadDouble(2900));
            _multiMonitorVM.Renderer.DisplaySymbolsForSignals = ConstantPool.ReadInt32(2908) != 0;
            _multiMonitorVM.IsHistogramVisible = ConstantPool.ReadInt32(2912) != 0;

            return image;
        }

        /// <summary>
        /// Walks the data sources and their signals in list order and gives each visible signal of
        /// a visible source a symbol built from a StringPool format string and a running character.
        /// The first such signal gets the start character from ConstantPool and the next one the
        /// following character. Hidden signals and signals of hidden sources are skipped and use up
        /// no character.
        /// </summary>
        private void SignalSymbolRenderer()
        {
            char symbol = (char)ConstantPool.ReadInt32(2916);
            for (int i = 0; i < _dataSources.DataSourcesVm.Count; i++)
            {
                PointDataSourceVM dataSource = _dataSources.DataSourcesVm[i];
                if (dataSource.IsVisible)
                {
                    for (int j = 0; j < dataSource.Signals.Count; j++)
                    {
                        ISignal curSignal = dataSource.Signals[j];
                        if (curSignal.Visible)
                        {
                            curSignal.Symbol = string.Format(StringPool.ReadString(14473), symbol);
                            symbol++;
                        }
                    }
                }
            }
        }
        public void PrintView() { }

        /// <summary>
        /// Does nothing when the file is absent. Otherwise it deserializes a list and hands each
        /// entry to the provider's RestorePreviousSignal. DTD processing is prohibited and no
        /// resolver is set. Any read or restore error is logged by message only, and the panel
        /// opens without the remaining signals.
        /// </summary>
        private void LoadPreviousSignals()
        {
            if (!File.Exists(_previousSignalsFilePath))
                return;
            var serializer = new XmlSerializer(typeof(List<PreviousSignal>));
            StreamReader reader = new StreamReader(_previousSignalsFilePath);
            try
            {
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var xmlReader = XmlReader.Create(reader, readerSettings))
                {
                    List<PreviousSignal> previousSignals = (List<PreviousSignal>)serializer.Deserialize(xmlReader);
                    if (previousSignals != null)
                        previousSignals.ForEach(previousSignal => _signalProvider.RestorePreviousSignal(previousSignal));
                }
            }
            catch (Exception exc)
            {
                _logger.Error(exc.Message);
            }
            // Because the catch swallows every exception, this line is reached on both the success
            // and the failure path.
            reader.Close();
        }

        /// <summary>
        /// Only drive trend sources count. With none, the method returns before opening the file,
        /// so a file saved earlier stays as it was. Otherwise the file is opened with a FileMode
        /// read from ConstantPool, and only signals that are ChannelSettings are written.
        /// Serialization errors are logged by message only.
        /// </summary>
        private void StopMultiMonitoring()
        {
            var dataSources = _dataSources.DataSourcesVm.Where(c => c.DataSource is DriveTrendDataSource).Select(c => c.DataSource as DriveTrendDataSource).ToList();
            if (dataSources.Count == 0)
                return;
            var fs = new FileStream(_previousSignalsFilePath, (FileMode)ConstantPool.ReadInt32(2988));
            var serializer = new XmlSerializer(typeof(List<PreviousSignal>));

            var previousSignals = new List<PreviousSignal>();
            foreach (var dataSource in dataSources)
            {
                foreach (var signal in dataSource.Signals)
                {
                    if (signal is ChannelSettings)
                    {
                        var channelSettings = (ChannelSettings)signal;
                        previousSignals.Add(new PreviousSignal(channelSettings));
                    }
                }
            }
            try
            {
                serializer.Serialize(fs, previousSignals);
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
            fs.Close();
        }

        /// <summary>
        /// Values that are not bool are ignored. The splitter is enabled only while the grid is
        /// visible. Row index and unit type come from ConstantPool.
        /// </summary>
        void SignalGrid_OnSignalGridVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is bool))
                return;
            var isVisible = (bool)e.NewValue;
            SignalGridSplitter.IsEnabled = isVisible;
            // Showing the grid gives the row back the height saved when it was last hidden, or the
            // XAML height captured in the constructor.
            if (isVisible)
                MainGrid.RowDefinitions[ConstantPool.ReadInt32(2992)].Height = new GridLength(_signalGridRowSpacing, (GridUnitType)ConstantPool.ReadInt32(2996));
            else
            {
                //Store the current value of the SignalGridRowspcing to be able to restore it when the user makes the gris visible again
                _signalGridRowSpacing = MainGrid.RowDefinitions[ConstantPool.ReadInt32(3000)].Height.Value;
                // While the grid is hidden, the row gets a fixed ConstantPool height in place of
                // the saved one.
                MainGrid.RowDefinitions[ConstantPool.ReadInt32(3004)].Height = new GridLength(ConstantPool.ReadDouble(3008), (GridUnitType)ConstantPool.ReadInt32(3016));
            }
        }
    }
}
