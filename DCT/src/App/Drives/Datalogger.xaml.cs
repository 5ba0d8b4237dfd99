/*
 * Drives a chart view of datalogger data, turning logger settings and recorded sessions into
 * plotted lines on the Monitor control. ResetState clears lines, signals and the current session,
 * and ApplySettings or LoadSession then puts in a new settings object that BuildSignals turns into
 * one MonitorSignal per line item and per trigger item. LoadSession then feeds each recorded
 * sample into those lines by index, sets the X-axis range from the first and last sample times,
 * and restores saved GUI settings if the session has any. Helpers pick line colours, let the user
 * recolour a signal, report logger results as events and build the logger's display name.
 */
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
using DataLogger;
using RendaNia;
using RendaNia.EventReporting;
using App.Drives;

namespace DCT
{
    /// <summary>
    /// Control for managing DCT Datalogger.
    /// </summary>
    public partial class DataloggerView : LiveUserControlBase
    {
        private void ResetState()
        {
            // The poll interval and the last poll time restart here, so polling after a reset is
            // timed from this moment.
            pollIntervalSeconds = ConstantPool.ReadDouble(14180);
            lastPollTime = DateTime.Now;
            Monitor.XAxis.AxisUnit = global::Monitor.HorizontalAxis.HORIZONTAL_AXIS_DISPLAY_UNIT.MILLISECOND;
            if (MonitorSignalGroup.MonitorSignals != null)
            {
                // The loop removes each signal's chart line and calls logger2.RemoveIndex once per
                // signal, always with the same constant index rather than the signal's position.
                foreach (MonitorSignal m in MonitorSignalGroup.MonitorSignals)
                {
                    Monitor.RemoveLine(m.Line);
                    logger2.RemoveIndex(ConstantPool.ReadInt32(14192));
                }
            }
            // The list is emptied after the loop, so new signals start again at index 0 and
            // NextSignalColor begins again at the first palette colour.
            MonitorSignalGroup.MonitorSignals.Clear();
            chartData = null;
            currentLog = null;
            lastSelection = null;
            // Setting the fields to null first means a later BuildSignals with no new settings
            // draws nothing.
            Monitor.UndoLastZoom();
        }

