/*
 * Saves a monitor recording (settings, rulers, axis separators and each signal's plotted points)
 * either as an indented XML document or as a semicolon-separated CSV table, and loads the XML form
 * back into the monitor. SaveMonitorFile picks the writer by format; the three-argument
 * SaveDMDFile first stores a time window in fields that the writers then use to filter points, and
 * that window stays set for later saves on the same instance. The constructor captures the drive,
 * view, signal group and a number format whose decimal separator is ".", which is used wherever a
 * number must read back the same on any machine. The CSV writer uses m_monCol and m_pointNr as a
 * cursor: one row for each column kind, then one row per point index. Loading clears the group's
 * signals and rebuilds them one XML item at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.IO;
using System.Xml;
using DCT;
using GalbeVan;
using System.Globalization;

namespace DCT.Monitoring
{
    /// <summary>
    /// Ties one drive, one monitor view and its monitor control to the file formats; every read and
    /// write goes through the objects captured in the constructor.
    /// </summary>
    internal class MonitorFileIO
    {
        /// <summary>
        /// Row kinds of the CSV "Items" table, in the order they are written; STOP ends the
        /// writer's loop and Values is the last real row kind, repeated once per point index.
        /// </summary>
        enum MonitorColumn
        {
            Name,
            Module,
            Table,
            Row,
            ID,
            Color,
            Symbol,
            AuxiliaryLine,
            Unit,
            Min,
            Max,
            Values,
            STOP
        }

        /// <summary>
        /// Optional time window in X-axis units; when m_StartTime is set, both writers drop points
        /// outside it, and the CSV start time is shifted by it.
        /// </summary>
        private System.Nullable<double> m_StartTime = null;
        private System.Nullable<double> m_EndTime = null;

        /// <summary>
        /// Monitor control that owns the axis, rulers, separators and line data read and written
        /// here.
        /// </summary>
        Monitor.Monitor m_MonitorCtrl;

        /// <summary>
        /// Signal group taken from the view once, in the constructor; its signal order sets the
        /// order of items in both formats.
        /// </summary>
        MonitorSignalGroup m_SignalGroup;

        GalbeVan.Drive m_drive;

        MonitorView m_monitorView;

        /// <summary>
        /// Culture-derived number format with "." forced as the decimal separator, so DMD numbers
        /// parse back the same way under any regional setting.
        /// </summary>
        NumberFormatInfo m_numberFormatInfo;

        /// <summary>
        /// Current CSV row kind; it starts at Name, the enum's zero value, and is advanced by
        /// NewSaveCSVFile until it becomes STOP.
        /// </summary>
        MonitorColumn m_monCol;

        /// <summary>
        /// Point index the CSV writer is on while emitting Values rows.
        /// </summary>
        int m_pointNr;

        public MonitorFileIO(Drive drive, MonitorView monitorView, Monitor.Monitor monitorControl)
        {
            m_monitorView = monitorView;
            m_MonitorCtrl = monitorControl;
            // Captured once, so it is the group present when this object is built.
            m_SignalGroup = monitorView.MonitorSignalGroup;
            m_drive = drive;

            // NumberFormat of the installed UI culture is read-only, so it is cloned before the
            // decimal separator is changed; group separators and other settings still come from
            // that culture.
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InstalledUICulture;
            m_numberFormatInfo = (System.Globalization.NumberFormatInfo)(cultureInfo.NumberFormat.Clone());
            m_numberFormatInfo.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Writes the whole recording as XML in one pass: monitor attributes, target info, a
        /// general block (scales, sample interval, view window, start time, rulers, separators),
        /// then one item per signal holding its metadata and point pairs; always returns true once
        /// the writer is closed.
        /// </summary>
        private bool SaveDMDFile(string FilePath)
        {
            // Creates or overwrites the file at FilePath, UTF-8 encoded.
            XmlTextWriter xmlWriter = new XmlTextWriter(FilePath, System.Text.Encoding.UTF8);

            xmlWriter.Formatting = Formatting.Indented;

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("monitor");
            xmlWriter.WriteAttributeString("Type", "MONITOR");

            // The main window's title is saved as Version; LoadDMDFile copies it into
            // DriveProperties.Version.
            MainWindow mainwin = (MainWindow)Application.Current.MainWindow;
            xmlWriter.WriteAttributeString("Version", mainwin.Title);

            xmlWriter.WriteAttributeString("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // The Drive attribute and the target info are written for reference only; LoadDMDFile
            // does not read them back.
            xmlWriter.WriteAttributeString("Drive", m_drive.DriveName);

            TargetInfoXMLWrapper targetInfoXMLWrapper = new TargetInfoXMLWrapper();
            targetInfoXMLWrapper.AddTargetInfo(m_drive.CommunicationSettings.Info, ref xmlWriter);

            xmlWriter.WriteStartElement("general");
            xmlWriter.WriteElementString("commonymax", m_monitorView.MonitorUISettings.CommonYMax.ToString(m_numberFormatInfo));
            xmlWriter.WriteElementString("commonymin", m_monitorView.MonitorUISettings.CommonYMin.ToString(m_numberFormatInfo));
            xmlWriter.WriteElementString("samplerate", m_SignalGroup.SamplingInterval.ToString(m_numberFormatInfo));
            // Saved as a width plus a left edge; for an axis shown from 20 to 30 this writes
            // xaxiswidth 10 and scrollposition 20, and loading sets Min 20 and Max 30 again.
            xmlWriter.WriteElementString("xaxiswidth", (m_monitorView.monitorControl.XAxis.Max - m_monitorView.monitorControl.XAxis.Min).ToString(m_numberFormatInfo));
            xmlWriter.WriteElementString("scrollposition", m_monitorView.monitorControl.XAxis.Min.ToString(m_numberFormatInfo));
            // The "s" format gives a sortable date-time without fractions or zone, which
            // DateTime.Parse reads back on load.
            xmlWriter.WriteElementString("starttime", m_MonitorCtrl.XAxis.OriginTime.ToString("s"));
            // One ruler element per ruler type, keyed by the name attribute that LoadDMDFile
            // matches on.
            xmlWriter.WriteStartElement("rulers");
            xmlWriter.WriteStartElement("ruler");
            xmlWriter.WriteAttributeString("name", "Left");
            xmlWriter.WriteAttributeString("position", m_MonitorCtrl.Rulers[Monitor.RulerType.Left].Position.ToString(m_numberFormatInfo));
            xmlWriter.WriteEndElement(); //ruler
            xmlWriter.WriteStartElement("ruler");
            xmlWriter.WriteAttributeString("name", "Right");
            xmlWriter.WriteAttributeString("position", m_MonitorCtrl.Rulers[Monitor.RulerType.Right].Position.ToString(m_numberFormatInfo));
            xmlWriter.WriteEndElement(); //ruler
            xmlWriter.WriteStartElement("ruler");
            xmlWriter.WriteAttributeString("name", "Upper");
            xmlWriter.WriteAttributeString("position", m_MonitorCtrl.Rulers[Monitor.RulerType.Upper].Position.ToString(m_numberFormatInfo));
            xmlWriter.WriteEndElement(); //ruler
            xmlWriter.WriteStartElement("ruler");
            xmlWriter.WriteAttributeString("name", "Lower");
            xmlWriter.WriteAttributeString("position", m_MonitorCtrl.Rulers[Monitor.RulerType.Lower].Position.ToString(m_numberFormatInfo));
            xmlWriter.WriteEndElement(); //ruler
            xmlWriter.WriteEndElement(); //rulers

            // Each separator keeps both its X-axis position and the wall-clock time it marks.
            xmlWriter.WriteStartElement("separators");
            foreach (Monitor.AxisSplitter splitter in m_MonitorCtrl.XAxis.Splitters)
            {
                xmlWriter.WriteStartElement("separator");
                xmlWriter.WriteAttributeString("monitortime", splitter.Position.ToString(m_numberFormatInfo));
                xmlWriter.WriteAttributeString("realtime", splitter.Time.ToString("s"));
                xmlWriter.WriteEndElement(); //separator
            }
            xmlWriter.WriteEndElement(); //separators
            xmlWriter.WriteEndElement(); //general

            xmlWriter.WriteStartElement("items");

            bool draw = false;
            System.Text.StringBuilder vString = new System.Text.StringBuilder();
            int newRowCounter = 0;

            // Items are written in the group's signal order, and loading adds them back in file
            // order.
            foreach (MonitorSignal signal in m_SignalGroup.MonitorSignals)
            {
                xmlWriter.WriteStartElement("item");

                xmlWriter.WriteAttributeString("module", signal.Module.ToString());
                xmlWriter.WriteAttributeString("table", signal.Table.ToString());
                xmlWriter.WriteAttributeString("row", signal.Row.ToString());
                xmlWriter.WriteAttributeString("id", signal.ID.ToString());
                xmlWriter.WriteAttributeString("type", signal.Type.ToString());
                // ED and VD hold the editable and visible decimals; the attribute names must match
                // those LoadDMDFile checks.
                xmlWriter.WriteAttributeString("ED", signal.EditableDesimals.ToString());
                xmlWriter.WriteAttributeString("VD", signal.VisibleDesimals.ToString());
                xmlWriter.WriteAttributeString("datatype", signal.DataType.ToString());

                xmlWriter.WriteElementString("name", signal.Name.ToString());
                xmlWriter.WriteStartElement("color");
                xmlWriter.WriteAttributeString("A", signal.Color.A.ToString());
                xmlWriter.WriteAttributeString("R", signal.Color.R.ToString());
                xmlWriter.WriteAttributeString("G", signal.Color.G.ToString());
                xmlWriter.WriteAttributeString("B", signal.Color.B.ToString());
                xmlWriter.WriteEndElement(); //color
                xmlWriter.WriteElementString("symbol", signal.Symbol.ToString());

                xmlWriter.WriteStartElement("auxiliaryline");
                xmlWriter.WriteAttributeString("first", signal.Auxiliary1st.ToString(m_numberFormatInfo));
                xmlWriter.WriteAttributeString("second", signal.Auxiliary2nd.ToString(m_numberFormatInfo));
                // The element text is the AuxiliaryLine flag, read back by Boolean.TryParse; first
                // and second are read back as 64-bit integers.
                xmlWriter.WriteValue(signal.AuxiliaryLine);
                xmlWriter.WriteEndElement(); //auxiliaryline

                xmlWriter.WriteElementString("unit", signal.Unit.ToString());
                // min and max carry the default limits, while monitormin and monitormax carry the
                // current monitor scale.
                xmlWriter.WriteElementString("min", signal.DefaultMinLimit.ToString(m_numberFormatInfo));
                xmlWriter.WriteElementString("max", signal.DefaultMaxLimit.ToString(m_numberFormatInfo));
                xmlWriter.WriteElementString("monitormin", signal.Min.ToString(m_numberFormatInfo));
                xmlWriter.WriteElementString("monitormax", signal.Max.ToString(m_numberFormatInfo));
                // Per-signal state is reset so toggling and the 50-pair line breaks start over for
                // each item.
                draw = false;
                vString = new System.Text.StringBuilder();
                newRowCounter = 0;
                List<Point> list = m_MonitorCtrl.GetLineData(signal.Line);
                foreach (Point p in list)
                {
                    // For a stepped line every second stored point is skipped: draw flips on each
                    // point, so points 0, 2, 4 are kept. Loading inserts a corner point (x of the
                    // new point, y of the previous one) before each point after the first, making
                    // the line p0, (x1,y0), p1, (x1,y1), p2, and keeping the even points restores
                    // p0, p1, p2.
                    if (signal.IsStepNeeded(m_monitorView.LineDrawStyle))
                    {
                        draw = !draw;
                        if (!draw)
                        {
                            continue;
                        }
                    }

                    // Only m_StartTime is tested for null; the window is always set together with
                    // m_EndTime by the three-argument SaveDMDFile. Points exactly on either bound
                    // are kept here.
                    if (m_StartTime != null)
                    {
                        if (p.X < m_StartTime)
                            continue;
                        if (p.X > m_EndTime)
                            continue;
                    }

                    // Each pair is "x;y " with four fixed decimals and "." as separator, so
                    // 1.23456 is written as 1.2346.
                    vString.Append(p.X.ToString("F4", m_numberFormatInfo));
                    vString.Append(";");
                    vString.Append(p.Y.ToString("F4", m_numberFormatInfo));
                    vString.Append(" ");
                    newRowCounter++;

                    // After every 50th pair a line break follows that pair's trailing space; on
                    // load it becomes leading whitespace of the next token, which double.Parse
                    // accepts.
                    if (newRowCounter % 50 == 0)
                    {
                        vString.Append(Environment.NewLine);
                    }
                }
                xmlWriter.WriteElementString("values", vString.ToString());

                xmlWriter.WriteEndElement(); //item
            }
            xmlWriter.WriteEndElement(); //items
            xmlWriter.WriteEndElement(); //monitor

            // Close flushes the writer and releases the file.
            xmlWriter.WriteEndDocument();
            xmlWriter.Close();

            return true;

        }

        /// <summary>
        /// Saves csv file. Uses lists.
        /// </summary>
        /// <param name="filePath">File path, where data will be saved.</param>
        private bool NewSaveCSVFile(string filePath)
        {
            // The point cursor is reset here, while the row cursor m_monCol is not reset and
            // starts from its current value.
            m_pointNr = 0;  // Point counter, tells which point of signals we are currently saving
            StringBuilder csv = new StringBuilder();

            // Dictionary containing monitor signals and point lists
            System.Collections.Generic.Dictionary < MonitorSignal, IList < Point > > signalDict = new Dictionary< MonitorSignal, IList < Point > >();
            // One point list per signal is fetched up front; Dictionary.Add throws if the same
            // signal object appears twice in the group.
            foreach (MonitorSignal signal in m_SignalGroup.MonitorSignals)
            {
                signalDict.Add(signal, m_MonitorCtrl.GetLineData(signal.Line));
            }

            // ---- table creaction ---- //
            csv.AppendLine("General:");
            // Each section starts its cells with an empty first column, so labels sit in column B
            // and values in column C.
            csv.AppendLine(";Name;Value");
            csv.AppendLine(";Type;MONITOR");
            csv.AppendLine(";Version;" + ((MainWindow)Application.Current.MainWindow).Title);
            csv.AppendLine(";Date;" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            // Header values use the current culture's default formatting here, not the "." format
            // used in the DMD file.
            csv.AppendLine(";Sample rate;" + m_SignalGroup.SamplingInterval.ToString());
            csv.AppendLine(";Common Y-max;" + m_monitorView.MonitorUISettings.CommonYMax.ToString());
            csv.AppendLine(";Common Y-min;" + m_monitorView.MonitorUISettings.CommonYMin.ToString());
            // With a window set, the reported start is the axis origin plus m_StartTime seconds;
            // origin 12:00:00 with start 5.5 gives 12:00:05, as "s" drops the fraction.
            if (m_StartTime != null)
            {
                DateTime timeVal = m_MonitorCtrl.XAxis.OriginTime;
                timeVal = timeVal.AddSeconds((double)m_StartTime);
                csv.AppendLine(";Start time;" + timeVal.ToString("s"));
            }
            else
            {
                csv.AppendLine(";Start time;" + m_MonitorCtrl.XAxis.OriginTime.ToString("s"));
            }
            csv.AppendLine();

            csv.AppendLine("Rulers:");
            csv.AppendLine(";Name;Position");
            csv.AppendLine(";Left;" + m_MonitorCtrl.Rulers[Monitor.RulerType.Left].Position.ToString());
            csv.AppendLine(";Right;" + m_MonitorCtrl.Rulers[Monitor.RulerType.Right].Position.ToString());
            csv.AppendLine(";Upper;" + m_MonitorCtrl.Rulers[Monitor.RulerType.Upper].Position.ToString());
            csv.AppendLine(";Lower;" + m_MonitorCtrl.Rulers[Monitor.RulerType.Lower].Position.ToString());
            csv.AppendLine();

            csv.AppendLine("Separators:");
            csv.AppendLine(";Monitor time;Real time");
            // One row per separator: X-axis position, then wall-clock time.
            foreach (Monitor.AxisSplitter splitter in m_MonitorCtrl.XAxis.Splitters)
            {
                csv.AppendLine(";" + splitter.Position.ToString() + ";" + splitter.Time.ToString("s"));
            }
            csv.AppendLine();

            csv.AppendLine("Items:");
            // Each pass writes one CSV row: first its label cells for the current m_monCol, then
            // one cell pair per signal, then a line break, and finally the cursor moves on.
            while (m_monCol != MonitorColumn.STOP) // Add all columns
            {
                // Label cells for this row; every label is followed by a separator so the signal
                // cells start in the same column on every row.
                switch (m_monCol)
                {
                    case MonitorColumn.Module:
                        csv.Append(";Module;");
                        break;
                    case MonitorColumn.Table:
                        csv.Append(";Table;");
                        break;
                    case MonitorColumn.Row:
                        csv.Append(";Row;");
                        break;
                    case MonitorColumn.ID:
                        csv.Append(";ID;");
                        break;
                    case MonitorColumn.Name:
                        csv.Append(";Name;");
                        break;
                    case MonitorColumn.Color:
                        csv.Append(";Color;");
                        break;
                    case MonitorColumn.Symbol:
                        csv.Append(";Symbol;");
                        break;
                    case MonitorColumn.AuxiliaryLine:
                        csv.Append(";Auxiliary line;");
                        break;
                    case MonitorColumn.Unit:
                        csv.Append(";Unit;");
                        break;
                    case MonitorColumn.Min:
                        csv.Append(";Min;");
                        break;
                    case MonitorColumn.Max:
                        csv.Append(";Max;");
                        break;
                    case MonitorColumn.Values:
                        // First create row titles (Time and Value) under ";Values" -column
                        if (m_pointNr == 0)
                        {
                            csv.AppendLine(";Values");
                            csv.Append(";");
                            // If not drareza workbench, then time and value pairs are next to each other on the same row
                            if (m_drive.CommunicationSettings.Model != DriveModel.drareza_workbench)
                            {
                                // One "Time;Value;" pair per signal, matching the two cells each
                                // signal fills in a data row.
                                foreach (MonitorSignal signal in m_SignalGroup.MonitorSignals)
                                {
                                    csv.Append("Time;Value;");
                                }
                            }
                            // If drareza workbench, then one time column comes first and then the signal values
                            else
                            {
                                // One shared Time cell, then "Value;;" per signal; with two
                                // signals the header is ";Time;Value;;Value;;" and a data row is
                                // ";x;y1;;y2;", so each value lines up under its label and the
                                // extra cell stays blank.
                                csv.Append("Time;");
                                foreach (MonitorSignal signal in m_SignalGroup.MonitorSignals)
                                {
                                    csv.Append("Value;;");
                                }
                            }
                            csv.AppendLine();
                        }

                        // Leading empty cell for the data part of every Values row.
                        csv.Append(";");
                        break;
                }

                // Add data to table
                foreach (MonitorSignal signal in signalDict.Keys)
                {
                    // Metadata rows give each signal a value cell plus an empty cell, so every
                    // signal takes two columns as in the Values rows.
                    switch (m_monCol)
                    {
                        case MonitorColumn.Module:
                            csv.Append(signal.Module.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Table:
                            csv.Append(signal.Table.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Row:
                            csv.Append(signal.Row.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.ID:
                            csv.Append(signal.ID.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Name:
                            csv.Append(signal.Name.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Color:
                            // Color is packed into one cell as "A=.., R=.., G=.., B=..".
                            csv.Append("A=" + signal.Color.A.ToString() +
                                       ", R=" + signal.Color.R.ToString() +
                                       ", G=" + signal.Color.G.ToString() +
                                       ", B=" + signal.Color.B.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Symbol:
                            csv.Append(signal.Symbol.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.AuxiliaryLine:
                            // The three auxiliary-line settings share one cell.
                            csv.Append("First=" + signal.Auxiliary1st.ToString() +
                                       ", Second=" + signal.Auxiliary2nd.ToString() +
                                       ", Value=" + signal.AuxiliaryLine);
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Unit:
                            csv.Append(signal.Unit.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Min:
                            csv.Append(signal.DefaultMinLimit.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Max:
                            csv.Append(signal.DefaultMaxLimit.ToString());
                            csv.Append(";;");
                            break;
                        case MonitorColumn.Values:
                            // draw is a new local for each signal and each point index, so the
                            // toggle below starts from false each time.
                            var draw = false;
                            Point point;
                            // The first signal that has no point at this index switches the cursor
                            // to STOP; later signals in the same pass then match no case and write
                            // nothing, so the table ends at the shortest signal's length.
                            if (signalDict[signal].Count > m_pointNr)
                            { 
                                point = signalDict[signal][m_pointNr];
                            }
                            // No more points left for this signal
                            else
                            {
                                m_monCol = MonitorColumn.STOP;
                                break;
                            }

                            if (signal.IsStepNeeded(m_monitorView.LineDrawStyle))
                            {
                                draw = !draw;
                                if (!draw)
                                {
                                    break;
                                }
                            }

                            // Points on or outside the window bounds leave their cells out; here
                            // both bounds are excluded.
                            if (m_StartTime != null)
                            {
                                if (point.X <= m_StartTime)
                                    break;
                                if (point.X >= m_EndTime)
                                    break;
                            }

                            // For drareza workbench only the first signal writes the time column
                            if (m_drive.CommunicationSettings.Model != DriveModel.drareza_workbench || signal.Equals(m_SignalGroup.MonitorSignals[0]))
                            { 
                                // X uses four decimals with "." while Y uses the current culture's
                                // default formatting.
                                csv.Append(point.X.ToString("F4", m_numberFormatInfo) + ";" + point.Y.ToString() + ";");
                            }
                            else
                            { 
                                // Leading empty cell keeps the value under its "Value" header when
                                // the shared Time column is used.
                                csv.Append(";" + point.Y.ToString("F4", m_numberFormatInfo) + ";");
                            }
                            break;
                    }
                }

                // Next column, if not last column or stop
                if (m_monCol != MonitorColumn.Values && m_monCol != MonitorColumn.STOP)
                    m_monCol++;

                // If we are in last column we want to increase our counter
                // and restart from first column.
                else
                    m_pointNr++;

                // Ends the row even on the pass that reached STOP, so the last line may be partly
                // filled.
                csv.AppendLine();
            }

            // Write contents to file
            TextWriter tw = new StreamWriter(filePath, false, System.Text.Encoding.UTF8);
            // The whole table is built in memory and written at once, overwriting any existing
            // file.
            tw.Write(csv.ToString());
            tw.Flush();
            tw.Close();
            return true;
        }

        /// <summary>
        /// Stores the time window and then writes the XML; the window stays in the fields for later
        /// saves on this instance, including later CSV saves.
        /// </summary>
        public bool SaveDMDFile(string SaveDMDFilePath, double startTime, double endTime)
        {
            m_StartTime = startTime;
            m_EndTime = endTime;
            return SaveDMDFile(SaveDMDFilePath);
        }

        /// <summary>
        /// Dispatches to the writer for the chosen format; the DMD branch uses whatever time window
        /// an earlier call left in the fields.
        /// </summary>
        public bool SaveMonitorFile(SaveAs.Type type, string filePath)
        {
            switch (type)
            {
                case SaveAs.Type.MONITOR_DMD:
                    return this.SaveDMDFile(filePath);

                case SaveAs.Type.MONITOR_CSV:
                    return this.NewSaveCSVFile(filePath);
                   
                // Every other format throws, so callers must handle only these two here.
                default:
                    throw new Exception("Type " + type.ToString() + " not supported here.");
            }
        }

        /// <summary>
        /// Loads an XML recording into the monitor: reads attributes, general settings, rulers and
        /// separators, then rebuilds each signal and its line data. Returns false if the file can't
        /// be loaded as XML or an XPath query fails; other parsing errors, such as a bad number,
        /// propagate to the caller.
        /// </summary>
        public bool LoadDMDFile(string FilePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the file are not fetched.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(FilePath);
            }
            catch (Exception)
            {
                // A missing, locked or malformed file ends the load before any monitor state is
                // changed.
                return false;
            }

            try
            {
                // The root must be named monitor; if it is not, the null node makes the next line
                // throw, and that exception is not caught here.
                XmlNode monitor = xmlDoc.SelectSingleNode("/monitor");
                foreach (XmlAttribute attribute in monitor.Attributes)
                {
                    switch (attribute.Name)
                    {
                        case "Type":
                            break;
                        case "Version":
                            // Version and Date go to the drive's properties, while Type and any
                            // other attribute are ignored.
                            m_drive.DriveProperties.Version = attribute.Value;
                            break;
                        case "Date":
                            m_drive.DriveProperties.Date = attribute.Value;
                            break;
                    }
                }

                // Existing signals are removed before any new one is added, so a failure after
                // this point leaves the group partly loaded.
                m_SignalGroup.MonitorSignals.Clear();
                // Each general setting is applied only if its element exists and has text;
                // otherwise the current value stays.
                XmlNode xmlnode = xmlDoc.SelectSingleNode("/monitor/general/samplerate");
                if (xmlnode != null)
                {
                    if (xmlnode.FirstChild != null)
                        m_SignalGroup.SamplingInterval = Int32.Parse(xmlnode.FirstChild.Value);
                }

                // Parsed with the current culture's DateTime rules, which read the sortable "s"
                // text written on save.
                XmlNode firstLineStartTime = xmlDoc.SelectSingleNode("/monitor/general/starttime");
                if (firstLineStartTime != null)
                {
                    if (firstLineStartTime.FirstChild != null)
                        m_MonitorCtrl.XAxis.OriginTime = DateTime.Parse(firstLineStartTime.FirstChild.Value);
                }

                XmlNode commonYMax = xmlDoc.SelectSingleNode("/monitor/general/commonymax");
                if (commonYMax != null)
                {
                    if (commonYMax.FirstChild != null)
                        m_monitorView.MonitorUISettings.CommonYMax = Double.Parse(commonYMax.FirstChild.Value, m_numberFormatInfo);
                }

                XmlNode commonYMin = xmlDoc.SelectSingleNode("/monitor/general/commonymin");
                if (commonYMin != null)
                {
                    if (commonYMin.FirstChild != null)
                        m_monitorView.MonitorUISettings.CommonYMin = Double.Parse(commonYMin.FirstChild.Value, m_numberFormatInfo);
                }

                // Defaults when the file has no view window: 10 units wide starting at 0.
                double xaxiswidth = 10;
                double scrollposition = 0;
                XmlNode xAxisWidth = xmlDoc.SelectSingleNode("/monitor/general/xaxiswidth");
                if (xAxisWidth != null)
                {
                    if (xAxisWidth.FirstChild != null)
                        xaxiswidth = Double.Parse(xAxisWidth.FirstChild.Value, m_numberFormatInfo);
                }
                XmlNode scrollPosition = xmlDoc.SelectSingleNode("/monitor/general/scrollposition");
                if (scrollPosition != null)
                {
                    if (scrollPosition.FirstChild != null)
                        scrollposition = Double.Parse(scrollPosition.FirstChild.Value, m_numberFormatInfo);
                }
                // Min is set before Max, both from the saved left edge and width.
                m_MonitorCtrl.XAxis.Min = scrollposition;
                m_MonitorCtrl.XAxis.Max = scrollposition + xaxiswidth;

                // Rulers are matched by their name attribute; unknown names are skipped and any
                // ruler not listed keeps its position.
                XmlNode xmlrulers = xmlDoc.SelectSingleNode("/monitor/general/rulers");
                if (xmlrulers != null)
                {
                    if (xmlrulers.FirstChild != null)
                    {
                        foreach (XmlNode xmlruler in xmlrulers.ChildNodes)
                        {
                            // A ruler element without a name or position attribute throws here.
                            string name = xmlruler.Attributes["name"].Value.ToString();
                            double val = Double.Parse(xmlruler.Attributes["position"].Value, m_numberFormatInfo);
                            if (name == "Left")
                            {
                                m_MonitorCtrl.Rulers[Monitor.RulerType.Left].Position = val;
                            }
                            else if (name == "Right")
                            {
                                m_MonitorCtrl.Rulers[Monitor.RulerType.Right].Position = val;
                            }
                            else if (name == "Upper")
                            {
                                m_MonitorCtrl.Rulers[Monitor.RulerType.Upper].Position = val;
                            }
                            else if (name == "Lower")
                            {
                                m_MonitorCtrl.Rulers[Monitor.RulerType.Lower].Position = val;
                            }
                        }
                    }
                }

                // Each separator is added with a label built from a language-file text and its
                // wall-clock time.
                XmlNode xmlseparators = xmlDoc.SelectSingleNode("/monitor/general/separators");
                if (xmlseparators != null)
                {
                    if (xmlseparators.FirstChild != null)
                    {
                        foreach (XmlNode xmlseparator in xmlseparators.ChildNodes)
                        {
                            // Defaults used when an attribute is missing: X position 0 and
                            // DateTime's default value.
                            double monitortime = 0;
                            DateTime realtime = new DateTime();
                            foreach (XmlAttribute attribute in xmlseparator.Attributes)
                            {
                                if (attribute.Name == "monitortime")
                                {
                                    double dbltmp = 0;
                                    // Unlike the other numbers in this method, a bad monitortime
                                    // does not throw; it stays 0.
                                    if (Double.TryParse(attribute.Value, System.Globalization.NumberStyles.Any, m_numberFormatInfo, out dbltmp))
                                    {
                                        monitortime = dbltmp;
                                    }
                                }
                                else if (attribute.Name == "realtime")
                                {
                                    realtime = DateTime.Parse(attribute.Value);
                                }
                            }
                            // The separator's label is the localized text, ": ", and the long time
                            // string of realtime.
                            m_MonitorCtrl.AddAxisSplitter(monitortime, realtime, App.Language.GetValueFromLanguageFileByID("lang_text_dct_monitor_0052") + ": " + realtime.ToLongTimeString(), false);
                        }
                    }
                }

                // Only the first items element is read.
                XmlNode xmlitems = xmlDoc.SelectSingleNode("/monitor/items[1]");
                if (xmlitems != null)
                {
                    if (xmlitems.FirstChild != null)
                    {
                        // The child count is used only for the buffer estimate below.
                        int numberOfSignals = xmlitems.ChildNodes.Count;
                        // Only the first item sizes the data buffer.
                        bool firstLine = true;
                        foreach (XmlNode xmlitem in xmlitems.ChildNodes)
                        {
                            // Color starts with all channels 0 and takes only the channels present
                            // in the file.
                            Color color = new Color();
                            PointCollection pointCollection = new PointCollection();
                            // Every item becomes a new signal bound to this drive; attributes not
                            // in the list are ignored.
                            MonitorSignal signal = new MonitorSignal();
                            signal.ParentDrive = m_drive;

                            foreach (XmlAttribute attribute in xmlitem.Attributes)
                            {
                                if (attribute.Name == "module")
                                    signal.Module = Convert.ToInt32(attribute.Value);
                                if (attribute.Name == "table")
                                    signal.Table = Convert.ToInt32(attribute.Value);
                                if (attribute.Name == "row")
                                    signal.Row = Convert.ToInt32(attribute.Value);
                                if (attribute.Name == "id")
                                    signal.ID = Convert.ToInt32(attribute.Value);
                                if (attribute.Name == "type")
                                    signal.Type = Convert.ToInt32(attribute.Value);
                                // Decimals are bytes, so values over 255 make Convert.ToByte
                                // throw.
                                if (attribute.Name == "ED")
                                    signal.EditableDesimals = Convert.ToByte(attribute.Value);
                                if (attribute.Name == "VD")
                                    signal.VisibleDesimals = Convert.ToByte(attribute.Value);
                                if (attribute.Name == "datatype")
                                    signal.DataType = Convert.ToInt32(attribute.Value);
                            }
                            foreach (XmlNode xmlvalue in xmlitem.ChildNodes)
                            {
                                if (xmlvalue.Name == "color")
                                {
                                    foreach (XmlAttribute attribute in xmlvalue.Attributes)
                                    {
                                        if (attribute.Name == "A")
                                            color.A = Convert.ToByte(attribute.Value);
                                        if (attribute.Name == "R")
                                            color.R = Convert.ToByte(attribute.Value);
                                        if (attribute.Name == "G")
                                            color.G = Convert.ToByte(attribute.Value);
                                        if (attribute.Name == "B")
                                            color.B = Convert.ToByte(attribute.Value);
                                    }
                                }
                                if (xmlvalue.Name == "auxiliaryline")
                                {
                                    bool auxiliaryline;
                                    // TryParse leaves false on bad text, and the Int64.TryParse
                                    // calls below leave 0, so these fields never throw.
                                    Boolean.TryParse(xmlvalue.InnerText, out auxiliaryline);
                                    signal.AuxiliaryLine = auxiliaryline;
                                    foreach (XmlAttribute attribute in xmlvalue.Attributes)
                                    {
                                        if (attribute.Name == "first")
                                        {
                                            long auxiliary1st;
                                            Int64.TryParse(attribute.Value, out auxiliary1st);
                                            signal.Auxiliary1st = auxiliary1st;
                                        }
                                        if (attribute.Name == "second")
                                        {
                                            long auxiliary2nd;
                                            Int64.TryParse(attribute.Value, out auxiliary2nd);
                                            signal.Auxiliary2nd = auxiliary2nd;
                                        }
                                    }
                                }
                                if (xmlvalue.Name == "symbol")
                                    signal.Symbol = xmlvalue.InnerText;
                                if (xmlvalue.Name == "name")
                                    signal.Name = xmlvalue.InnerText;
                                if (xmlvalue.Name == "unit")
                                    signal.Unit = xmlvalue.InnerText;
                                if (xmlvalue.Name == "max")
                                    signal.DefaultMaxLimit = Double.Parse(xmlvalue.InnerText, m_numberFormatInfo);
                                if (xmlvalue.Name == "min")
                                    signal.DefaultMinLimit = Double.Parse(xmlvalue.InnerText, m_numberFormatInfo);
                                // monitormin and monitormax go to MonitorMin and MonitorMax, while
                                // min and max fill the default limits.
                                if (xmlvalue.Name == "monitormin")
                                    signal.MonitorMin = Double.Parse(xmlvalue.InnerText, m_numberFormatInfo);
                                if (xmlvalue.Name == "monitormax")
                                    signal.MonitorMax = Double.Parse(xmlvalue.InnerText, m_numberFormatInfo);
                                if (xmlvalue.Name == "values")
                                {
                                    string valuePairs = xmlvalue.InnerText;
                                    // Pairs are split on single spaces; the empty token after the
                                    // final trailing space has one part and is skipped by the
                                    // length check below.
                                    string[] valuePairStrings = valuePairs.Split(char.Parse(" "));

                                    System.Nullable<Point> previousPoint = null;
                                    foreach (string valuePair in valuePairStrings)
                                    {
                                        string[] point = valuePair.Split(char.Parse(";"));
                                        // Only tokens of exactly "x;y" become points, so stray
                                        // text is dropped instead of failing.
                                        if (point.Length == 2)
                                        {
                                            // Stepped signals get a corner point before every
                                            // point except the first: (x of this point, y of the
                                            // previous point), so the line runs flat and then
                                            // jumps.
                                            if (signal.IsStepNeeded(m_monitorView.LineDrawStyle) && previousPoint != null)
                                            {
                                                pointCollection.Add(new Point(double.Parse(point[0], m_numberFormatInfo), previousPoint.Value.Y));
                                            }

                                            // Parsed with the "." format, matching the "F4" text
                                            // written on save.
                                            Point p = new Point(double.Parse(point[0], m_numberFormatInfo), double.Parse(point[1], m_numberFormatInfo));
                                            pointCollection.Add(p);
                                            previousPoint = p;
                                        }
                                    }
                                }
                            }
                            
                            // The signal is added to the view first, and its color and line data
                            // are set afterwards.
                            m_monitorView.AddParameterToMonitor(signal);
                            signal.Color = color;
                            if (firstLine)
                            {
                                // pointCollection.Count * amount of signals * 12 bytes is estimation of used memory and fills monitor view area with nice marginals
                                long maxBufferSize = pointCollection.Count * numberOfSignals * 12 + 10000;
                                // The buffer is sized from the first item's point count: 1000
                                // points with 3 signals gives 1000 * 3 * 12 + 10000 = 46000.
                                m_MonitorCtrl.MaxDataBufferSize(maxBufferSize);
                                firstLine = false;
                            }
                            // Each signal's points, including any step corners, are put on that
                            // signal's line.
                            m_MonitorCtrl.SetLineData(signal.Line, pointCollection);
                        }   
                    }
                }
            }
            catch (System.Xml.XPath.XPathException)
            {
                // Only XPath errors are turned into false here; other exceptions leave the method.
                return false;
            }

            // Reached after every item in the file has been added.
            return true;
        }
    }
}
