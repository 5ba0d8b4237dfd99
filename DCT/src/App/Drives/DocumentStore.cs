/*
 * Moves a drive's monitor workspace between the live view and files, in both directions. For
 * writing, LoadDocument picks a target format and reads ruler, axis, splitter and signal state
 * from MonitorClient. The archive target wraps generated XML in a zip-based container, and the
 * database target writes view settings, device, breakpoints, signals and points through a
 * DocumentFile. For reading, LoadSignalGroup chooses between an XML trace and an archive by
 * checking whether the file parses as XML, and LoadArchiveSource rebuilds the view from a
 * database-style archive. The readers share OpenXmlStream, which changes the view and the signal
 * group as it parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

using DCT;
using DCT.GUI;
using DCT.GUI.Common;
using DCT.Monitoring;
using DCT.Monitoring.Enums;
using Utils.Core.GUI.Trending.Common;
using GalbeVan;

using FileHandler.DCTArchiveFile;
using System.Xml.Serialization;
using ToolUpdater;
using System.Linq;
using Utils.Core.IO.Monitoring;

namespace App.Drives
{
    public partial class DocumentStore
    {
        private enum AxisField
        {
            Undefined = 0,
            Minimum = 1,
            Maximum = 2,
            StartTime = 3,
            EndTime = 4,
            Step = 5,
            Offset = 6,
            Length = 7,
            Scale = 8,
            ScrollPosition = 9,
            WidthTick = 10,
            Zoom = 11,
            Cursor = 12
        }

        /// <summary>
        /// Picks the output format in LoadDocument: Archive, Database and Xml each route to their
        /// own writer, and Unknown or any other value makes LoadDocument return false.
        /// </summary>
        public enum DataSource
        {
            Xml = 0,
            Archive = 1,
            Database = 2,
            Unknown = 3
        }

        private Drive _drive;
        /// <summary>
        /// Host that is both the source when saving and the target when loading: its MonitorControl
        /// holds rulers, x-axis and splitters, its Settings holds the common Y range, and its
        /// MonitorSignalGroup holds the signals.
        /// </summary>
        private IMonitorSignalHost MonitorClient;
        /// <summary>
        /// Number format used to parse decimal values from XML, so a value such as "3.14" reads the
        /// same whatever the machine's culture.
        /// </summary>
        private NumberFormatInfo _nFormat;
        private AxisField _axisField;
        private int _fieldIndex;

        public DocumentStore(Drive drive, IMonitorSignalHost monitorClient)
        {
            this.MonitorClient = monitorClient;
            _drive = drive;
            // The format is cloned from the installed UI culture because culture number formats
            // can be read-only. Only the decimal separator is overridden, so the other culture
            // settings stay as they are.
            var ci = System.Globalization.CultureInfo.InstalledUICulture;
            _nFormat = (NumberFormatInfo)ci.NumberFormat.Clone();
            _nFormat.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// Writes the workspace as a zipped archive: the XML trace becomes the monitoring entry of
        /// a DCT file, and version-2 files also get the serialized monitoring settings. Returns
        /// false if the XML cannot be built or the provider fails to save.
        /// </summary>
        private bool SaveArchiveV1File(string fileFullName, double? actXVal, double? actYVal, string imageFile)
        {
            var logger = new ArchiveContext();
            var archiveHandler = new DCTFileProvider(new FileHandler.Archive.ZipArchiveProvider(logger), logger);
            byte[] ba;
            // XML generation runs first, so a failure here returns before any archive object is
            // created or changed.
            if(!GetXmlContent(out ba, actXVal, actYVal, imageFile))
            {
                return false;
            }
            // The monitoring entry is created with an empty name and holds the raw UTF-8 XML
            // bytes.
            var mfile = new ArchiveEntry("", ba, logger);

            DCTFileVersion0 file = null;
            // An archive that was opened earlier through OpenArchiveFile is reused, so it keeps
            // its other contents and gets only a new monitoring entry. Otherwise a new file is
            // created and given the drive's current information.
            if(_drive.Archive != null)
            {
                file = _drive.Archive;
            }
            else
            {
                file = archiveHandler.CreateNewFile();
                ((DCTFileVersion2)file).DriveInfo = _drive.DriveInformation; 
            }

            // Only version-2 files have a place for monitoring settings. A serialization error is
            // logged and the save goes on without those settings.
            if(file is DCTFileVersion2)
            {
                try
                {
                    // serialize MonitoringSettings
                    XmlSerializer xsMonitoringSettings = new XmlSerializer(typeof(DCT.Monitoring.Settings.MonitoringSettings));
                    MemoryStream memoryStream = new MemoryStream();
                    TextWriter monSettingsTextWriter = new StreamWriter(memoryStream);

                    // The settings are serialized into memory, and the resulting bytes are stored
                    // on the file object, not written straight to disk.
                    xsMonitoringSettings.Serialize(monSettingsTextWriter, MonitorClient.SerializableSettings);
                    ((DCTFileVersion2)file).MonitoringSettings = memoryStream.ToArray();

                    monSettingsTextWriter.Close();
                    
                }
                catch(Exception ex)
                {
                    logger.ErrorWithFormat("Failed to serialize MonitoringSettings: {0}", ex.Message);
                }
            }

            // The monitoring entry is attached last, after any settings step, and is always set,
            // whether the file was reused or newly created.
            file.MonitoringFile = mfile;

            bool b = archiveHandler.SaveFile(fileFullName, file);
            if(!b)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the XML trace in memory as indented UTF-8 and returns its bytes through ba. If
        /// the writer fill fails, ba is null and the result is false.
        /// </summary>
        private bool GetXmlContent(out byte[] ba, double? actXVal, double? actYVal, string imageFile)
        {
            var memStream = new MemoryStream();
            XmlTextWriter writer = null;            
            writer = new XmlTextWriter(memStream, System.Text.Encoding.UTF8);
            writer.Formatting = Formatting.Indented;
            if(FillXmlStream(writer, actXVal, actYVal, imageFile))
            {
                ba = memStream.ToArray();
                return true;
            }
            else
            {
                ba = null;
                return false;
            }
        }

        /// <summary>
        /// Overload that writes the same indented UTF-8 XML straight to a file path instead of to
        /// memory.
        /// </summary>
        private bool FillXmlStream(string fileFullName, double? actXVal, double? actYVal, string imageFile)
        {
            XmlTextWriter writer = null;
            writer = new XmlTextWriter(fileFullName, System.Text.Encoding.UTF8);

            writer.Formatting = Formatting.Indented;

            return FillXmlStream(writer, actXVal, actYVal, imageFile);
        }

        /// <summary>
        /// Saves the workspace as a database-style archive document. It writes general view
        /// settings, the drive device, one breakpoint record per splitter, and then each signal
        /// with its line points. Any failure along the way throws, which is caught below, logged,
        /// closes the document and returns false.
        /// </summary>
        private bool SaveDatabaseFile(string fileFullName, double? actXVal, double? actYVal)
        {
            var logger = new MessageLogger();
            DocumentFile document = null;
            try
            {
                var reader = new ArchiveReader(logger);
                ArchiveEntry2 entry;
                // The entry is named after the current time formatted with the invariant culture.
                // Both boolean switches passed to the reader are read from ConstantPool.
                if (reader.TryCreateEntry(fileFullName, DateTime.Now.ToString(CultureInfo.InvariantCulture), out entry, ConstantPool.ReadInt32(18404) != 0))
                {
                    document = reader.OpenDocument(entry, ConstantPool.ReadInt32(18408) != 0);
                }

                // A missing entry and a failed open both end up in the same exception path, so the
                // caller sees only false.
                if (document == null)
                {
                    throw new Exception(string.Format(StringPool.ReadString(69192), fileFullName));
                }

                if (!document.IsOpen && !document.Open())
                {
                    throw new Exception(string.Format(StringPool.ReadString(69192), fileFullName));
                }

                // Screen values are turned into stored integers here: x positions are multiplied
                // by ConstantPool factors and cast to long, which drops any fraction.
                // LoadArchiveSource reverses this by dividing by its own ConstantPool factors.
                var info = new ViewSettings();
                info.BottomRulePosValue = MonitorClient.MonitorControl.Rulers[RulerKind.Bottom].Position;
                info.TopRulePosValue = MonitorClient.MonitorControl.Rulers[RulerKind.Top].Position;
                info.RightRulerPosTick = (long)(MonitorClient.MonitorControl.Rulers[RulerKind.Right].Position * ConstantPool.ReadDouble(18424));
                info.LeftRulerPosTick = (long)(MonitorClient.MonitorControl.Rulers[RulerKind.Left].Position * ConstantPool.ReadDouble(18436));
                // When MonitorClient.Settings is null, the common Y range falls back to
                // ConstantPool defaults, so the save does not fail for lack of settings.
                info.CommonYMax = MonitorClient.Settings != null ? MonitorClient.Settings.CommonYMax : ConstantPool.ReadDouble(18444);
                info.CommonYMin = MonitorClient.Settings != null ? MonitorClient.Settings.CommonYMin : ConstantPool.ReadDouble(18452);
                info.SampleRate = (uint)MonitorClient.MonitorSignalGroup.SamplingInterval;
                info.ScrollPositionTick = (long)(MonitorClient.MonitorControl.XAxis.ScrollbarPositionValue * ConstantPool.ReadDouble(18460));
                info.StartTime = TimeConverter.ToUnixTime(MonitorClient.MonitorControl.XAxis.OriginTime);
                info.TickUnit = (Utils.Core.IO.Monitoring.Enums.TickUnit)ConstantPool.ReadInt32(18468);
                // The x-axis width is stored as the distance from the scrollbar position to the
                // origin. For example, an origin of 180 with a scrollbar at 120 gives a width of
                // 60 before scaling.
                info.XAxisWidthTick = (ulong)((MonitorClient.MonitorControl.XAxis.OriginPosition - MonitorClient.MonitorControl.XAxis.ScrollbarPositionValue) * ConstantPool.ReadDouble(18472));
                document.WriteGeneralInfo(info);

                // The drive's database identity is written once. The same device object is then
                // attached to every breakpoint record below.
                IDriveIdentification device = _drive.DatabaseDrive;
                document.WriteDevice((DatabaseDriver)device);

                // Each chart splitter becomes one breakpoint record. Its wall-clock time is stored
                // as Unix time and its x position as a scaled tick, and the record type depends on
                // whether the splitter is a marker.
                foreach (ChartSplitter splitter in MonitorClient.MonitorControl.XAxis.Splitters)
                {
                    uint realTime = TimeConverter.ToUnixTime(splitter.Time);
                    var record = new ArchiveRecord();
                    record.Description = splitter.Description;
                    record.Tick = (long)(splitter.Position * ConstantPool.ReadDouble(18484));
                    record.RealTime = realTime;
                    record.Device = (DatabaseDriver)device;
                    if (splitter.IsMarker)
                    {
                        record.Type = (BreakPointType)ConstantPool.ReadInt32(18492);
                    }
                    else
                    {
                        record.Type = (BreakPointType)ConstantPool.ReadInt32(18496);
                    }
                    document.WriteBreakPoint(record);
                }

                // Signals are written in group order. IndexOf gives each one its position in the
                // group, and the one index equal to a configured value is replaced by another
                // configured value before the signal is converted.
                foreach (MonitorSignal monitorSignal in MonitorClient.MonitorSignalGroup.MonitorSignals)
                {
                    int index = MonitorClient.MonitorSignalGroup.MonitorSignals.IndexOf(monitorSignal);
                    if (index == ConstantPool.ReadInt32(18500))
                    {
                        index = ConstantPool.ReadInt32(18504);
                    }

                    ISignal signal = monitorSignal.ToSignal(index);
                    if (!document.WriteSignal(signal))
                    {
                        throw new Exception(StringPool.ReadString(69311));
                    }

                    // The points are taken from the drawn line, not from the signal. X is scaled
                    // to a tick and Y is stored unchanged, and each point is tied to the signal
                    // just written.
                    List<Point> linePoints = MonitorClient.MonitorControl.GetLinePoints(monitorSignal.Line);
                    if (!document.WritePoints(linePoints.ConvertAll<ITrendPoint>(p => new TrendPoint((long)(p.X * ConstantPool.ReadDouble(31303)), p.Y, signal))))
                    {
                        throw new Exception(StringPool.ReadString(69352));
                    }
                }

                // The document is closed on success here, and on failure in the catch block below,
                // but only if it was opened.
                document.Close();
                return true;
            }
            catch (Exception ex)
            {
                ((ArchiveContext)logger).ErrorWithFormat(StringPool.ReadString(69415), ex.Message);
                if (document != null)
                {
                    document.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Keeps every second point by toggling a flag before each point. If the starting flag read
        /// from ConstantPool is zero, the points at indexes 0, 2, 4 are kept, otherwise those at 1,
        /// 3, 5. For example, five points with a zero start give three.
        /// </summary>
        private List<Point> ReducePoints(List<Point> points)
        {
            var result = new List<Point>();
            bool take = ConstantPool.ReadInt32(18700) != 0;
            foreach (Point point in points)
            {
                take = !take;
                if (take)
                {
                    result.Add(point);
                }
            }
            return result;
        }

        /// <summary>
        /// Comparison that sorts signal and point-list pairs by point count in descending order,
        /// because the right side is compared against the left side.
        /// </summary>
        private int ComparePointCount(KeyValuePair<MonitorSignal, IList<Point>> left, KeyValuePair<MonitorSignal, IList<Point>> right)
        {
            int count = right.Value.Count;
            return count.CompareTo(left.Value.Count);
        }

        /// <summary>
        /// Prepends count copies of a default Point (0,0) to the front of the list, shifting the
        /// existing points back. A count of zero or less leaves the list as it is.
        /// </summary>
        private void InsertEmptyPoints(ref IList<Point> points, int count)
        {
            Point emptyPoint = default(Point);
            for (int i = 0; i < count; i++)
            {
                points.Insert(0, emptyPoint);
            }
        }

        /// <summary>
        /// Convenience overload that passes no cursor x or y value.
        /// </summary>
        public bool LoadDocument(DataSource source, string fileFullName, string imageFile)
        {
            return LoadDocument(source, fileFullName, null, null, imageFile);
        }

        /// <summary>
        /// Despite its name, this writes the current workspace in the chosen format. The Database
        /// case forces a garbage collection after the write and returns the write's result.
        /// </summary>
        public bool LoadDocument(DataSource source, string fileFullName, double? actXVal, double? actYVal, string imageFile)
        {
            switch (source)
            {
                case DataSource.Archive:
                    return SaveArchiveV1File(fileFullName, actXVal, actYVal, imageFile);
                case DataSource.Database:
                    bool result = SaveDatabaseFile(fileFullName, actXVal, actYVal);
                    GC.Collect();
                    return result;
                case DataSource.Xml:
                    return SaveArchiveFile(fileFullName, actXVal, actYVal, imageFile);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Rebuilds the view from the first entry of an archive source. The steps run in a fixed
        /// order: general view settings, device, breakpoints, then signals with points. A missing
        /// piece at any step closes the document, logs, and returns false, leaving the changes
        /// already made in place.
        /// </summary>
        public bool LoadArchiveSource(string fileFullName, IArchiveSource archiveSource)
        {
            ILogger2 logger = new MessageLogger();
            IList<ArchiveEntry2> entries;
            // The boolean switch for reading entries comes from ConstantPool. Only entries[0] is
            // opened, read-only or not depending on the application's OpenReadOnly setting.
            if (archiveSource.TryGetEntries(fileFullName, out entries, ConstantPool.ReadInt32(18724) != 0))
            {
                DocumentFile document = archiveSource.OpenDocument(entries[0], ((AppSettings)Application.Current).OpenReadOnly);
                if (document != null)
                {
                    // Default axis width, used when the stored width tick equals the sentinel
                    // value checked below.
                    double axisWidth = ConstantPool.ReadDouble(18732);
                    GeneralDatabase info = null;
                    if (document.TryGetGeneralInfo(out info))
                    {
                        MonitorClient.MonitorControl.Rulers[RulerKind.Bottom].Position = info.BottomRulePosValue;
                        MonitorClient.MonitorControl.Rulers[RulerKind.Top].Position = info.TopRulePosValue;
                        // A stored tick equal to a ConstantPool sentinel maps to a fixed default
                        // position. Any other tick is divided by a scale factor, which mirrors the
                        // multiplication done in SaveDatabaseFile.
                        MonitorClient.MonitorControl.Rulers[RulerKind.Left].Position = info.LeftRulerPosTick == ConstantPool.ReadInt32(18752) ? ConstantPool.ReadDouble(18764) : info.LeftRulerPosTick / ConstantPool.ReadDouble(18756);
                        MonitorClient.MonitorControl.Rulers[RulerKind.Right].Position = info.RightRulerPosTick == ConstantPool.ReadInt32(18776) ? ConstantPool.ReadDouble(18788) : info.RightRulerPosTick / ConstantPool.ReadDouble(18780);
                        MonitorClient.Settings.CommonYMax = info.CommonYMax;
                        MonitorClient.Settings.CommonYMin = info.CommonYMin;
                        MonitorClient.MonitorSignalGroup.SamplingInterval = (int)info.SampleRate;
                        MonitorClient.MonitorControl.XAxis.ScrollbarPositionValue = info.ScrollPositionTick == ConstantPool.ReadInt32(18796) ? ConstantPool.ReadDouble(18808) : info.ScrollPositionTick / ConstantPool.ReadDouble(18800);
                        MonitorClient.MonitorControl.XAxis.OriginTime = TimeConverter.FromUnixTime(info.StartTime);
                        if ((long)info.XAxisWidthTick != ConstantPool.ReadInt32(18816))
                        {
                            axisWidth = info.XAxisWidthTick;
                        }
                        // The origin is placed at the scrollbar tick plus the axis width, both
                        // scaled by the same divisor. The same formula runs again after the
                        // signals are loaded.
                        MonitorClient.MonitorControl.XAxis.OriginPosition = (axisWidth + info.ScrollPositionTick) / ConstantPool.ReadDouble(18820);
                    }
                    else
                    {
                        document.Close();
                        logger.ErrorWithFormat(StringPool.ReadString(69799));
                        return false;
                    }

                    // There must be at least one device, and only devices[0] is used. It is the
                    // key for both the breakpoint and the signal queries below.
                    IList<DatabaseDriver> devices = null;
                    if (document.TryGetDevices(out devices))
                    {
                        if (devices.Count > 0)
                        {
                            // A first device without drive identification is only logged to
                            // ErrorLog, and the load continues without updating DriveInformation.
                            if (devices[0] is IDriveIdentification)
                            {
                                _drive.DriveInformation = GetDriveInfo((IDriveIdentification)devices[0]);
                            }
                            else
                            {
                                ErrorLog.Add(new LogEntry(StringPool.ReadString(69856), (LogSeverity)ConstantPool.ReadInt32(18848)));
                            }
                        }
                        else
                        {
                            document.Close();
                            logger.ErrorWithFormat(StringPool.ReadString(69927));
                            return false;
                        }
                    }
                    else
                    {
                        document.Close();
                        logger.ErrorWithFormat(StringPool.ReadString(69948));
                        return false;
                    }

                    IList<BreakPointEntry> breakPoints = null;
                    if (document.TryGetBreakPoints(devices[0], out breakPoints))
                    {
                        foreach (BreakPointEntry breakPoint in breakPoints)
                        {
                            // A breakpoint's position defaults to a ConstantPool value when its
                            // tick equals the sentinel, and otherwise it is tick divided by the
                            // scale factor. Its time is converted back from Unix time.
                            double position = ConstantPool.ReadDouble(18872);
                            if (breakPoint.Tick != ConstantPool.ReadInt32(18880))
                            {
                                position = breakPoint.Tick / ConstantPool.ReadDouble(18884);
                            }
                            DateTime time = TimeConverter.FromUnixTime(breakPoint.RealTime);
                            string description = breakPoint.Description;
                            bool isMarker = ConstantPool.ReadInt32(18892) != 0;
                            // The type code is offset by a ConstantPool base, and relative values
                            // 0 to 2 each pick a marker flag from ConstantPool. Any other type
                            // keeps the default flag read just above.
                            switch ((int)breakPoint.Type - ConstantPool.ReadInt32(18896))
                            {
                                case 0:
                                    isMarker = ConstantPool.ReadInt32(18904) != 0;
                                    break;
                                case 1:
                                    isMarker = ConstantPool.ReadInt32(18908) != 0;
                                    break;
                                case 2:
                                    isMarker = ConstantPool.ReadInt32(18900) != 0;
                                    break;
                            }
                            MonitorClient.MonitorControl.CreateSpliter(position, time, description, isMarker);
                        }
                    }
                    else
                    {
                        document.Close();
                        logger.ErrorWithFormat(StringPool.ReadString(69991));
                        return false;
                    }

                    IList<ISignal> signals = null;
                    if (document.TryGetSignals(devices[0], out signals))
                    {
                        // Signals are added in GridPosition order, so their lines are created in
                        // the stored grid order and not in the order they were read.
                        signals = signals.OrderBy(s => s.GridPosition).ToList();
                        // When set, the data buffer is sized once, on the first signal, from that
                        // signal's point count times the total number of signals.
                        bool setBufferSize = ConstantPool.ReadInt32(18924) != 0;
                        foreach (ISignal signal in signals)
                        {
                            var monitorSignal = new MonitorSignal();
                            // The signal type is offset by a ConstantPool base, and relative
                            // values 0 to 3 each map to a MonitorSignalType from ConstantPool.
                            // Other values leave the MonitorSignal's default type.
                            switch ((int)signal.Type - ConstantPool.ReadInt32(18928))
                            {
                                case 0:
                                    monitorSignal.Type = (MonitorSignalType)ConstantPool.ReadInt32(18940);
                                    break;
                                case 1:
                                    monitorSignal.Type = (MonitorSignalType)ConstantPool.ReadInt32(18944);
                                    break;
                                case 2:
                                    monitorSignal.Type = (MonitorSignalType)ConstantPool.ReadInt32(18932);
                                    break;
                                case 3:
                                    monitorSignal.Type = (MonitorSignalType)ConstantPool.ReadInt32(18936);
                                    break;
                            }
                            monitorSignal.Auxiliary1st = signal.AuxLineFirstPosition;
                            monitorSignal.Auxiliary2nd = signal.AuxLineSecondPosition;
                            monitorSignal.AuxiliaryLine = signal.AuxLinesVisible;
                            monitorSignal.DataType = (int)signal.DataType;
                            monitorSignal.VisibleDesimals = (byte)signal.Decimals;
                            monitorSignal.DefaultMaxLimit = signal.Max;
                            monitorSignal.DefaultMinLimit = signal.Min;
                            // Both the user range and the monitor range start from the stored
                            // monitor limits, while Min and Max become the default limits.
                            monitorSignal.UserMin = signal.MonitorMin;
                            monitorSignal.MonitorMin = signal.MonitorMin;
                            monitorSignal.UserMax = signal.MonitorMax;
                            monitorSignal.MonitorMax = signal.MonitorMax;

                            // The stored color is a packed ARGB integer. It is unpacked through
                            // System.Drawing and copied channel by channel into a WPF color.
                            System.Drawing.Color signalColor = System.Drawing.Color.FromArgb(signal.Color);
                            var appColor = new Color();
                            appColor.A = signalColor.A;
                            appColor.B = signalColor.B;
                            appColor.G = signalColor.G;
                            appColor.R = signalColor.R;
                            monitorSignal.Color = appColor;

                            monitorSignal.Symbol = signal.Symbol;
                            monitorSignal.Name = signal.Name;
                            monitorSignal.Unit = signal.Unit;
                            monitorSignal.ID = (int)signal.VariableID;
                            monitorSignal.Module = (int)signal.VariableModule;
                            monitorSignal.Row = (int)signal.VariableRow;
                            monitorSignal.Table = (int)signal.VariableTable;
                            monitorSignal.ParentDrive = _drive;

                            IList<ITrendPoint> trendPoints;
                            var points = new PointCollection();
                            // Point retrieval takes two ConstantPool arguments. If it fails, the
                            // signal is still added with an empty point collection and only a
                            // warning is logged.
                            if (document.TryGetPoints(signal, ConstantPool.ReadInt32(18948), ConstantPool.ReadInt64(18952), out trendPoints))
                            {
                                if (trendPoints.Count > 0)
                                {
                                    // Each trend point becomes a screen point: a tick above the
                                    // threshold is divided by the scale factor, otherwise x is a
                                    // fixed ConstantPool value, and y is the stored value.
                                    points = new PointCollection(trendPoints.ToList().ConvertAll(p => new Point(
                                        p.Tick > ConstantPool.ReadInt32(19216) ? p.Tick / ConstantPool.ReadDouble(19228) : ConstantPool.ReadDouble(19220),
                                        (double)p.Value)));
                                }
                            }
                            else
                            {
                                logger.Warning(StringPool.ReadString(70036) + signal.Name);
                            }

                            // The signal is added to the host before its line is built, because
                            // BuildLineForDataPointIndex uses monitorSignal.Line.
                            MonitorClient.AddSignal(monitorSignal);

                            if (setBufferSize)
                            {
                                long newBufferSize = (long)trendPoints.Count * signals.Count * ConstantPool.ReadInt32(18964) + ConstantPool.ReadInt32(18968);
                                MonitorClient.MonitorControl.MaxDataBuffer = newBufferSize;
                                setBufferSize = false;
                            }

                            MonitorClient.MonitorControl.BuildLineForDataPointIndex(monitorSignal.Line, points);
                        }

                        // Autoscroll is switched off and the scroll and origin values are applied
                        // again after all lines are built, so the final view uses the stored
                        // values.
                        MonitorClient.MonitorControl.EnableAutoscroll = false;
                        MonitorClient.MonitorControl.XAxis.ScrollbarPositionValue = info.ScrollPositionTick == ConstantPool.ReadInt32(18980) ? ConstantPool.ReadDouble(18992) : info.ScrollPositionTick / ConstantPool.ReadDouble(18984);
                        MonitorClient.MonitorControl.XAxis.OriginPosition = (axisWidth + info.ScrollPositionTick) / ConstantPool.ReadDouble(19000);
                    }
                    else
                    {
                        document.Close();
                        logger.ErrorWithFormat(StringPool.ReadString(70101));
                        return false;
                    }

                    // On success the document is closed only after every signal has been loaded.
                    document.Close();
                    return true;
                }

                // A null document is logged with the entry's description, or with a fallback text
                // when the description is null.
                logger.ErrorWithFormat(StringPool.ReadString(70148), entries[0].Description ?? StringPool.ReadString(70239));
                return false;
            }

            logger.ErrorWithFormat(StringPool.ReadString(70248));
            return false;
        }

        /// <summary>
        /// Copies each key and value of the drive identification into a DriveInfo object, casting
        /// each uint key to DriveInfoType. The list follows the dictionary's enumeration order.
        /// </summary>
        private FileHandler.DCTArchiveFile.DTO.DriveInfo GetDriveInfo(IDriveIdentification driveInfo)
        {
            var info = new FileHandler.DCTArchiveFile.DTO.DriveInfo();
            info.Infos = new List<FileHandler.DCTArchiveFile.DTO.DriveInfoObject>();

            foreach(uint key in driveInfo.Identification.Keys)
            {
                var o = new FileHandler.DCTArchiveFile.DTO.DriveInfoObject();
                o.Type = (FileHandler.DCTArchiveFile.DTO.DriveInfoType)key;
                o.Value = driveInfo.Identification[key];
                info.Infos.Add(o);
            }
                
            return info;
        }
        
        /// <summary>
        /// Treats the file as XML only if XmlDocument can load it completely. Any exception,
        /// including I/O errors, counts as not XML.
        /// </summary>
        public bool IsValidXml(string fileFullName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources that the document refers to are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(fileFullName);
                return true;
            }

            catch
            {
                return false;
            }
        }

        /// <summary>
        /// open DCT6 XML files and load into open monitor workspace
        /// </summary>
        public bool LoadSignalGroup(Stream fileStream, MonitorSignalGroup intoMonitorSignalGroup)
        {
            // The caller's group supplies the sampling interval and any existing signals that may
            // be matched again.
            return OpenXmlStream(fileStream, intoMonitorSignalGroup);
        }

        /// <summary>
        /// open archive (dlog or dcta) files and load into open monitor workspace
        /// </summary>
        public bool LoadSignalGroup(string fileName)
        {
            // A well-formed XML file is read directly as a trace, and any other file is tried as
            // an archive. A valid XML file is therefore parsed twice: once for this check and once
            // for the load.
            if(IsValidXml(fileName))
            {
                return OpenXmlFile(fileName);
            }

            return OpenArchiveFile(fileName);
        }

        /// <summary>
        /// Opens an archive, keeps it on the drive for later saves, and loads its monitoring entry
        /// as an XML trace. If the provider returns no file, nothing changes and the result is
        /// false.
        /// </summary>
        private bool OpenArchiveFile(string fileName)
        {
            var logger = new ArchiveContext();
            var archiveHandler = new DCTFileProvider(new FileHandler.Archive.ZipArchiveProvider(logger), logger);
            var file = archiveHandler.OpenFile(fileName);
            if(file != null)
            {
                // The archive is stored before parsing, so SaveArchiveV1File can reuse it even if
                // the XML parse fails afterwards.
                _drive.Archive = file;

                if(file is DCTFileVersion1)
                {
                    _drive.DriveInformation = ((DCTFileVersion1)file).DriveInfo;
                }

                // The monitoring entry's bytes are parsed from memory with no target group, so the
                // sampling interval comes from the XML itself.
                return OpenXmlStream(new MemoryStream(file.MonitoringFile.Content), null);
            }
            else
            {
                return false;
            }
        }

        private bool OpenXmlFile(string fileFullName)
        {
            // The file stream is disposed after parsing, whether the parse succeeds or fails.
            using (var fileStream = new FileStream(fileFullName, FileMode.Open, FileAccess.Read))
            {
                return OpenXmlStream(fileStream, null);
            }
        }

        /// <summary>
        /// Parses an XML trace and applies it straight to the drive and MonitorClient. It sets
        /// header properties, sampling interval, time origin, Y range, rulers, notes, splitters and
        /// signals, then the scroll and origin. Any exception after loading returns false, and the
        /// values already applied are not undone.
        /// </summary>
        private bool OpenXmlStream(Stream fileStream, MonitorSignalGroup insertIntoSignalGroup)
        {
            var document = new XmlDocument();
            document.XmlResolver = null;

            // A document that cannot be loaded returns false before any workspace state is
            // touched.
            try
            {
                document.Load(fileStream);
            }
            catch(Exception)
            {
                return false;
            }

            try
            {
                // A missing trace root makes topNode null, and the exception that follows ends in
                // the catch below.
                XmlNode topNode = document.SelectSingleNode("trace");                

                foreach(XmlAttribute attr in topNode.Attributes)
                {
                    switch(attr.Name)
                    {
                        case "version":
                            {
                                _drive.DriveProperties.Version = attr.Value;

                                break;
                            }

                        case "date":
                            {
                                _drive.DriveProperties.Date = attr.Value;

                                break;
                            }
                    }
                }

                // The existing signals are cleared before the new ones are read, so a parse error
                // later on leaves the group empty or only partly filled.
                MonitorClient.MonitorSignalGroup.MonitorSignals.Clear();

                // With no target group, the sampling interval comes from the XML element and a
                // non-integer value throws. With a target group, the interval is copied from that
                // group and the element is ignored.
                if(insertIntoSignalGroup == null)
                {
                    // set up common sampling interval
                    XmlNode samplingInterval = document.SelectSingleNode("trace/sampling_interval");

                    if(samplingInterval != null)
                    {
                        if(samplingInterval.FirstChild != null)
                        {
                            MonitorClient.MonitorSignalGroup.SamplingInterval = int.Parse(samplingInterval.FirstChild.Value); 
                        }
                    } 
                }
                else
                {
                    MonitorClient.MonitorSignalGroup.SamplingInterval = insertIntoSignalGroup.SamplingInterval;
                }
                
                XmlNode xAxisStartTime = document.SelectSingleNode("trace/X_axis_start_time");
                if(xAxisStartTime != null)
                {
                    if(xAxisStartTime.FirstChild != null)
                    {
                        // The start time is parsed with the current culture, unlike the numeric
                        // values, which use _nFormat.
                        MonitorClient.MonitorControl.XAxis.OriginTime = DateTime.Parse(xAxisStartTime.FirstChild.Value);                        
                    }
                }

                XmlNode valYmax = document.SelectSingleNode("trace/Ymax");
                if(valYmax != null)
                {
                    if(valYmax.FirstChild != null)
                    {
                        // The Y range is applied only when Settings exists. Otherwise the elements
                        // are read but ignored.
                        if(MonitorClient.Settings != null)
                        {
                            MonitorClient.Settings.CommonYMax = double.Parse(valYmax.FirstChild.Value, _nFormat);
                        }
                    }
                }

                XmlNode valYmin = document.SelectSingleNode("trace/Ymin");
                if(valYmin != null)
                {
                    if(valYmin.FirstChild != null)
                    {
                        if(MonitorClient.Settings != null)
                        {
                            MonitorClient.Settings.CommonYMin = double.Parse(valYmin.FirstChild.Value, _nFormat);                            
                        }
                    }                    
                }

                // The width defaults to a ConstantPool value and the scroll position defaults to
                // 0.0 when their elements are absent or empty.
                double valXAxisWidth       = ConstantPool.ReadDouble(19068);
                double valScrollbarPos = 0.0;

                XmlNode xAxisRangeTime = document.SelectSingleNode("trace/X_axis_range_time");
                if(xAxisRangeTime != null)
                {
                    if(xAxisRangeTime.FirstChild != null)
                    {
                        valXAxisWidth = double.Parse(xAxisRangeTime.FirstChild.Value, _nFormat);                        
                    }
                }

                XmlNode scrollbarPos = document.SelectSingleNode("trace/scrollbar_pos");
                if(scrollbarPos != null)
                {
                    if(scrollbarPos.FirstChild != null)
                    {
                        valScrollbarPos = double.Parse(scrollbarPos.FirstChild.Value, _nFormat);                        
                    }
                }

                XmlNode rules = document.SelectSingleNode("trace/rules");
                if(rules != null)
                {
                                        
                    if(rules.FirstChild != null)
                    {

                        foreach (XmlNode rule in rules.ChildNodes)
                        {
                            // Each rule must have Name and position attributes. If either is
                            // missing, the null access throws and the whole load fails. Names
                            // other than the four handled below are ignored.
                            string xyPos = rule.Attributes["Name"].Value.ToString();

                            double posX = double.Parse(rule.Attributes["position"].Value, _nFormat);

                            // The mapping from names to rulers: leftx goes to Left, lefty to
                            // Bottom, rightx to Right, and righty to Top.
                            if (xyPos == "leftx")
                            {
                                MonitorClient.MonitorControl.Rulers[RulerKind.Left].Position = posX;
                            }

                            else if (xyPos == "lefty")
                            {
                                MonitorClient.MonitorControl.Rulers[RulerKind.Bottom].Position = posX;
                            }

                            else if (xyPos == "rightx")
                            {
                                MonitorClient.MonitorControl.Rulers[RulerKind.Right].Position = posX;
                            }

                            else if (xyPos == "righty")
                            {
                                MonitorClient.MonitorControl.Rulers[RulerKind.Top].Position = posX;    
                            }     
                        }
                    }
                }

                XmlNode notes = document.SelectSingleNode("trace/notes");
                if (notes != null)
                {
                    if (notes.FirstChild != null)
                    {
                        foreach (XmlNode note in notes.ChildNodes)
                        {
                            // A position that does not parse stays at 0.0, while a time that does
                            // not parse throws and fails the load. A missing time stays at
                            // DateTime's default value.
                            double posX = 0.0;
                            DateTime time = default(DateTime);
                            foreach (XmlAttribute attr in note.Attributes)
                            {
                                if (attr.Name == "position")
                                {
                                    double valX = 0.0;
                                    if (double.TryParse(attr.Value, NumberStyles.Any, _nFormat, out valX))
                                    {
                                        posX = valX;
                                    }
                                }
                                else if (attr.Name == "time")
                                {
                                    time = DateTime.Parse(attr.Value);
                                }
                            }

                            // Each note becomes a splitter whose description is a catalog string
                            // plus the note's long time string. Its marker flag comes from
                            // ConstantPool.
                            MonitorClient.MonitorControl.CreateSpliter(posX, time,
                                AppSettings.MessageCatalog.GetString(StringPool.ReadString(55501)) + StringPool.ReadString(12027) + time.ToLongTimeString(),
                                ConstantPool.ReadInt32(19120) != 0);
                        }
                    }
                }

                XmlNode splitters = document.SelectSingleNode("trace/splitters");
                if (splitters != null)
                {
                    if (splitters.FirstChild != null)
                    {
                        // Splitters are parsed the same way as notes, but they are always created
                        // as markers and use the element's text as their description.
                        foreach (XmlNode splitter in splitters.ChildNodes)
                        {
                            double posX = 0.0;
                            DateTime time = default(DateTime);
                            foreach (XmlAttribute attr in splitter.Attributes)
                            {
                                if (attr.Name == "position")
                                {
                                    double valX = 0.0;
                                    if (double.TryParse(attr.Value, NumberStyles.Any, _nFormat, out valX))
                                    {
                                        posX = valX;
                                    }
                                }
                                else if (attr.Name == "time")
                                {
                                    time = DateTime.Parse(attr.Value);
                                }
                            }
                            MonitorClient.MonitorControl.CreateSpliter(posX, time, splitter.InnerText, true);
                        }
                    }
                }

                // Each child of monitorsignals becomes one signal. Attributes give its identity
                // and number formats, child elements give its color, auxiliary lines, texts,
                // limits and points.
                XmlNode monSignals = document.SelectSingleNode("trace/monitorsignals");

                if(monSignals != null)
                {
                    if(monSignals.FirstChild != null)
                    {
                        int monitorSignalsCount = monSignals.ChildNodes.Count;
                        bool setBufferSize = false;

                        foreach(XmlNode mSignal in monSignals.ChildNodes)
                        {
                            var monitorSignal = new MonitorSignal();
                            var appColor = new Color();
                            var points = new PointCollection();

                            monitorSignal.ParentDrive = _drive;

                            // Attribute values are converted with Convert, which throws on text
                            // that is not numeric. An attribute that is absent leaves the
                            // MonitorSignal default.
                            foreach(XmlAttribute attr in mSignal.Attributes)
                            {
                                if(attr.Name == "DataModule")
                                {
                                    monitorSignal.Module = Convert.ToInt32(attr.Value);
                                }

                                if(attr.Name == "DataTable")
                                {
                                    monitorSignal.Table = Convert.ToInt32(attr.Value);
                                }

                                if(attr.Name == "DataRow")
                                {
                                    monitorSignal.Row = Convert.ToInt32(attr.Value);
                                }

                                if(attr.Name == "VarID")
                                {
                                    monitorSignal.ID = Convert.ToInt32(attr.Value);
                                }

                                if(attr.Name == "Type")
                                {
                                    monitorSignal.Type = (MonitorSignalType) Convert.ToInt32(attr.Value);
                                }

                                if(attr.Name == "EditableDesimals")
                                {
                                    monitorSignal.EditableDesimals = Convert.ToByte(attr.Value);
                                }

                                if(attr.Name == "ShowDesimals")
                                {
                                    monitorSignal.VisibleDesimals = Convert.ToByte(attr.Value);
                                }

                                // from trace version:2012-09-25 on
                                // that was the attribute "DataType" which was missing before
                                if(attr.Name == "DataType")
                                {
                                    monitorSignal.DataType = Convert.ToInt32(attr.Value);
                                }
                            }


                            // Child elements can come in any order. A signal with no color element
                            // keeps the default color of the new MonitorSignal.
                            foreach(XmlNode attrChild in mSignal.ChildNodes)
                            {
                                if(attrChild.Name == "color")
                                {
                                    foreach(XmlAttribute attr in attrChild.Attributes)
                                    {
                                        if(attr.Name == "A")
                                        {
                                            appColor.A = Convert.ToByte(attr.Value);
                                        }

                                        if(attr.Name == "R")
                                        {
                                            appColor.R = Convert.ToByte(attr.Value);
                                        }

                                        if(attr.Name == "G")
                                        {
                                            appColor.G = Convert.ToByte(attr.Value);
                                        }

                                        if(attr.Name == "B")
                                        {
                                            appColor.B = Convert.ToByte(attr.Value);
                                        }
                                    }

                                    monitorSignal.Color = appColor;
                                }

                                if(attrChild.Name == "auxiliaryline")
                                {
                                    bool auxiliaryLine;
                                    // Parse failures here do not stop the load: an invalid flag
                                    // becomes false and an invalid position becomes 0.
                                    bool b = bool.TryParse(attrChild.InnerText, out auxiliaryLine);
                                    monitorSignal.AuxiliaryLine = auxiliaryLine;

                                    foreach(XmlAttribute attr in attrChild.Attributes)
                                    {
                                        if(attr.Name == "first")
                                        {
                                            long val;
                                            b = long.TryParse(attr.Value, out val);
                                            monitorSignal.Auxiliary1st = val;
                                        }

                                        if(attr.Name == "second")
                                        {
                                            long val;
                                            b = long.TryParse(attr.Value, out val);
                                            monitorSignal.Auxiliary2nd = val;
                                        }
                                    }
                                }

                                if (attrChild.Name == "Symbol")
                                {
                                    monitorSignal.Symbol = attrChild.InnerText;
                                }

                                if (attrChild.Name == "Name")
                                {
                                    monitorSignal.Name = attrChild.InnerText;
                                }

                                if (attrChild.Name == "Unit")
                                {
                                    monitorSignal.Unit = attrChild.InnerText;
                                }

                                if (attrChild.Name == "DefaultMax")
                                {
                                    monitorSignal.DefaultMaxLimit = Double.Parse(attrChild.InnerText, _nFormat);
                                }

                                if (attrChild.Name == "DefaultMin")
                                {
                                    monitorSignal.DefaultMinLimit = Double.Parse(attrChild.InnerText, _nFormat);
                                }

                                if (attrChild.Name == "UserMin")
                                {
                                    // UserMin and UserMax set both the user limit and the monitor
                                    // limit to the same parsed value.
                                    monitorSignal.MonitorMin = monitorSignal.UserMin = Double.Parse(attrChild.InnerText, _nFormat);
                                }

                                if (attrChild.Name == "UserMax")
                                {
                                    monitorSignal.MonitorMax = monitorSignal.UserMax = Double.Parse(attrChild.InnerText, _nFormat);
                                }

                                if(attrChild.Name == "points")
                                {
                                    var value = attrChild.InnerText;
                                    // Points are stored as "x,y" pairs separated by semicolons.
                                    // Any piece without exactly two parts, such as the empty piece
                                    // after a trailing semicolon, is skipped.
                                    string[] strings = value.Split(char.Parse(";"));

                                    Point? oldPoint = null;

                                    foreach(string str in strings)
                                    {
                                        string[] xy = str.Split(char.Parse(","));

                                        if(xy.Length == 2)
                                        {
                                            // For a discrete draw style, a step point is added
                                            // before each point after the first, carrying the
                                            // previous y to the new x. For example, "0,1;2,3;5,4"
                                            // gives (0,1),(2,1),(2,3),(5,3),(5,4).
                                            if(monitorSignal.IsDiscretStyle(MonitorClient.LineDrawStyle))
                                            {
                                                if(oldPoint != null)
                                                {
                                                    points.Add(new Point(double.Parse(xy[0], _nFormat), oldPoint.Value.Y));
                                                }
                                            }
                                            
                                            Point currentPoint = new Point(double.Parse(xy[0], _nFormat), double.Parse(xy[1], _nFormat));
                                            
                                            points.Add(currentPoint);
                                            oldPoint = currentPoint;
                                        }
                                    }
                                }
                            }

                            // When loading into an existing group, a signal that matches one
                            // already there by IsSameSignal is replaced by that existing object.
                            // Only its ParentDrive is updated, and the parsed color, limits and
                            // other values are dropped.
                            if (insertIntoSignalGroup != null) // open from monitor page
                            {
                                var loadedSignal = monitorSignal;
                                var monitorSignalFind = insertIntoSignalGroup.MonitorSignals.FirstOrDefault(s => loadedSignal.IsSameSignal(s));
                                if (monitorSignalFind != null)
                                {
                                    // A signal with the same properties already exists
                                    monitorSignalFind.ParentDrive = monitorSignal.ParentDrive;
                                    monitorSignal = monitorSignalFind;
                                }
                            }

                            // The signal is added before its line is built, because
                            // BuildLineForDataPointIndex uses monitorSignal.Line. The parsed
                            // points are used even when an existing signal was reused.
                            MonitorClient.AddSignal(monitorSignal);

                            if(setBufferSize)
                            {
                                // this is a magic number I got from tests
                                long newBufferSize = ((long)points.Count * monitorSignalsCount
                                    * (long)650) + 2000000;

                                MonitorClient.MonitorControl.MaxDataBuffer = newBufferSize;

                                setBufferSize = false;
                            }

                            MonitorClient.MonitorControl.BuildLineForDataPointIndex(monitorSignal.Line, points);
                            
                        }
                    }
                }

                // Autoscroll is turned off so the stored view is not moved, and the origin is set
                // after the scrollbar.
                MonitorClient.MonitorControl.EnableAutoscroll = false;

                MonitorClient.MonitorControl.XAxis.ScrollbarPositionValue = valScrollbarPos;
                // The origin equals the scroll position plus the range width. For example,
                // scrollbar_pos 120.5 with X_axis_range_time 60 gives an origin of 180.5.
                MonitorClient.MonitorControl.XAxis.OriginPosition = valScrollbarPos + valXAxisWidth;
            }
            catch(Exception)
            {
                // Any parse or apply error gives false, leaving the partly applied state as it is.
                return false;
            }

            return true;
        }
    }
}