        void BuildSignals()
        {
            // With no settings loaded, nothing is built, but the layout is still updated below.
            if (chartData != null)
            {
                List<double> scalarSignals = new List<double>();
                Monitor.Line trigerEnabled = null;

                foreach (DLSignal signal in chartData.Signals)
                {
                    // Only these four categories produce a plotted line; Constant items become
                    // reference values, and any other category is skipped.
                    if ((signal.ActualCategory == SignalCategoryType.VariableName)
                        || (signal.ActualCategory == SignalCategoryType.MTR)
                        || (signal.ActualCategory == SignalCategoryType.ID)
                        || (signal.ActualCategory == SignalCategoryType.RAM))
                    {
                        MonitorSignal monitor = new MonitorSignal { Line = Monitor.AddLine(ConstantPool.ReadDouble(14212), ConstantPool.ReadDouble(14220)) };
                        monitor.Name = signal.DCTName;
                        monitor.DataType = signal.SignalType;
                        // The source flags are checked in order, menu first, then firmware, then
                        // application; a signal with none set keeps the default Type.
                        if (signal.FromMenu)
                        {
                            monitor.Type = (int)MonitorSignalType.Parameter;
                        }
                        else if (signal.FromFirmwareVariables)
                        {
                            monitor.Type = (int)MonitorSignalType.Firmware;
                        }
                        else if (signal.FromApplicationVariables)
                        {
                            monitor.Type = (int)MonitorSignalType.Application;
                        }
                        CommUtils.IECTypeConverter conv = new CommUtils.IECTypeConverter();
                        // A SignalType of 0 takes a fixed 0 to 1000 range; any other type takes
                        // its limits from the IEC converter's minimum and maximum for that type.
                        if (signal.SignalType != 0)
                        {
                            monitor.DefaultMinLimit = conv.GetMinValue(signal.SignalType);
                        }
                        else
                        {
                            monitor.Min = 0;
                        }
                        if (signal.SignalType != 0)
                        {
                            monitor.DefaultMaxLimit = conv.GetMaxValue(signal.SignalType);
                        }
                        else
                        {
                            monitor.Max = 1000;
                        }

                        monitor.EditableDesimals = 2;
                        monitor.VisibleDesimals = 2;
                        // The colour is picked before the signal is added to the list, so the
                        // signal at index i gets palette colour i.
                        monitor.Color = NextSignalColor();
                        monitor.EventVisibilityChange += new ChangedVisibilityEventHandler(OnSignalVisibilityChanged);
                        monitor.EventAutoScaleChange += new ChangedAutoScaleEventHandler(OnSignalAutoscaleChanged);
                        monitor.EventColorChange += new ChangedColorEventHandler(OnSignalColorChanged);
                        monitor.EventLimitsChange += new ChangedLimitsEventHandler(OnSignalRangeChanged);
                        monitor.TriggerEnabled = ConstantPool.ReadInt32(14264) != 0;
                        monitor.Line.Color = monitor.Color;
                        MonitorSignalGroup.MonitorSignals.Add(monitor);
                        monitor.Scale = ConstantPool.ReadInt32(14268) != 0;

                        // The constant lines below attach to the last line signal created. If the
                        // settings hold only constant items, no line exists and the constants
                        // are not drawn.
                        trigerEnabled = monitor.Line;
                        RegisterMonitorSignal(monitor);
                    }
                    else if (signal.ActualCategory == SignalCategoryType.Constant)
                    {
                        double scalar;
                        // When parsing fails, TryParse leaves scalar at 0, so an unreadable
                        // constant is still added as a line at 0.
                        bool success = double.TryParse(signal.Signal, out scalar);
                        scalarSignals.Add(scalar);
                    }
                }

                if (trigerEnabled != null)
                {
                    foreach(double scalarValue in scalarSignals)
                    {
                        Monitor.AttachAuxiliaryLine(trigerEnabled, scalarValue);
                    }
                }

                // Trigger items always get a line, whatever their category, and are added after
                // every selected item, which matches the value order LoadSession expects.
                foreach (DLSignal xtra in chartData.Triggers)
                {
                    MonitorSignal monitor = new MonitorSignal { Line = Monitor.AddLine(ConstantPool.ReadDouble(14284), ConstantPool.ReadDouble(14292)) };
                    monitor.Name = xtra.DCTName;
                    monitor.DataType = xtra.SignalType;
                    if (xtra.FromMenu)
                    {
                        monitor.Type = (int)MonitorSignalType.Parameter;
                    }
                    else if (xtra.FromFirmwareVariables)
                    {
                        monitor.Type = (int)MonitorSignalType.Firmware;
                    }
                    else if (xtra.FromApplicationVariables)
                    {
                        monitor.Type = (int)MonitorSignalType.Application;
                    }

                    CommUtils.IECTypeConverter conv = new CommUtils.IECTypeConverter();
                    if (xtra.SignalType != 0)
                    {
                        monitor.DefaultMinLimit = conv.GetMinValue(xtra.SignalType);
                    }
                    else
                    {
                        monitor.Min = 0;
                    }
                    if (xtra.SignalType != 0)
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

                    monitor.EventVisibilityChange += new ChangedVisibilityEventHandler(OnSignalVisibilityChanged);
                    monitor.EventAutoScaleChange += new ChangedAutoScaleEventHandler(OnSignalAutoscaleChanged);
                    monitor.EventColorChange += new ChangedColorEventHandler(OnSignalColorChanged);
                    monitor.EventLimitsChange += new ChangedLimitsEventHandler(OnSignalRangeChanged);
                    monitor.Line.Color = monitor.Color;
                    MonitorSignalGroup.MonitorSignals.Add(monitor);
                    // Unlike line signals, trigger lines always have Scale off and do not set
                    // TriggerEnabled.
                    monitor.Scale = false;
                    RegisterMonitorSignal(monitor);
                }
            }
            Monitor.UpdateLayout();
        }

