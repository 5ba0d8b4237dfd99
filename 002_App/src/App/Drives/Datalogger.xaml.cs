using DCT.Datalogger;
using DCT.Monitoring;
using DCT.Monitoring.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;

namespace App.Drives
{
    /// <summary>
    /// Control for managing DCT Datalogger.
    /// </summary>
    public partial class MonitorWindow : LiveUserControlBase, IMonitorSignalHost, IDataBindings, IPrintableView
    {
        private void ResetState()
        {
            pollIntervalSeconds = ConstantPool.ReadDouble(14180);
            lastPollTime = DateTime.Now;
            Monitor.XAxis.Units = AxisUnit.MilliSeconds;
            if (MonitorSignalGroup.MonitorSignals != null)
            {
                foreach (MonitorSignal m in MonitorSignalGroup.MonitorSignals)
                {
                    Monitor.ClearSerie(m.Line);
                    logger2.RemoveTextBoxAt(ConstantPool.ReadInt32(14192));
                }
            }
            MonitorSignalGroup.MonitorSignals.Clear();
            chartData = null;
            currentLog = null;
            lastSelection = null;
            Monitor.ResetView();
        }

        void BuildSignals()
        {
            if (chartData != null)
            {
                List<double> scalarSignals = new List<double>();
                LineRef trigerEnabled = null;

                foreach (SignalInfo signal in chartData.SelectedLoggingItems)
                {
                    if ((signal.DataLoggerSignalType == DataLoggerSignalType.Input)
                        || (signal.DataLoggerSignalType == DataLoggerSignalType.Output)
                        || (signal.DataLoggerSignalType == DataLoggerSignalType.Flag)
                        || (signal.DataLoggerSignalType == DataLoggerSignalType.Register))
                    {
                        MonitorSignal monitor = new MonitorSignal(null, Monitor.GetNewXAxisMonitorSignalLine(ConstantPool.ReadDouble(14212), ConstantPool.ReadDouble(14220)));
                        monitor.Name = signal.Name;
                        monitor.DataType = signal.SignalType;
                        if (signal.IsInput)
                        {
                            monitor.Type = MonitorSignalType.Input;
                        }
                        else if (signal.IsOutput)
                        {
                            monitor.Type = MonitorSignalType.Output;
                        }
                        else if (signal.IsFlag)
                        {
                            monitor.Type = MonitorSignalType.Flag;
                        }
                        CommUtils.IECTypeConverter conv = new CommUtils.IECTypeConverter();
                        // Typed signals get their limits from the IEC type's own range. A signal
                        // without a type falls back to a fixed 0 to 1000 span.
                        if (signal.SignalType != VFC.CommInterfaces.IECTypes.NONE)
                        {
                            monitor.DefaultMinLimit = conv.GetMinValue(signal.SignalType);
                        }
                        else
                        {
                            monitor.Min = 0;
                        }
                        if (signal.SignalType != VFC.CommInterfaces.IECTypes.NONE)
                        {
                            monitor.DefaultMaxLimit = conv.GetMaxValue(signal.SignalType);
                        }
                        else
                        {
                            monitor.Max = 1000;
                        }

                        monitor.EditableDesimals = 2;
                        monitor.VisibleDesimals = 2;
                        monitor.Color = NextSignalColor();
                        monitor.VisibilityChanged += new SenderCallback(OnSignalVisibilityChanged);
                        monitor.AutoscaleChanged += new SenderNotifier(OnSignalAutoscaleChanged);
                        monitor.ColorChanged += new SenderSignal(OnSignalColorChanged);
                        monitor.RangeChanged += new SenderEventHandler(OnSignalRangeChanged);
                        monitor.TriggerEnabled = ConstantPool.ReadInt32(14264) != 0;
                        monitor.Line.StrokeColor = monitor.Color;
                        MonitorSignalGroup.MonitorSignals.Add(monitor);
                        monitor.Scale = ConstantPool.ReadInt32(14268) != 0;

                        // The constant lines below attach to the last line signal created. If the
                        // settings hold only scalar items, no line exists and the scalar values
                        // are not drawn.
                        trigerEnabled = monitor.Line;
                        // The scale factor is looked up by address and multiplies every plotted
                        // value. If no matching operation is found, Scalar keeps the value it
                        // already has.
                        if (signal.IsScalar)
                        {
                            ItemSignal scalarOperation = FindSignalByAddress(signal.Signal);
                            if (scalarOperation != null)
                            {
                                monitor.Scalar = scalarOperation.ScalarValue;
                            }
                        }
                        RegisterMonitorSignal(monitor);
                    }
                    else if (signal.DataLoggerSignalType == DataLoggerSignalType.Scalar)
                    {
                        double scalar;
                        bool success = double.TryParse(signal.Signal, out scalar);
                        scalarSignals.Add(scalar);
                    }
                }

                if (trigerEnabled != null)
                {
                    foreach(double scalarValue in scalarSignals)
                    {
                        Monitor.AddConstantLine(trigerEnabled, scalarValue);
                    }
                }

                foreach (SignalInfo xtra in chartData.ExtraSignals)
                {
                    MonitorSignal monitor = new MonitorSignal(null, Monitor.GetNewXAxisMonitorSignalLine(ConstantPool.ReadDouble(14284), ConstantPool.ReadDouble(14292)));
                    monitor.Name = xtra.Name;
                    monitor.DataType = xtra.SignalType;
                    if (xtra.IsInput)
                    {
                        monitor.Type = MonitorSignalType.Input;
                    }
                    else if (xtra.IsOutput)
                    {
                        monitor.Type = MonitorSignalType.Output;
                    }
                    else if (xtra.IsFlag)
                    {
                        monitor.Type = MonitorSignalType.Flag;
                    }

                    CommUtils.IECTypeConverter conv = new CommUtils.IECTypeConverter();
                    if (xtra.SignalType != VFC.CommInterfaces.IECTypes.NONE)
                    {
                        monitor.DefaultMinLimit = conv.GetMinValue(xtra.SignalType);
                    }
                    else
                    {
                        monitor.Min = 0;
                    }
                    if (xtra.SignalType != VFC.CommInterfaces.IECTypes.NONE)
                    {
                        monitor.DefaultMaxLimit = conv.GetMaxValue(xtra.SignalType);
                    }
                    else
                    {
                        monitor.Max = 1000;
                    }

                    monitor.EditableDesimals = 2;
                    monitor.VisibleDesimals = 2;
                    monitor.Color = NextSignalColor();

                    monitor.VisibilityChanged += new SenderCallback(OnSignalVisibilityChanged);
                    monitor.AutoscaleChanged += new SenderNotifier(OnSignalAutoscaleChanged);
                    monitor.ColorChanged += new SenderSignal(OnSignalColorChanged);
                    monitor.RangeChanged += new SenderEventHandler(OnSignalRangeChanged);
                    monitor.Line.StrokeColor = monitor.Color;
                    if (xtra.IsScalar)
                    {
                        ItemSignal scalarOperation = FindSignalByAddress(xtra.Signal);
                        if (scalarOperation != null)
                        {
                            monitor.Scalar = scalarOperation.ScalarValue;
                        }
                    }
                    MonitorSignalGroup.MonitorSignals.Add(monitor);
                    // Extra signals never take part in scaling, while selected signals take their
                    // flag from the pool.
                    monitor.Scale = false;
                    RegisterMonitorSignal(monitor);
                }
            }
            Monitor.UpdateLayout();
        }

