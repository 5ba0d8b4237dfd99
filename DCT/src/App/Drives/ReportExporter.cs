/*
 * Builds a plain-text, comma-separated export of trend data plus a helper for picking an unused
 * file name and another for saving a rendered element as PNG. WriteReport drives the report: it
 * resets the static sOutput buffer, writes header, ruler and break point sections, then fills the
 * static sRes time table from every signal via the range overload of LoadTrendingDataSourceRecord.
 * For each device it then writes attribute rows, a column header and the device's time rows read
 * from sRes. sRes must therefore be filled before the per-device overload runs, and both overloads
 * plus the Append helpers share state through the static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MultiMonitor.Overlay;
using MultiMonitor.VM;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;
using Utils.Core.IO.Monitoring.Enums;
using ISignal = Callbacks.SignalContext;
using Callbacks;
using TimeConverter = App.UnixTime.UnixTimeConverter;

namespace App.Drives
{
    public class ReportExporter
    {
        /// <summary>
        /// Report text being built; WriteReport replaces it on each call and the private helpers
        /// append to it.
        /// </summary>
        static System.Text.StringBuilder sOutput;
        /// <summary>
        /// Maps a time in seconds to the values read at that time, at most one per signal; filled
        /// once per report and then read per device.
        /// </summary>
        static IDictionary<double, IList<KeyValuePair<ISignal, Double>>> sRes;
        /// <summary>
        /// Set by the GetPoints callback when a signal's points have been handled; the loader polls
        /// it to wait for each signal in turn.
        /// </summary>
        static bool sDataLoaded;

        /// <summary>
        /// Returns "baseName [id].extension" inside folder for the first id whose file does not yet
        /// exist; for baseName "report", extension "txt" and a starting id n, it tries "report
        /// [n].txt", then the next id, and so on.
        /// </summary>
        public static String NextAvailablePath(String folder, String baseName, String extension)
        {
            int id = ConstantPool.ReadInt32(1916);

            do
            {
                var total = (string)(baseName + String.Format(@" [{0}]", id) + (@".") + extension);
                String path = Path.Combine(folder, total);
                // The id is advanced before the existence check, so the returned path already used
                // the previous id value.
                id += ConstantPool.ReadInt32(1920);

                // The loop has no other exit, so it keeps trying ids until one is free.
                if (!File.Exists(path))
                {
                    return path;
                }
            } while (true);
        }

        /// <summary>
        /// Renders the element's current visual into a bitmap and writes it as a single-frame PNG,
        /// creating or overwriting fileName.
        /// </summary>
        public static void SaveVisualToPng(System.Windows.UIElement element, string fileName)
        {
            System.Windows.Size size = element.RenderSize;
            // Uses the element's layout size truncated to whole pixels at 96 DPI, so one
            // device-independent unit maps to one pixel.
            RenderTargetBitmap d = new RenderTargetBitmap((int)size.Width, (int)element.RenderSize.Height, 96, 96, PixelFormats.Default);
            d.Render(element);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            using (FileStream stream = new FileStream(fileName, FileMode.Create))
            {
                encoder.Frames.Add(BitmapFrame.Create(d));
                encoder.Save(stream);
                stream.Close();
            }
        }

        /// <summary>
        /// Writes the complete report to outputPath in a fixed section order; startTime and endTime
        /// bound the trend points read, while the printed start and end times come from the rulers.
        /// </summary>
        public static void WriteReport(String outputPath, PointDataSourceCollection dataSources, System.Collections.Generic.Dictionary<RulerType, Ruler> rulers, IList<BreakPointVm> breakPoints, String circuitName, String screenName, double startTime, double endTime)
        {
            // A fresh buffer per call, so text from a previous report never carries over.
            sOutput = new System.Text.StringBuilder();
            sOutput.AppendLine(@"DC Tool version:	1.1.21");
            sOutput.AppendLine(StringPool.ReadString(8012));
            sOutput.AppendLine(StringPool.ReadString(8035));
            sOutput.AppendLine(@"Screen name: " + screenName);
            sOutput.AppendLine(@"Date of data export: " + DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss"));
            sOutput.AppendLine(@"Circuit name: " + circuitName);
            sOutput.AppendLine(StringPool.ReadString(8160) + ConstantPool.ReadInt32(1944));
            sOutput.AppendLine(StringPool.ReadString(8189) + ConstantPool.ReadInt32(1948));
            sOutput.AppendLine();

            sOutput.AppendLine(@"Export time");
            sOutput.AppendLine(StringPool.ReadString(8233));
            // The rulers dictionary must hold Left, Right and Center entries, since indexing a
            // missing key throws.
            sOutput.AppendLine(@"Start Time (sec): " + rulers[RulerType.Left].Position);
            sOutput.AppendLine(@"End Time (sec): " + rulers[RulerType.Right].Position);
            sOutput.AppendLine(@"Timebase (sec): " + rulers[RulerType.Center].Position);
            sOutput.AppendLine(@"Sample time(sec): " + rulers[RulerType.Center].Position);
            sOutput.AppendLine();

            sOutput.AppendLine(@"Break points");
            sOutput.AppendLine(@"Sequence Time (sec), Description");
            // Only User break points are listed here; System break points go to the real time
            // records section below.
            var displayBreakPoints = breakPoints.Where(e => e.Type == BreakPointType.User).ToList();
            foreach (BreakPointVm item in displayBreakPoints)
            {
                // A RealTime of 0 means no wall-clock time, so the row holds only the Tick divided
                // by 1000 and the description; otherwise the Unix time converter adds a formatted
                // date between them.
                if (item.RealTime == 0)
                {
                    sOutput.AppendLine(StringPool.ReadString(5787) + (item.Tick / 1000.0) + (@",") + item.Description);
                }
                else
                {
                    sOutput.AppendLine(StringPool.ReadString(5787) + (item.Tick / 1000.0) + StringPool.ReadString(5787) + TimeConverter.ToDateTime(item.RealTime).ToString(@"yyyy/MM/dd HH:mm:ss") + StringPool.ReadString(5787) + item.Description);
                }
            }
            sOutput.AppendLine();

            sOutput.AppendLine(@"Real time records ");
            sOutput.AppendLine(StringPool.ReadString(8414));
            var realTimeBreakPoints = breakPoints.Where(e => e.Type == BreakPointType.System).ToList();
            foreach (BreakPointVm item in realTimeBreakPoints)
            {
                if (item.RealTime == 0)
                {
                    sOutput.AppendLine(StringPool.ReadString(5787) + (item.Tick / 1000.0) + (@",") + item.Description);
                }
                else
                {
                    sOutput.AppendLine(StringPool.ReadString(5787) + (item.Tick / 1000.0) + StringPool.ReadString(5787) + TimeConverter.ToDateTime(item.RealTime).ToString(@"yyyy/MM/dd HH:mm:ss") + StringPool.ReadString(5787) + item.Description);
                }
            }

            // Must run before the device loop, because LoadTrendingDataSourceRecord(dataSources,
            // deviceName) only reads the sRes table filled here.
            LoadTrendingDataSourceRecord(dataSources, startTime, endTime);

            sOutput.AppendLine();
            sOutput.AppendLine(@"New event log of mcs_app (Last update)");
            foreach (var deviceName in GetDeviceNamesInDataSourcesCollection(dataSources))
            {
                sOutput.AppendLine(@"Device name: " + deviceName);
                // Each attribute row lists one value per signal belonging to this device, in data
                // source and signal order.
                AppendDeviceAttribute(dataSources, @"DEVICENAME", deviceName);
                AppendDeviceAttribute(dataSources, @"IP", deviceName);
                AppendDeviceAttribute(dataSources, @"PORT", deviceName);
                AppendDeviceAttribute(dataSources, @"STATE", deviceName);
                AppendDeviceAttribute(dataSources, @"SUBSTATE", deviceName);
                AppendDeviceAttribute(dataSources, @"LASTRECIPE", deviceName);
                AppendDeviceAttribute(dataSources, @"STATUS", deviceName);
                AppendDeviceAttribute(dataSources, @"LASTUPDATE", deviceName);
                AppendDeviceAttribute(dataSources, @"SNAPSHOT", deviceName);
                sOutput.AppendLine(StringPool.ReadString(8633));
                // GetSignalCount returns four per signal, matching the four-step loop in
                // AppendHorizontalLine, so one column group is written per signal.
                AppendHorizontalLine(GetSignalCount(dataSources, deviceName));
                LoadTrendingDataSourceRecord(dataSources, deviceName);
                sOutput.AppendLine();
            }

            // The false argument overwrites any existing file; Encoding.UTF8 writes a byte order
            // mark at the start.
            var writer = new StreamWriter(outputPath, false, Encoding.UTF8);
            writer.Write(sOutput.ToString());
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Writes one row whose label is attributeName, followed by one value for every signal of
        /// the device across all data sources; the switch chooses which signal property fills the
        /// row.
        /// </summary>
        private static void AppendDeviceAttribute(PointDataSourceCollection dataSources, string attributeName, string deviceName)
        {
            sOutput.Append(StringPool.ReadString(5787) + attributeName);

            foreach (var dataSource in dataSources.DataSources)
            {
                foreach (var item in dataSource.Signals)
                {
                    if (item.Device.DeviceName == deviceName)
                    {
                        switch (attributeName)
                        {
                            case @"DEVICENAME":
                                sOutput.Append(@"," + item.Name);
                                break;
                            case @"IP":
                                sOutput.Append(@"," + item.Type);
                                break;
                            case @"PORT":
                                sOutput.Append(@"," + item.VariableID);
                                break;
                            case @"STATE":
                                sOutput.Append(@"," + item.Unit);
                                break;
                            case @"SUBSTATE":
                                sOutput.Append(@"," + item.Symbol);
                                break;
                            case @"LASTRECIPE":
                                // Splits Color into its bytes, taking the fourth byte as alpha and
                                // the first three as red, green and blue.
                                var km = BitConverter.GetBytes(item.Color);
                                var color = System.Windows.Media.Color.FromArgb(km[3], km[0], km[1], km[2]);
                                sOutput.Append((@"Color: [A:") + color.A + @"] [R:" + color.R + @"] [G:" + color.G + @"] [B:" + color.B + @"]");
                                break;
                            case @"STATUS":
                                sOutput.Append(@"," + item.MinValue);
                                break;
                            case @"LASTUPDATE":
                                sOutput.Append(@"," + item.MaxValue);
                                break;
                            case @"SNAPSHOT":
                                sOutput.Append(@"," + item.Device.DeviceMonitoringStartTime.ToString(@"yyyy/MM/dd HH:mm:ss"));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            sOutput.AppendLine();
        }

        /// <summary>
        /// Writes the "Sequence" label and one "Time (sec),Date,Value" group per step of four in
        /// count; a count of 12 gives three groups and 0 gives only the label.
        /// </summary>
        private static void AppendHorizontalLine(int count)
        {
            sOutput.Append((@"Sequence"));
            for (int i = 0; i < count; i += 4)
            {
                sOutput.Append((@",Time (sec),Date,Value"));
            }
            sOutput.AppendLine();
        }

        /// <summary>
        /// Writes one row per time in sRes holding that time and the values of this device's
        /// signals; a signal with no value at that time adds no field rather than an empty one.
        /// </summary>
        private static void LoadTrendingDataSourceRecord(PointDataSourceCollection dataSources, string deviceName)
        {
            // An empty table, as when no signal returned points, writes no rows.
            var times = sRes.Keys.ToList();
            if (times.Count == 0)
            {
                return;
            }

            // Sorting gives rows in ascending time order, since dictionary keys carry no
            // guaranteed order.
            times.Sort();

            foreach (var item in times)
            {
                // Stays true unless a signal of this device has a value at this time, so rows with
                // only other devices' data are dropped.
                var isEmpty = true;
                var line = new StringBuilder();
                line.Append(StringPool.ReadString(5787) + item);
                foreach (var dataSource in dataSources.DataSources)
                {
                    foreach (var signal in dataSource.Signals)
                    {
                        if (signal.Device.DeviceName == deviceName)
                        {
                            var values = sRes[item];
                            if (values.Any(e => e.Key == signal))
                            {
                                var signalValues = sRes[item];
                                var entry = signalValues.SingleOrDefault(e => e.Key == signal);
                                isEmpty = false;
                                line.Append((@",") + entry.Value);
                            }
                        }
                    }
                }

                if (!isEmpty)
                {
                    if (!string.IsNullOrEmpty(line.ToString()))
                    {
                        sOutput.Append(line);
                        sOutput.AppendLine();
                    }
                }
            }
        }

        /// <summary>
        /// Collects distinct non-null device names in first-seen order across all data sources,
        /// which sets the order of device sections in the report.
        /// </summary>
        private static IList<string> GetDeviceNamesInDataSourcesCollection(PointDataSourceCollection dataSources)
        {
            var deviceNames = new List<string>();
            foreach (var dataSource in dataSources.DataSources)
            {
                foreach (var item in dataSource.Devices)
                {
                    if (item.DeviceName == null)
                    {
                        continue;
                    }

                    if (!deviceNames.Contains(item.DeviceName))
                    {
                        deviceNames.Add(item.DeviceName);
                    }
                }
            }

            return deviceNames;
        }

        /// <summary>
        /// Counts four per signal of the device, the step AppendHorizontalLine expects; a device
        /// with no signals gives 0.
        /// </summary>
        private static int GetSignalCount(PointDataSourceCollection dataSources, string deviceName)
        {
            int count = 0;

            foreach (var dataSource in dataSources.DataSources)
            {
                foreach (var item in dataSource.Signals)
                {
                    if (item.Device.DeviceName == deviceName)
                    {
                        count += 4;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Fills sRes with every signal's points between startTime and endTime, reading one signal
        /// at a time and waiting for each read to finish before starting the next.
        /// </summary>
        private static void LoadTrendingDataSourceRecord(PointDataSourceCollection dataSources, double startTime, double endTime)
        {
            // Reuses the existing table after the first call but clears it, so each report holds
            // only its own points.
            if (sRes == null)
                sRes = new Dictionary<double, IList<KeyValuePair<ISignal, Double>>>();
            else
                sRes.Clear();

            foreach (var dataSource in dataSources.DataSources)
            {
                foreach (var item in dataSource.Signals)
                {
                    // Reset before each request so the wait below only ends after this signal's
                    // callback has run.
                    sDataLoaded = false;

                    dataSource.GetPoints(item, startTime, endTime, new SignalPointsReadEvent((source, signal, values) =>
                    {
                        foreach (var point in values)
                        {
                            // Point ticks are converted to seconds, and points from different
                            // signals that fall on the same second share one key.
                            double seconds = DataSourceUtils.FromTickToSeconds(TickUnit.HunderdSecond, point.Tick);

                            if (!sRes.ContainsKey(seconds))
                            {
                                var signalValues = new List<KeyValuePair<ISignal, Double>>();
                                signalValues.Add(new KeyValuePair<ISignal, Double>(signal, point.Value));
                                sRes.Add(seconds, signalValues);
                            }
                            else
                            {
                                var existing = sRes[seconds];
                                // If the signal already has a value at this second, the later
                                // point is ignored and the first one is kept.
                                if (existing.All(e => e.Key != signal))
                                {
                                    sRes[seconds].Add(new KeyValuePair<ISignal, Double>(signal, point.Value));
                                }
                            }
                        }

                        // Set after all points are stored, so the waiting loop never resumes while
                        // this callback is still adding to sRes.
                        sDataLoaded = true;
                    }));

                    // Polls every 15 ms until the callback sets the flag; if the callback never
                    // runs, the loop never ends.
                    while (!sDataLoaded)
                    {
                        Thread.Sleep(15);
                    }
                }
            }
        }
    }
}