        void ApplySettings(DLSettings newSettings)
        {
            // The reset runs before the new settings are stored, so the old settings' lines are
            // removed while they are still listed.
            ResetState();
            chartData = newSettings;
            if (chartData != null)
            {
                // ApplySettings only updates the header; it builds no signals, so ReloadSettings
                // calls BuildSignals afterwards.
                headerLabel.Content = chartData.GetTriggerAsString();
            }
        }

        public void LoadSessionFromFile(string path)
        {
            LoadSession(new DLSession(path));
        }

        public void LoadSession(DLSession session)
        {
            // isLoaded stays true for the whole load and is cleared at the end.
            isLoaded = true;
            ResetState();
            // This overrides the millisecond axis unit that ResetState just set.
            Monitor.XAxis.AxisUnit = (global::Monitor.HorizontalAxis.HORIZONTAL_AXIS_DISPLAY_UNIT)ConstantPool.ReadInt32(14348);
            currentLog = session;
            // The session's own settings drive BuildSignals, so the lines match the recorded
            // layout, not whatever settings were shown before.
            chartData = session.Settings;
            BuildSignals();

            if (session.ValueList.Count > 0)
            {
                TimeAndValues previous = null;
                foreach (TimeAndValues sample in session.ValueList)
                {
                    // Signal i is paired with value i of each sample. This relies on BuildSignals
                    // adding line signals in the same order as the recorded values: selected items
                    // first, then extra signals. Constant items create no line, so they take no
                    // index.
                    for (int i = 0; i < MonitorSignalGroup.MonitorSignals.Count; i++)
                    {
                        // A sample with fewer values than there are signals leaves the extra lines
                        // without a point at that time.
                        if (sample.Values.Count > i)
                        {
                            // For a step style, two points share the new time: the previous value,
                            // then the new one. With a previous value of 5 and a new one of 8 at
                            // time t, the line gets (t, 5) then (t, 8), a vertical jump instead of
                            // a slope.
                            if (MonitorSignalGroup.MonitorSignals[i].IsStepNeeded(App.Options.MonitorOptions.DrawStyle) && previous != null)
                            {
                                MonitorSignalGroup.MonitorSignals[i].Line.AppendData((double)sample.Time / ConstantPool.ReadDouble(14360), previous.Values[i].ActualValue);
                                MonitorSignalGroup.MonitorSignals[i].Line.AppendData((double)sample.Time / ConstantPool.ReadDouble(14368), sample.Values[i].ActualValue);
                            }
                            else
                            {
                                MonitorSignalGroup.MonitorSignals[i].Line.AppendData((double)sample.Time / ConstantPool.ReadDouble(14376), sample.Values[i].ActualValue);
                            }
                        }
                    }

                    // A splitter labelled from the language file is drawn at the sample whose time
                    // equals this constant, placed with the session's trigger moment.
                    if (sample.Time == new decimal(ConstantPool.ReadInt32(14388)))
                    {
                        Monitor.AddAxisSplitter((double)sample.Time / ConstantPool.ReadDouble(14392), session.TriggerMoment, App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55339)), ConstantPool.ReadInt32(14400) != 0);
                    }
                    previous = sample;
                }

                // The visible X range runs from the first to the last sample, with times scaled by
                // the same divisor as the plotted points.
                Monitor.XAxis.Min = (double)session.ValueList[0].Time / ConstantPool.ReadDouble(14408);
                Monitor.XAxis.Max = (double)session.ValueList[session.ValueList.Count - 1].Time / ConstantPool.ReadDouble(14420);

