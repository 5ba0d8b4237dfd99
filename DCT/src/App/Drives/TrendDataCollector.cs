/*
 * Copies trend data from every point data source into an export session for a given time window.
 * ExportRange connects, unless the session is already installed. It then installs chart view
 * settings derived from the current chart state. For each source it inserts the devices, the
 * signals with their points, and the break points that fall inside the window. Points arrive
 * through a callback that inserts them and sets a shared flag, and CheckSignals polls that flag
 * before it moves on to the next signal. A failed install, or a failed insert of a device, signal
 * or break point, throws, and ExportRange logs the exception and returns false.
 */
using GalbeVan;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Core.GUI.Trending;
using Utils.Core.GUI.Trending.Data;
using Utils.Core.GUI.Trending.Utils;
using Utils.Core.IO.Monitoring.Enums;
using Utils.Core.IO.Monitoring;
using Recording.Models;
using Signal = Callbacks.SignalContext;
using IExportWriter = Recording.Models.ISession;
using ChartGeneralInfo = Recording.Models.GeneralInfo;
using ChartGeneralInfoData = Recording.Models.ChartViewOptions;
using IPointRecord = Recording.Models.SamplePoint;
using PointRecord = Recording.Models.SignalSample;
namespace App.Drives
{
    public class TrendDataCollector
    {
        private readonly ILogger Debugger;
        private readonly IPointDataSourceCollection PointDataSources;
        private readonly IExportWriter ZinItf;
        private readonly IChartState ChartState;
        private readonly TickUnit TickUnit;

        /// <summary>
        /// Shared by CheckSignals and SignalPointsReadEventHandler: it is reset before each
        /// signal's read and set once the callback has handled that signal's points.
        /// </summary>
        bool TreatedSignal = false;

        /// <summary>
        /// TickUnit defaults to CYCLE and decides how the chart's scroll position and width, given
        /// in seconds, are turned into ticks for the installed settings.
        /// </summary>
        public TrendDataCollector
        (
            IPointDataSourceCollection PointDataSources,
            IChartState ChartState,
            ILogger Debugger,
            IExportWriter ZinItf,
            TickUnit TickUnit = TickUnit.CYCLE
        )
        {
            this.TickUnit = TickUnit;
            this.Debugger = Debugger;
            this.PointDataSources = PointDataSources;
            this.ZinItf = ZinItf;
            this.ChartState = ChartState;
        }

        public bool ExportRange(double StartTime, double EndTime)
        {
            if (ZinItf == null)
            {
                Debugger.Error(StringsStore.DataNeededIsNull);
                return false;
            }

            try
            {
                // An installed session is used as it is; otherwise Connect must succeed, or the
                // export returns false before anything is written.
                if (!ZinItf.IsInstalled && !ZinItf.Connect())
                {
                    Debugger.Error(string.Format(StringsStore.ReadyForProcessingFailed, ZinItf.ConnectionString));
                    return false;
                }

                PrepareOmfRepairAssistanceDataAcquiring(ZinItf);
                foreach (var PointDataSource in PointDataSources.DataSources)
                {
                    CheckPointDataSource(ZinItf, PointDataSource);
                    CheckSignals(ZinItf, PointDataSource, StartTime, EndTime);
                    CheckBreakPoints(ZinItf, PointDataSource, StartTime, EndTime);
                }
                ZinItf.Close();
            }
            catch (Exception ex)
            {
                // Every step failure ends here: it is logged at debug level with the exception
                // message and turned into a false result.
                Debugger.Debug(string.Format(StringsStore.UnexpectedException, ex.Message));
                return false;
            }
            finally
            {
                // Runs on both paths, so a session left installed by a thrown exception is also
                // closed; after a successful run it is closed here again if it still reports
                // installed.
                if (ZinItf != null && ZinItf.IsInstalled)
                {
                    ZinItf.Close();
                }
            }

            return true;
        }


