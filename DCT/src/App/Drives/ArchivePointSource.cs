/*
 * Loads a recorded monitoring archive into memory and then serves its signal points to a chart by
 * time window. LoadArchive first tries to load the path as XML. If that works, the file itself is
 * the monitoring stream. If not, the file is opened as a container through DCTFileProvider, and
 * its monitoring part, if any, becomes a memory stream. Target info read from that stream is
 * checked against the allowed devices and copied into the shared device descriptor. The same
 * stream is then rewound and parsed as XML into general chart settings, breakpoints and signals
 * with their points. The points are stored in _signals, which GetPoints reads and ReleaseData
 * clears, so LoadArchive must run first; _device must also be set before markers and signals are
 * parsed, because both copy it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Xml;
using GalbeVan;
using FileHandler.Archive;
using FileHandler.DCTArchiveFile;
using FileHandler.DCTArchiveFile.DTO;
using Utils.Adapter.GUI.Trending.Base;
using Utils.Adapter.GUI.Trending.Base.Renderer;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;
using Utils.Core.IO.Monitoring.Enums;
using VFC.CommUtils;

namespace App.Drives
{
    /// <summary>
    /// Holds the all DCT data (devices and signals)
    /// </summary>
    public class ArchivePointSource : PointDatasourceBase
    {
        /// <summary>
        /// *.dct file path
        /// </summary>
        private readonly string _path;

        /// <summary>
        /// Culture format used for every floating-point parse of the XML content. It is passed
        /// explicitly to each parse, so the thread culture does not affect the results; its decimal
        /// separator is set in the constructor.
        /// </summary>
        private readonly NumberFormatInfo _numberFormatInfo;
        /// <summary>
        /// Logger handed to both archive providers and used for the single error message written
        /// when loading fails.
        /// </summary>
        private readonly MessageLogger _log;
        /// <summary>
        /// Chart settings read from the DCT/General node; null until LoadArchive reaches that node.
        /// </summary>
        private ChartGeneralInfo _generalContent;
        /// <summary>
        /// Points per signal, keyed by the signal record instance. An entry is created for each
        /// Symbols child before its Point text is parsed, and TryToAddSignal only appends to keys
        /// that already exist. ReleaseData sets it to null.
        /// </summary>
        private Dictionary<Signal, IList<IPointRecord>> _signals;
        /// <summary>
        /// Device descriptor for the loaded file; every marker and signal record stores this
        /// reference, so it is assigned before either is parsed.
        /// </summary>
        private DeviceDescriptor _device;
        /// <summary>
        /// Largest point tick seen so far, stored as the X value times 1000; MaxTick is based on
        /// it. For example, points at X 2.5 and 4.25 leave 4250.
        /// </summary>
        private long _downloadTo;
        /// <summary>
        /// Text returned by Description; it is set to the file path.
        /// </summary>
        private string _description;


        /// <summary>
        /// Initializes a new instance of the <see cref="ArchivePointSource"/> class.
        /// </summary>
        /// <param name="path"><see cref="string"/> path to file to load</param>
        /// <param name="model"><see cref="ColorPalette"/> model</param>
        public ArchivePointSource(string path, ColorPalette model)
            : base(model)
        {
            _path = path;
            IsVisible = true;
            _description = path;
            _signals = new Dictionary<Signal, IList<IPointRecord>>();
            // The culture's NumberFormatInfo is read-only, so it is cloned before its separator is
            // changed; assigning to the original would throw.
            _numberFormatInfo = (NumberFormatInfo)CultureInfo.InstalledUICulture.NumberFormat.Clone();
            // The separator is produced by DCT.Converting.Comma.Replace from a fixed character
            // code. Every double parse in this class uses the result.
            _numberFormatInfo.NumberDecimalSeparator =
                DCT.Converting.Comma.Replace(Convert.ToChar(0x92).ToString(), ",");
            _log = new MessageLogger();
        }


        /// <summary>
        /// Flag to know if there is any error
        /// </summary>
        public bool ErrorReported { get; set; }

        /// <summary>
        /// Loads file and parse it from *.dct to suitable data
        /// </summary>
        /// <returns>True if operation succeeded</returns>
        public bool LoadArchive()
        {
            // Shared by both branches and disposed in finally. It stays null for a container
            // without a monitoring part, which skips all XML parsing below.
            Stream stream = null;
            try
            {
                // Reset so that a device mismatch reported by an earlier load does not carry over
                // to this one.
                ErrorReported = false;
                // Lowered in finally, so it drops on every exit path, including the early returns.
                IsBusy = true;
                // A file that loads as XML is taken to be the plain format; any other file is
                // treated as a container. The plain file is parsed twice: once here and once in
                // LoadMonitoringXml.
                var isAStandardDctFile = IsXmlFile(_path);
                if (isAStandardDctFile)
                {
                    try
                    {
                        // The plain format has no protocol block, so this descriptor gets its
                        // identification only from the target info.
                        _device = new DeviceDescriptor();
                        stream = new FileStream(_path, FileMode.Open, FileAccess.Read);
                        TargetInfo testInfo;
                        // A false result means a device mismatch, and LoadArchive then returns
                        // false before the device is registered. An exception, such as missing
                        // target info, is swallowed by the catch below, and loading continues with
                        // the descriptor as it is.
                        if (!TryParseTargetInfoFromTestDevice(stream, out testInfo))
                        {
                            return false;
                        }

                        FillDctDeviceFromTestDevicesInfo(testInfo, _device);
                    }
                    catch (Exception)
                    {
                        //May be not a testDevice
                    }
                }
                else
                {
                    // Container path: the provider opens the file through the zip archive
                    // provider, and the returned object carries protocol info and, optionally, the
                    // monitoring XML bytes.
                    var provider = new DCTFileProvider(new ZipArchiveProvider(_log), _log);
                    DCTFileVersion0 file = provider.OpenFile(_path);
                    // Protocol identification is filled first; the target info below adds to the
                    // same descriptor.
                    _device = FillDctDeviceFromProtocol(file);
                    if (file.MonitoringFile != null)
                    {
                        // The monitoring bytes are read twice: once for target info and once,
                        // after the rewind, as XML.
                        stream = new MemoryStream(file.MonitoringFile.Content);
                    }

                    // With no monitoring file, the stream is null. The call below then throws
                    // before it can return, and the catch lets the load finish with protocol data
                    // only.
                    try
                    {
                        TargetInfo info;
                        // As in the plain branch, a device mismatch ends the load with false.
                        if (!TryParseTargetInfoFromTestDevice(stream, out info))
                        {
                            return false;
                        }

                        FillDctDeviceFromTestDevicesInfo(info, _device);
                    }
                    catch (Exception)
                    {
                        //May be not a testDevice
                    }
                }

                // The device is registered with the base source list even when no monitoring XML
                // follows.
                _devices.Add(_device);
                if (stream != null)
                {
                    // A null result means the XML did not parse. The load then reports failure
                    // without writing a log entry.
                    var xmlDct = LoadMonitoringXml(stream);
                    if (xmlDct == null)
                    {
                        return false;
                    }

                    // The next line reads StartTime from the result, so a file without DCT/General
                    // ends in the outer catch and the load returns false.
                    _generalContent = LoadGeneralInfo(xmlDct.SelectSingleNode("DCT/General"));
                    _device.DeviceMonitoringStartTime = TimeConverter.DataSourceTimeFromTime(_generalContent.StartTime);
                    var devMarkersNode = xmlDct.SelectSingleNode("DCT/DeviceMarker");
                    // Device markers and user markers go into the same base breakpoint list; only
                    // their kind tells them apart.
                    var devMarkers = LoadMarkers(devMarkersNode, BreakPointKind.DeviceMarkerCode);
                    devMarkers.ForEach(e => _breakPoints.Add(e));
                    devMarkers = LoadMarkers(xmlDct.SelectSingleNode("DCT/UserMarker"), BreakPointKind.UserMarker);
                    devMarkers.ForEach(e => _breakPoints.Add(e));
                    // Parsing the symbols also fills _signals with points and raises _downloadTo
                    // as side effects.
                    var devSignals = LoadDeviceSignalsInfo(xmlDct.SelectSingleNode("DCT/Symbols"));
                    devSignals.ForEach(d => AddSignal(d));
                }
            }
            catch (Exception ex)
            {
                // Any exception while parsing ends here, including format errors from Convert or
                // double.Parse in signal setup. Breakpoints and signals added before the failure
                // remain in the base lists.
                _log.Error(string.Format("Error processing DCT file: '{0}'", ex.Message));
                return false;
            }
            finally
            {
                IsBusy = false;
                if (stream != null)
                {
                    // Disposes whichever stream was opened, a FileStream or a MemoryStream.
                    stream.Dispose();
                }
            }

            return true;
        }

        /// <summary>
        /// Gets points in a given time range for a given <see cref="Signal"/>
        /// </summary>
        /// <param name="signal">Signal to get points for</param>
        /// <param name="from">Start tick from which to get points</param>
        /// <param name="to">End tick to which to get points</param>
        /// <param name="callback">Callback to invoke once all points are retrieved</param>
        public override void GetPoints(Signal signal, double from, double to, SignalPointsReadEvent callback)
        {
            // The request is answered synchronously; the callback runs before IsBusy is lowered
            // again.
            IsBusy = true;
            if (_signals.ContainsKey(signal))
            {
                // from and to are in seconds, while stored ticks are X values times 1000, hence
                // the scaling. For example, from 1.5 and to 2 selects ticks 1500 through 2000,
                // both ends included. ToList makes a copy, so the stored list is not touched.
                callback(this, signal, _signals[signal].ToList().FindAll(e => e.Tick >= from * 1000 && e.Tick <= to * 1000));
            }
            else
            {
                // A signal this source does not hold gets a null list, not an empty one.
                callback(this, signal, null);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Gets description (file path)
        /// </summary>
        public override string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets Tick unit in which points are aggregated
        /// </summary>
        public override TickUnit PointTickUnit
        {
            get { return TickUnit.CYCLE; }
        }

        /// <summary>
        /// Gets <see cref="PointDataSourceType"/>
        /// </summary>
        public override PointDataSourceType Type
        {
            get { return PointDataSourceType.DCT; }
        }

        /// <summary>
        /// Maximal tick the data source can provide data for (in seconds)
        /// </summary>
        public override double MaxTick
        {
            // Converts _downloadTo from cycle ticks to seconds with the shared utility; it gives
            // the value for tick 0 until a point has been loaded.
            get { return DataSourceUtils.FromTickToSeconds(PointTickUnit, _downloadTo); }
        }

        /// <summary>
        /// Minimal tick the data source can provide data for (in seconds)
        /// </summary>
        public override double MinTick
        {
            // The range starts at zero whatever the first point's tick is.
            get { return 0; }
        }

        /// <summary>
        /// Gets general info
        /// </summary>
        public ChartGeneralInfo General
        {
            get
            {
                // Null until a load has read a DCT/General node.
                return _generalContent;
            }
        }

        /// <summary>
        /// Cleanup work
        /// </summary>
        public void ReleaseData()
        {
            // After this call the source holds no points and no device. GetPoints uses _signals
            // directly, so it must not be called afterwards.
            if (_signals != null)
            {
                _signals.Clear();
            }

            _signals = null;
            _device = null;
            // Hands the remaining cleanup to the base data source.
            base.Dispose();
        }

        /// <summary>
        /// Creating device descriptor from protocol
        /// </summary>
        private DeviceDescriptor FillDctDeviceFromProtocol(DCTFileVersion0 fileVersion0)
        {
            // Version-0 files, and files whose drive info gives no map, get this empty descriptor.
            var dctDevice = new DeviceDescriptor();
            // Only the version-2 file type carries drive info.
            if (fileVersion0 is DCTFileVersion2)
            {
                // Maps info type codes to values. A duplicate code makes Dictionary.Add throw,
                // which ends in LoadArchive's outer catch.
                var infos = GetDeviceInfo(((DCTFileVersion2)fileVersion0).DriveInfo);
                if (infos == null)
                {
                    return dctDevice;
                }

                dctDevice.Identification = infos;
                // The device name is taken only if the protocol has a DeviceName entry; otherwise
                // it is left for the target info to supply.
                if (infos.ContainsKey((uint)DcRfInfoType.DeviceName))
                {
                    dctDevice.DeviceName = infos[(uint)DcRfInfoType.DeviceName];
                }
            }

            return dctDevice;
        }

        /// <summary>
        /// Loads DCT xml
        /// </summary>
        /// <param name="stream">Stream to read from</param>
        /// <returns>XmlDocument</returns>
        private XmlDocument LoadMonitoringXml(Stream stream)
        {
            var dctXml = new XmlDocument();
            // No resolver is set, so external resources referenced by the document are not fetched
            // while loading.
            dctXml.XmlResolver = null;
            try
            {
                // Any parse failure becomes a null result instead of an exception.
                dctXml.Load(stream);
            }
            catch (Exception)
            {
                return null;
            }

            return dctXml;
        }

        /// <summary>
        /// Loads general information
        /// </summary>
        /// <param name="node">XmlNode to read from</param>
        /// <returns>ChartGeneralInfo</returns>
        private ChartGeneralInfo LoadGeneralInfo(XmlNode node)
        {
            // Each field keeps its default when its node is missing, blank or unparsable.
            var content = new ChartGeneralInfoData();
            if (node == null)
            {
                return null;
            }

            var nSampleRate = node.SelectSingleNode("SampleRate");
            uint sr;
            if (nSampleRate != null)
            {
                if (!string.IsNullOrEmpty(nSampleRate.InnerText.Trim()))
                {
                    // The sample rate is parsed with the thread culture's integer rules, not the
                    // custom format.
                    if (uint.TryParse(nSampleRate.InnerText.Trim(), out sr))
                    {
                        content.SampleRate = sr;
                    }
                }
            }

            var nStartTime = node.SelectSingleNode("StartTime");
            if (nStartTime != null)
            {
                if (!string.IsNullOrEmpty(nStartTime.InnerText.Trim()))
                {
                    DateTime time;
                    // The start time is parsed with the thread culture's date rules and stored in
                    // data-source time form.
                    if (DateTime.TryParse(nStartTime.InnerText.Trim(), out time))
                    {
                        content.StartTime = TimeConverter.FromTimeToDataSourceDateTime(time);
                    }
                }
            }

            var nMinYValue = node.SelectSingleNode("MinYValue");
            if (nMinYValue != null)
            {
                if (!string.IsNullOrEmpty(nMinYValue.InnerText.Trim()))
                {
                    double result;
                    // The Y bounds use the custom decimal separator from the constructor.
                    if (double.TryParse(nMinYValue.InnerText.Trim(), NumberStyles.Float, _numberFormatInfo, out result))
                    {
                        content.CommonYMin = result;
                    }
                }
            }

            var nMaxYValue = node.SelectSingleNode("MaxYValue");
            if (nMaxYValue != null)
            {
                if (!string.IsNullOrEmpty(nMaxYValue.InnerText.Trim()))
                {
                    double result;
                    if (double.TryParse(nMaxYValue.InnerText.Trim(), NumberStyles.Float, _numberFormatInfo, out result))
                    {
                        content.CommonYMax = result;
                    }
                }
            }

            var nWidthX = node.SelectSingleNode("WidthX");
            ulong widthX;
            if (nWidthX != null)
            {
                if (!string.IsNullOrEmpty(nWidthX.InnerText.Trim()))
                {
                    // With NumberStyles.Float, a width such as 100.00 (written with the custom
                    // separator) is accepted. A negative value or one with a nonzero fraction
                    // fails and leaves the width unset.
                    if (ulong.TryParse(nWidthX.InnerText.Trim(), NumberStyles.Float, _numberFormatInfo, out widthX))
                    {
                        content.XAxisWidthTick = widthX;
                    }
                }
            }

            var nScrollPosition = node.SelectSingleNode("ScrollPosition");
            double scrollPosition;
            if (nScrollPosition != null)
            {
                if (!string.IsNullOrEmpty(nScrollPosition.InnerText.Trim()))
                {
                    if (double.TryParse(nScrollPosition.InnerText.Trim(), NumberStyles.Float, _numberFormatInfo, out scrollPosition))
                    {
                        // Parsed as a double and then truncated toward zero; for example, 12.9
                        // becomes tick 12.
                        content.ScrollPositionTick = (long)scrollPosition;
                    }
                }
            }

            var nRulerParameter = node.SelectSingleNode("RulerParameter");
            if (nRulerParameter == null)
            {
                return content;
            }

            // A RulerParameter node with no children leaves every ruler at its default.
            if (nRulerParameter.FirstChild == null)
            {
                return content;
            }

            foreach (XmlNode child in nRulerParameter.ChildNodes)
            {
                if (child == null)
                {
                    continue;
                }

                // Attributes is null only for non-element nodes such as text or comments, which
                // are skipped here.
                if (child.Attributes == null)
                {
                    continue;
                }

                // An element missing Type or Value makes the indexer return null. The Value access
                // then throws, and the load ends in LoadArchive's catch.
                var sPrefix = child.Attributes["Type"].Value;
                if (string.IsNullOrEmpty(sPrefix))
                {
                    continue;
                }

                double value;
                if (!double.TryParse(child.Attributes["Value"].Value, NumberStyles.Float, _numberFormatInfo, out value))
                {
                    continue;
                }

                // Unknown Type names are ignored. Left and right rulers are X positions truncated
                // to long ticks; top and bottom are Y values kept as doubles.
                switch (sPrefix)
                {
                    case "LeftRulePos":
                        content.LeftRulerPosTick = (long)value;
                        break;
                    case "RightRulePos":
                        content.RightRulerPosTick = (long)value;
                        break;
                    case "TopRulePos":
                        content.TopRulePosValue = value;
                        break;
                    case "BottomRulePos":
                        content.BottomRulePosValue = value;
                        break;
                }
            }

            return content;
        }

        /// <summary>
        /// Loads markers
        /// </summary>
        /// <param name="parentNode">XmlNode to read from</param>
        /// <param name="markerType"><see cref="BreakPointKind"/> type of markers</param>
        /// <returns>List of <see cref="BreakPoint"/></returns>
        private List<BreakPoint> LoadMarkers(XmlNode parentNode, BreakPointKind markerType)
        {
            // Returns an empty list, never null, when the node is missing or has no children.
            var markers = new List<BreakPoint>();
            if (parentNode == null)
            {
                return markers;
            }

            if (parentNode.FirstChild == null)
            {
                return markers;
            }

            foreach (XmlNode child in parentNode.ChildNodes)
            {
                if (child == null)
                {
                    continue;
                }

                if (child.Attributes == null)
                {
                    continue;
                }

                // Elements need both the Time and the RealTime attribute; an element missing
                // either is dropped without notice.
                if (child.Attributes["Time"] == null)
                {
                    continue;
                }

                if (child.Attributes["RealTime"] == null)
                {
                    continue;
                }

                double timeTick = 0;
                DateTime realTime = new DateTime();
                foreach (XmlAttribute attr in child.Attributes)
                {
                    switch (attr.Name)
                    {
                        case "Time":
                            {
                                double res;
                                // This continue moves on to the next attribute, not the next
                                // marker. An unparsable Time therefore leaves timeTick at 0, and
                                // the marker is still created at tick 0.
                                if (!double.TryParse(attr.Value, NumberStyles.Float, _numberFormatInfo, out res))
                                {
                                    continue;
                                }

                                timeTick = res;
                            }

                            break;
                        case "RealTime":
                            {
                                DateTime res;
                                // An unparsable RealTime leaves the default DateTime, which is
                                // then converted like any other value.
                                if (DateTime.TryParse(attr.Value, out res))
                                {
                                    realTime = res;
                                }
                            }

                            break;
                    }
                }

                // Ticks use the same times-1000 scale as points; for example, Time 2.5 gives tick
                // 2500. The description is the element's full inner text.
                var marker = new EventRecord
                    {
                        Device = _device,
                        Tick = (long)(timeTick * 1000),
                        Type = markerType,
                        RealTime = TimeConverter.FromTimeToDataSourceDateTime(realTime),
                        Description = child.InnerText
                    };
                markers.Add(marker);
            }

            return markers;
        }

        /// <summary>
        /// Loads device signals
        /// </summary>
        /// <param name="parentNode">XmlNode to read from</param>
        /// <returns>List of <see cref="Signal"/></returns>
        private List<Signal> LoadDeviceSignalsInfo(XmlNode parentNode)
        {
            var devSymbols = new List<Signal>();
            if (parentNode == null)
            {
                return devSymbols;
            }

            if (parentNode.FirstChild == null)
            {
                return devSymbols;
            }

            foreach (XmlNode signalNode in parentNode.ChildNodes)
            {
                // Each child gets a new record, which is registered in _signals with an empty list
                // before setup, so Point children can add to it.
                var dcDevSig = new SignalRecord { Device = _device };
                _signals.Add(dcDevSig, new List<IPointRecord>());
                // Attributes are applied first, then child elements; both write into the same
                // record.
                SetupDeviceSymbolInfoAttributes(dcDevSig, signalNode.Attributes);
                SetupDeviceSymbolInfoFromXmlNodes(dcDevSig, signalNode.ChildNodes);
                devSymbols.Add(dcDevSig);
            }

            return devSymbols;
        }

        /// <summary>
        /// Setups signal attributes
        /// </summary>
        /// <param name="devSymInfo"><see cref="SignalRecord"/>info to setup</param>
        /// <param name="attributeCollection"><see cref="XmlAttributeCollection"/> collection of attributes</param>
        private void SetupDeviceSymbolInfoAttributes(SignalRecord devSymInfo, XmlAttributeCollection attributeCollection)
        {
            // Numeric attributes go through Convert, which throws on non-numeric text and aborts
            // the whole load. Unknown attribute names are ignored.
            foreach (XmlAttribute currentAttr in attributeCollection)
            {
                switch (currentAttr.Name)
                {
                    case "Address":
                        // The Address attribute is stored as VariableModule.
                        devSymInfo.VariableModule = Convert.ToUInt32(currentAttr.Value);
                        break;
                    case "Table":
                        devSymInfo.VariableTable = Convert.ToUInt32(currentAttr.Value);
                        break;
                    case "Row":
                        devSymInfo.VariableRow = Convert.ToUInt32(currentAttr.Value);
                        break;
                    case "ID":
                        devSymInfo.VariableID = Convert.ToUInt32(currentAttr.Value);
                        break;
                    case "Type":
                        // The integer code is cast to SignalType without validation, so codes
                        // outside the enum are kept as they are.
                        devSymInfo.Type = (SignalType)Convert.ToInt32(currentAttr.Value);
                        break;
                    case "Decimals":
                        devSymInfo.Decimals = Convert.ToUInt32(currentAttr.Value);
                        break;
                    case "DataType":
                        devSymInfo.DataType = Convert.ToUInt32(currentAttr.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Setups signal from xml nodes
        /// </summary>
        /// <param name="devSymInfo"><see cref="SignalRecord"/>info to setup</param>
        /// <param name="childNodes"><see cref="XmlNodeList"/> nodes to read from</param>
        private void SetupDeviceSymbolInfoFromXmlNodes(SignalRecord devSymInfo, XmlNodeList childNodes)
        {
            // Elements are handled in document order. A repeated scalar element overwrites the
            // earlier one, while each Point element adds more points.
            foreach (XmlNode childNode in childNodes)
            {
                switch (childNode.Name)
                {
                    case "Flags":
                        SetupColorFromAttributes(devSymInfo, childNode.Attributes);
                        break;
                    case "Visible":
                        HandleVisibleAttributeFromXmlAttributes(devSymInfo, childNode.InnerText, childNode.Attributes);
                        break;
                    case "Symbol":
                        devSymInfo.Symbol = childNode.InnerText;
                        break;
                    case "Name":
                        devSymInfo.Name = childNode.InnerText;
                        break;
                    case "Unit":
                        devSymInfo.Unit = childNode.InnerText;
                        break;
                    case "Max":
                        // The limits use the custom separator; double.Parse throws on bad text,
                        // which ends the load.
                        devSymInfo.Max = double.Parse(childNode.InnerText, _numberFormatInfo);
                        break;
                    case "Min":
                        devSymInfo.Min = double.Parse(childNode.InnerText, _numberFormatInfo);
                        break;
                    case "MonitorMin":
                        devSymInfo.MonitorMin = double.Parse(childNode.InnerText, _numberFormatInfo);
                        break;
                    case "MonitorMax":
                        devSymInfo.MonitorMax = double.Parse(childNode.InnerText, _numberFormatInfo);
                        break;
                    case "Point":
                        // The point text is trimmed before it is split, so surrounding whitespace
                        // does not produce an empty first group.
                        HandlePointChildNode(devSymInfo, childNode.InnerText.Trim());
                        break;
                }
            }
        }

        /// <summary>
        /// Setups color for <see cref="SignalRecord"/> from attributes
        /// </summary>
        /// <param name="devSymInfo"><see cref="SignalRecord"/>info to setup</param>
        /// <param name="attributeCollection"><see cref="XmlAttributeCollection"/> collection of attributes</param>
        private void SetupColorFromAttributes(SignalRecord devSymInfo, XmlAttributeCollection attributeCollection)
        {
            // Channels the element does not give stay 0, so a Flags element without A yields alpha
            // 0.
            var targetColor = new Color();
            foreach (XmlAttribute attrChild in attributeCollection)
            {
                switch (attrChild.Name)
                {
                    case "A":
                        targetColor.A = Convert.ToByte(attrChild.Value);
                        break;
                    case "R":
                        targetColor.R = Convert.ToByte(attrChild.Value);
                        break;
                    case "G":
                        targetColor.G = Convert.ToByte(attrChild.Value);
                        break;
                    case "B":
                        targetColor.B = Convert.ToByte(attrChild.Value);
                        break;
                }
            }

            // The bytes are packed in B, G, R, A order, which on a little-endian machine gives
            // 0xAARRGGBB. For example, A=255, R=16, G=32, B=48 becomes 0xFF102030.
            devSymInfo.Color = BitConverter.ToInt32(new[] { targetColor.B, targetColor.G, targetColor.R, targetColor.A }, 0);
        }

        /// <summary>
        /// Handles visible attribute from attributes
        /// </summary>
        /// <param name="devSymInfo"><see cref="SignalRecord"/>info to setup</param>
        /// <param name="innerText">Inner text of attribute</param>
        /// <param name="attributeCollection"><see cref="XmlAttributeCollection"/> collection of attributes</param>
        private void HandleVisibleAttributeFromXmlAttributes(SignalRecord devSymInfo, string innerText, XmlAttributeCollection attributeCollection)
        {
            var result = false;
            // bool.TryParse accepts only true or false, ignoring case and surrounding whitespace;
            // any other text gives false.
            bool.TryParse(innerText, out result);

            devSymInfo.AuxLinesVisible = result;
            foreach (XmlAttribute attrChild in attributeCollection)
            {
                switch (attrChild.Name)
                {
                    case "LinesPosition1":
                        long res1 = 0;
                        // A value that does not parse sets the position to 0, because TryParse
                        // writes 0 to its out value on failure.
                        bool par = long.TryParse(attrChild.Value, out res1);
                        devSymInfo.AuxLineFirstPosition = res1;
                        break;
                    case "LinesPosition2":
                        long res2 = 0;
                        bool par2 = long.TryParse(attrChild.Value, out res2);
                        devSymInfo.AuxLineSecondPosition = res2;
                        break;
                }
            }
        }

        /// <summary>
        /// Handles points children from signal
        /// </summary>
        /// <param name="devSymInfo"><see cref="SignalRecord"/>info to setup</param>
        /// <param name="val">String value to add</param>
        private void HandlePointChildNode(SignalRecord devSymInfo, string val)
        {
            if (string.IsNullOrEmpty(val))
            {
                return;
            }

            var points = val;
            // Points are separated by '|' and fields by ';'. Only groups with exactly five fields
            // are kept; field 2 is X and field 3 is Y. For example, "a;b;1.5;42;c|x;y" yields the
            // single point (1.5, 42).
            var nodes = points.Split(char.Parse("|"));
            var parsedNodes = from n in nodes select n.Split(char.Parse(";")) into children where children.Length == 5 select children;
            foreach (string[] child in parsedNodes)
            {
                // double.Parse uses the custom separator and throws on bad text, which aborts the
                // load.
                TryToAddSignal(devSymInfo, new System.Windows.Point(double.Parse(child[2], _numberFormatInfo), double.Parse(child[3], _numberFormatInfo)));
            }
        }

        /// <summary>
        /// Builds a map from info type code to value and never returns null; a repeated type code
        /// makes Add throw.
        /// </summary>
        private Dictionary<uint, string> GetDeviceInfo(FileHandler.DCTArchiveFile.DTO.DriveInfo infos)
        {
            var infodDictionay = new Dictionary<uint, string>();
            foreach (DriveInfoObject info in infos.Infos)
            {
                infodDictionay.Add((uint)info.Type, info.Value);
            }

            return infodDictionay;
        }

        /// <summary>
        /// Adds signal from devSymInfo
        /// </summary>
        /// <param name="devSymInfo"><see cref="Signal"/>info</param>
        /// <param name="point">Values (xy point)</param>
        private void TryToAddSignal(Signal devSymInfo, System.Windows.Point point)
        {
            // Points for a record not registered in _signals are ignored.
            if (!_signals.ContainsKey(devSymInfo))
            {
                return;
            }

            // X is scaled by 1000 and truncated; for example, 1.2345 becomes tick 1234.
            var dataPoint = new PointRecord((long)(point.X * 1000), point.Y, devSymInfo);
            // Keeps _downloadTo at the largest tick so that MaxTick covers every point loaded.
            if ((long)(point.X * 1000) > _downloadTo)
            {
                _downloadTo = (long)(point.X * 1000);
            }

            _signals[devSymInfo].Add(dataPoint);
        }

        /// <summary>
        /// Check if file is standard dtc file
        /// </summary>
        /// <param name="path">path to file</param>
        public bool IsXmlFile(string path)
        {
            // Loads the whole file only to test it; any exception, including a missing file,
            // counts as not XML.
            try
            {
                var doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(path);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool TryParseTargetInfoFromTestDevice(Stream inputStream, out TargetInfo outInfo)
        {
            // Parses target info and then rewinds the stream, so the same stream can be loaded as
            // XML afterwards. This needs a seekable stream, and both the file and memory streams
            // used here are seekable.
            var res = new DefaultTargetReader();
            outInfo = res.ParseFromStream(inputStream);
            inputStream.Position = 0;
            if (null == outInfo)
            {
                // A null result is turned into an exception, which both callers catch and treat as
                // no target info.
                throw new Exception(TextHelper.PrefixText("TestDevice_Invalid"));
            }

            // The allowed-device check is skipped when the IgnoreBrand option is set.
            if (!AppHost.Options.AppOptions.IgnoreBrand)
            {
                // A device that is not allowed is reported as an information-level status message.
                // ErrorReported is set and false is returned, which makes LoadArchive fail.
                if (!DeviceScan.DeviceList.IsDeviceAllowed(outInfo.DriveModelType, outInfo.Brand, outInfo.MCode, (int)outInfo.DeviceType))
                {
                    Logger2.ReportError(new StatusMessage(TextHelper.PrefixText("TestDeviceDeviceMismatch"),
                            StatusMessage.ErrorSeverity.Information));
                    ErrorReported = true;
                    return false;
                }
            }

            return true;
        }

        private void FillDctDeviceFromTestDevicesInfo(TargetInfo info, DeviceDescriptor fileDevice)
        {
            // A null info leaves the descriptor unchanged.
            if (null == info)
            {
                return;
            }

            // Each value is recorded under its info type code; non-string fields are converted
            // with ToString.
            fileDevice.AddIdentification(info.Brand, (uint)DcRfInfoType.Brand);
            fileDevice.AddIdentification(info.DriveName, (uint)DcRfInfoType.DeviceName);
            fileDevice.AddIdentification(info.DriveType, (uint)DcRfInfoType.DriveType);
            fileDevice.AddIdentification(info.MCode, (uint)DcRfInfoType.MCode);
            fileDevice.AddIdentification(info.SerialNumber, (uint)DcRfInfoType.SerialNumber);
            fileDevice.AddIdentification(info.CustomerCode.ToString(), (uint)DcRfInfoType.CustomerCode);
            fileDevice.AddIdentification(info.DescriptionNumber.ToString(), (uint)DcRfInfoType.DescriptionNumber);
            fileDevice.AddIdentification(info.DeviceType.ToString(), (uint)DcRfInfoType.DeviceType);
            fileDevice.AddIdentification(info.DriveModelType.ToString(), (uint)DcRfInfoType.DeviceType);
            fileDevice.AddIdentification(info.MCAVersionInfos.ToString(), (uint)DcRfInfoType.MCAVersion);
            fileDevice.AddIdentification(info.SegmentLabel.ToString(), (uint)DcRfInfoType.SegmentLabel);

            // The drive name replaces any name taken from the protocol, but only when it is not
            // empty.
            if (!string.IsNullOrEmpty(info.DriveName))
            {
                fileDevice.DeviceName = info.DriveName;
            }
        }
    }
}