                if (session.GUISettings != null)
                {
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(session.GUISettings))
                        {
                            XmlSerializer s = new XmlSerializer(typeof(DataloggerGUISettings));
                            XmlReaderSettings readerSettings = new XmlReaderSettings();
                            // DTD processing is prohibited and no resolver is set, so the stored
                            // XML cannot pull in external entities or files.
                            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                            readerSettings.XmlResolver = null;
                            DataloggerGUISettings gs = (DataloggerGUISettings)s.Deserialize(XmlReader.Create(ms, readerSettings));
                            ms.Close();
                            // Any failure while reading or applying the GUI settings is caught and
                            // ignored, which leaves the chart with the defaults from BuildSignals.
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
                // An empty session builds its lines but plots nothing and only shows a localized
                // message.
                MessageBoxResult result = MessageBox.Show(ParentWindow, App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55398)));
            }
            isLoaded = false;
        }

        private Color NextSignalColor()
        {
            // The fixed palette is used while the signal count is below its length; from then on
            // each channel is random.
            if (MonitorSignalGroup.MonitorSignals.Count < m_GoodEnoughColors.Length)
            {
                return m_GoodEnoughColors[MonitorSignalGroup.MonitorSignals.Count];
            }
            else
            {
                // Next returns 128 to 383, and the byte cast wraps 256 to 383 down to 0 to 127, so
                // a channel can end up anywhere in 0 to 255; for example, 300 becomes 44.
                return Color.FromRgb((byte)colorRandom.Next(128, 384), (byte)colorRandom.Next(128, 384), (byte)colorRandom.Next(128, 384));
            }
        }

        private void LogMessage(DLFacadeReturn result)
        {
            // The event text is a localized definition text, a line break and the formatted result
            // text, reported under this drive's name with an event type read from the constant
            // pool.
            EventStorage.AddAndReport(new DCTEvent(EventDefinitionManager.GetDefinitionText(StringPool.ReadString(55316)) + Environment.NewLine + EventDefinitionManager.FormatException(result.ToString()), drive2.DriveName, (DCTEvent.EventType)ConstantPool.ReadInt32(14456)));
        }

        public string GetLoggerName()
        {
            string title = App.Language.GetValueFromLanguageFileByID(StringPool.ReadString(55457));
            // The name is the localized title, a separator string and this view's instance number.
            title = title + StringPool.ReadString(5255) + instanceNumber.ToString();
            return title;
        }

        private void ColorRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The DataContext of the clicked rectangle is expected to be a MonitorSignal; any
            // other sender or context is ignored.
            Rectangle colorRect = sender as Rectangle;
            if (colorRect != null)
            {
                MonitorSignal mon = colorRect.DataContext as MonitorSignal;
                if (mon != null)
                {
                    System.Windows.Forms.ColorDialog cd = new System.Windows.Forms.ColorDialog();
                    cd.AllowFullOpen = true;
                    cd.ShowHelp = true;
                    // The dialog is a Windows Forms one, so the WPF colour is copied channel by
                    // channel into a System.Drawing colour and back.
                    cd.Color = System.Drawing.Color.FromArgb(mon.Color.A, mon.Color.R, mon.Color.G, mon.Color.B);
                    System.Windows.Forms.DialogResult dr = cd.ShowDialog();
                    // Cancelling the dialog leaves the signal's colour unchanged.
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

        /// <summary>
        /// Starts polling the logger's status; a drive without a connection has no logger to poll.
        /// </summary>
        private void RefreshDataLogger()
        {
            // When DataLogger is null, nothing happens.
            if (DataLogger != null)
                DataLogger.StartStatusPolling();
        }

        private void ReloadSettings(DLSettings newSettings)
        {
            // The order matters: ApplySettings resets and stores the new settings, which
            // BuildSignals then reads from chartData.
            ApplySettings(newSettings);
            BuildSignals();
        }
    }
}