        private void PrepareOmfRepairAssistanceDataAcquiring(IExportWriter ItfOmf)
        {
            // The common Y range is fixed at -2 to 2, and StartTime is the current local time, not
            // the start of the export window. A negative view width makes the unsigned conversion
            // throw OverflowException, which aborts the export.
            var MyRepairAssistanceData = new ChartGeneralInfoData
            {
                StartTime = TimeStampConverter.ToTimeStamp(DateTime.Now),
                CommonYMax = 2,
                CommonYMin = -2,
                TickUnit = TickUnit,
                ScrollPositionTick = Convert.ToInt64(DataSourceUtils.FromSecondsToTick(TickUnit, ChartState.ViewAreaXmin)),
                XAxisWidthTick = Convert.ToUInt64(DataSourceUtils.FromSecondsToTick(TickUnit, ChartState.ViewAreaWidth))
            };

            // Install takes the base general-info type; a false result is logged and thrown, which
            // aborts the whole export.
            var eBaseRepairAssistanceData = (ChartGeneralInfo)MyRepairAssistanceData;
            if (!ItfOmf.Install(eBaseRepairAssistanceData))
            {
                var Msg = StringsStore.OmfRepairAssistanceDataInitalizationFailed;
                Debugger.Error(Msg);
                throw new Exception(Msg);
            }
        }

        private void CheckPointDataSource(IExportWriter ItfOmf, IPointDataSource Source)
        {
            foreach (var Dev in Source.Devices)
            {
                if (!ItfOmf.Insert(Dev))
                {
                    // The message names the device only when it has a name; a null or unnamed
                    // device gets the plain message.
                    var Msg = (Dev == null || string.IsNullOrEmpty(Dev.DeviceName))
                        ? StringsStore.ChooseDevice
                        : StringsStore.ChooseDevice + string.Format(StringsStore.ChoosenDevice, Dev.DeviceName);
                    Debugger.Error(Msg);
                    throw new Exception(Msg);
                }
            }
        }

        private void CheckSignals(IExportWriter ItfOmf, IPointDataSource Source, double StartTime, double EndTime)
        {
            foreach (Signal Sig in Source.Signals)
            {
                if (!ItfOmf.Insert(Sig))
                {
                    var Msg = string.Format(StringsStore.ChooseSignal, Sig.Name);
                    Debugger.Error(Msg);
                    throw new Exception(Msg);
                }

                // Reset before each read, so that the wait below lasts until the callback for this
                // signal has run.
                TreatedSignal = false;
                Source.GetPoints(Sig, StartTime, EndTime, new SignalPointsReadEvent(SignalPointsReadEventHandler));

                // Blocks the calling thread, checking every 10 ms, until the callback sets the
                // flag; there is no time limit.
                while (!TreatedSignal)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
        }

        private void CheckBreakPoints(IExportWriter ItfOmf, IPointDataSource Source, double StartTime, double EndTime)
        {
            // A source without break points inserts nothing here and does not count as a failure.
            if (Source.BreakPoints == null || Source.BreakPoints.Count == 0)
                return;

            // Both ends are inclusive: with StartTime 2 and EndTime 5, break points at 2 s and 5 s
            // are kept and one at 5.1 s is dropped.
            var BreakPointsFromStart = Source.BreakPoints.Where(BreakPoint =>
                DataSourceUtils.FromTickToSeconds(Source.PointTickUnit, BreakPoint.Tick) >= StartTime
                && DataSourceUtils.FromTickToSeconds(Source.PointTickUnit, BreakPoint.Tick) <= EndTime).ToList();


            // The break points are inserted as one list, even when the filter leaves that list
            // empty.
            if (!ItfOmf.Insert(BreakPointsFromStart.Cast<DataItem>().ToList()))
            {
                var Msg = StringsStore.OmfRepairAssistanceDataNoBreakPointsAdding;
                Debugger.Error(Msg);
                throw new Exception(Msg);
            }
        }

        private void SignalPointsReadEventHandler(IPointDataSource PointDataSource, Signal Signal, IList<IPointRecord> Points)
        {
            // Each point is rebuilt as a sample bound to the callback's signal, keeping its tick
            // and value.
            var PointsFromStart = Points.Select(point => new PointRecord(point.Tick, point.Value, Signal)).Cast<IPointRecord>().ToList();

            // An empty read still sets the flag, so CheckSignals moves on to the next signal.
            if (PointsFromStart.Count == 0)
            {
                TreatedSignal = true;
                return;
            }

            // A failed point insert is only logged and does not abort the export, unlike a failed
            // device, signal or break point insert.
            if (!ZinItf.Insert(PointsFromStart))
            {
                Debugger.Debug(StringsStore.OmfRepairAssistanceDataNoSignalValuesAdding);
            }

            TreatedSignal = true;
        }
    }
}