        ItemSignal FindSignalByAddress(string address)
        {
            // Operations are read from the file only when running standalone. Otherwise this
            // always returns null.
            if (((AppSettings)Application.Current).IsStandalone)
            {
                SortedList<string, MondeoEntry> dataOperations = MondeoVersionRegistry.From_XML_File(drive2.CommunicationSettings.CommunicationSettings.MondeoVersionInfos.OperationsFilePath);
                if (dataOperations != null)
                {
                    foreach (object op in dataOperations.Values)
                    {
                        if (op is ItemSignal)
                        {
                            if ((op as ItemSignal).Address == address)
                            {
                                return op as ItemSignal;
                            }
                        }
                    }
                }
            }
            return null;
        }

        void ApplySettings(SignalSettings2 newSettings)
        {
            // Old lines, signals and log state are cleared before the new settings replace
            // chartData.
            ResetState();
            chartData = newSettings;
            if (chartData != null)
            {
                if (chartData.LoggerSignal != null)
                {
                    // The signal list is regenerated only while the logger signal's drive is
                    // online. Offline, the stored list is used as it is.
                    if (drive2.DriveCommunication.GetOnlineState((SignalInfo)chartData.LoggerSignal) == VFC.CommUtils.OnlineState.ONLINE)
                    {
                        chartData.GenerateSignalList();
                    }
                }
                headerLabel.Content = chartData.GetHeaderText();
            }
        }

        public void LoadSettingsFromString(string path)
        {
            LoadDatalog(DctFileStorage.OpenDctFile(path));
        }

        /// <summary>
        /// isLoaded is true for the whole load, from before the reset until every point has been
        /// added.
        /// </summary>
        public void LoadDatalog(ArchiveSession session)
        {
            isLoaded = true;
            ResetState();
            Monitor.XAxis.Units = (AxisUnit)ConstantPool.ReadInt32(14348);
            currentLog = session;
            chartData = session.Settings;
            BuildSignals();

            // An empty log shows a message and skips the axis fit. This check is also what makes
            // Samples[0] and the last sample valid indexes further down.
            if (session.Samples.Count > 0)
            {
                SampleRecord previous = null;
                foreach (SampleRecord sample in session.Samples)
                {
                    // Signal i is paired with value i of each sample. This relies on BuildSignals
                    // adding line signals in the same order as the recorded values: selected items
                    // first, then extra signals. Scalar items create no line, so they take no
                    // index.
                    for (int i = 0; i < MonitorSignalGroup.MonitorSignals.Count; i++)
                    {
                        // A sample with fewer values than there are signals just leaves the extra
                        // lines without a point at this time.
                        if (sample.Values.Count > i)
                        {
                            // For step drawing the previous value is repeated at the new time
                            // before the new value is added. Two points on the same X make a
                            // vertical jump instead of a slope. The first sample has no
                            // predecessor, so it takes the single-point branch.
                            if (MonitorSignalGroup.MonitorSignals[i].IsStepDrawn(AppSettings.AppConfig.MonitorOptions.DrawStyle) && previous != null)
                            {
                                MonitorSignalGroup.MonitorSignals[i].Line.AddXValue((double)sample.Time / ConstantPool.ReadDouble(14360), MonitorSignalGroup.MonitorSignals[i].Scalar * previous.Values[i].Value);
                                MonitorSignalGroup.MonitorSignals[i].Line.AddXValue((double)sample.Time / ConstantPool.ReadDouble(14368), MonitorSignalGroup.MonitorSignals[i].Scalar * sample.Values[i].Value);
                            }
                            else
                            {
                                MonitorSignalGroup.MonitorSignals[i].Line.AddXValue((double)sample.Time / ConstantPool.ReadDouble(14376), MonitorSignalGroup.MonitorSignals[i].Scalar * sample.Values[i].Value);
                            }
                        }
                    }

                    if (sample.Time == new decimal(ConstantPool.ReadInt32(14388)))
                    {
                        Monitor.AddSplitter((double)sample.Time / ConstantPool.ReadDouble(14392), session.TriggerInfo, AppSettings.MessageCatalog.GetString(StringPool.ReadString(55339)), ConstantPool.ReadInt32(14400) != 0);
                    }
                    previous = sample;
                }

                // Geometry is rebuilt once after all points are added, not once per point.
                foreach (LineRef line in Monitor.Lines)
                {
                    line.RefreshGeometry();
                }

                Monitor.XAxis.DesiredMin = (double)session.Samples[0].Time / ConstantPool.ReadDouble(14408);
                Monitor.XAxis.DesiredMax = (double)session.Samples[session.Samples.Count - 1].Time / ConstantPool.ReadDouble(14420);

                // The GUI settings are applied only after the lines exist, because they refer to
                // the signals just built.
                if (session.GUISettings != null)
                {
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(session.GUISettings))
                        {
                            XmlSerializer s = new XmlSerializer(typeof(DataloggerGUISettings));
                            XmlReaderSettings readerSettings = new XmlReaderSettings();
                            // DTDs are refused and no resolver is set, so the stored XML cannot
                            // pull in external content while it is read.
                            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                            readerSettings.XmlResolver = null;
                            DataloggerGUISettings gs = (DataloggerGUISettings)s.Deserialize(XmlReader.Create(ms, readerSettings));
                            ms.Close();
                            ApplyGuiSettings(gs);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                MessageBoxResult result = MessageBoxService.CustomMessageBox(ParentWindow, AppSettings.MessageCatalog.GetString(StringPool.ReadString(55398)));
            }
            isLoaded = false;
        }

        /// <summary>
        /// This is called before the new signal is added, so Count equals the index the new signal
        /// will take. The first signals get the fixed palette in order, and later ones get random
        /// colours.
        /// </summary>
        private Color NextSignalColor()
        {
            if (MonitorSignalGroup.MonitorSignals.Count < m_GoodEnoughColors.Length)
            {
                return m_GoodEnoughColors[MonitorSignalGroup.MonitorSignals.Count];
            }
            else
            {
                // Next(128, 384) yields 128 to 383, and the byte cast wraps 256 to 383 down to 0
                // to 127. For example, 300 becomes 44.
                return Color.FromRgb((byte)colorRandom.Next(128, 384), (byte)colorRandom.Next(128, 384), (byte)colorRandom.Next(128, 384));
            }
        }

        private void LogMessage(LogLevel result)
        {
            ErrorLog.ReportError(new LogEntry(TextHelper.PrefixText(StringPool.ReadString(55316)) + Environment.NewLine + TextHelper.FormatMessage(result.ToString()), drive2.DriveName, (LogEntry.LogSeverity)ConstantPool.ReadInt32(14456)));
        }

        public string GetWindowTitle()
        {
            string title = AppSettings.MessageCatalog.GetString(StringPool.ReadString(55457));
            title = title + StringPool.ReadString(5255) + instanceNumber.ToString();
            return title;
        }

        private void ColorRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle colorRect = sender as Rectangle;
            if (colorRect != null)
            {
                MonitorSignal mon = colorRect.DataContext as MonitorSignal;
                if (mon != null)
                {
                    System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
                    cd.AllowFullOpen = true;
                    cd.ShowHelp = true;
                    // The WPF colour is copied channel by channel into the Windows Forms dialog,
                    // and back on OK, keeping alpha. Setting mon.Color raises ColorChanged, which
                    // reaches OnSignalColorChanged.
                    cd.Color = System.Drawing.Color.FromArgb(mon.Color.A, mon.Color.R, mon.Color.G, mon.Color.B);
                    System.Windows.Forms.DialogResult dr = cd.ShowDialog();
                    if (dr == System.Windows.Forms.DialogResult.OK)
                    {
                        mon.Color = Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                    }
                }
            }
        }

        private void Refresh()
        {
            RefreshDataLogger();
        }

        private void RefreshDataLogger()
        {
            DataLogger.Refresh();
        }

        /// <summary>
        /// ApplySettings only resets the state and stores the settings. The lines are created by
        /// the BuildSignals call that follows.
        /// </summary>
        private void ReloadSettings(SignalSettings2 newSettings)
        {
            ApplySettings(newSettings);
            BuildSignals();
        }
    }
}
