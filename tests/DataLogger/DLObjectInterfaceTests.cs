using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Threading;
using DataLogger;
using DriveSimulation;
using EMI;
using FileHandler;
using HMI;
using Xunit;

namespace DCT.Tests.DataLogger
{
    public class DLObjectInterfaceTests
    {
        private static DLSettings MakeSettings()
        {
            DLSettings settings = new DLSettings();
            settings.Signals.Add(new DLSignal("V12", SignalCategoryType.VariableName, "ApplicationVariable:Speed"));
            settings.Triggers.Add(new DLTrigger("V12", SignalCategoryType.VariableName, "ApplicationVariable:Speed"));
            settings.Triggers.Add(new DLTrigger("100", SignalCategoryType.Constant, ""));
            settings.Config.SampleRate = 125;
            return settings;
        }

        private static ExternalMessageInterface2 Connect(SimulatedDrive drive)
        {
            return new ExternalMessageInterface2(new HMIMain(drive.CreateLink()));
        }

        [Fact]
        public void LoggerIsConfiguredStartedAndStopped()
        {
            using (SimulatedDrive drive = new SimulatedDrive())
            {
                SimDataLogger logger = drive.Image.DataLogger;
                DLSettings defaults = new DLSettings();
                defaults.Config.SampleRate = 10;
                drive.Image.Files[logger.DefaultSettingsPath] = defaults.GetAsBinary();
                DLObjectInterface dl = new DLObjectInterface(1, Connect(drive));
                Assert.True(dl.OpenConnection().OperationSuccessful);
                Assert.Equal(logger.Version + "." + logger.Revision, dl.DataLoggerVersion.ToString());

                Assert.True(dl.SetCurrentSettings(MakeSettings()).OperationSuccessful);
                DLFacadeReturn<DLSettings> current = dl.GetCurrentSettings();
                Assert.True(current.OperationSuccessful);
                // The settings written stay in force after the reset that follows them.
                Assert.Equal((ushort)125, current.ReturnValue.Config.SampleRate);
                Assert.Equal((ushort)125, new DLSettings(drive.Image.Files[logger.CurrentSettingsPath]).Config.SampleRate);

                Assert.True(dl.StartLogger().OperationSuccessful);
                Assert.True(logger.Running);
                Assert.True(dl.StopLogger().OperationSuccessful);
                Assert.False(logger.Running);

                Assert.True(dl.SetDefaultSettings().OperationSuccessful);
                Assert.Equal((ushort)10, dl.GetCurrentSettings().ReturnValue.Config.SampleRate);

                Assert.True(dl.CloseConnection().OperationSuccessful);
                // A closed handle is refused by the drive: the failure comes back, nothing is thrown.
                Assert.False(dl.StartLogger().OperationSuccessful);
                Assert.False(logger.Running);
            }
        }

        [Fact]
        public void LoggerStartedWithATriggerSavesALogWhenTheDrivesValueMeetsIt()
        {
            using (SimulatedDrive drive = new SimulatedDrive())
            {
                DLSettings settings = new DLSettings();
                settings.Signals.Add(new DLSignal("MotorSpeed", SignalCategoryType.VariableName, "ApplicationVariable:MotorSpeed"));
                settings.Triggers.Add(new DLTrigger("CurrentLimit", SignalCategoryType.VariableName, "ApplicationVariable:CurrentLimit"));
                settings.Triggers.Add(new DLTrigger("100", SignalCategoryType.Constant, ""));
                settings.Config.Operator = OperatorType.GreaterThan;
                DLObjectInterface dl = new DLObjectInterface(1, Connect(drive));
                Assert.True(dl.OpenConnection().OperationSuccessful);
                Assert.True(dl.SetCurrentSettings(settings).OperationSuccessful);
                Assert.True(dl.StartLogger().OperationSuccessful);

                // CurrentLimit is 90: the trigger waits.
                Assert.Equal(TriggerState.Running, dl.Status_GetStatusAndSignalValues().ReturnValue.ActualStatus.Buffer1TriggerState);
                Assert.Empty(dl.Log_GetLogFilePaths().ReturnValue);

                drive.Image.FindVariable(1, 80, 3).Value = BitConverter.GetBytes((ushort)120);
                Assert.Equal(TriggerState.Trigged, dl.Status_GetStatusAndSignalValues().ReturnValue.ActualStatus.Buffer1TriggerState);
                Assert.Equal(new[] { "/log/logdata1.vbn" }, dl.Log_GetLogFilePaths().ReturnValue);
                Assert.True(dl.CloseConnection().OperationSuccessful);
            }
        }

        [Fact]
        public void StatusPollingReportsTheDecodedStatusWord()
        {
            using (SimulatedDrive drive = new SimulatedDrive())
            {
                DLObjectInterface dl = new DLObjectInterface(1, Connect(drive));
                drive.Image.Files[drive.Image.DataLogger.CurrentSettingsPath] = MakeSettings().GetAsBinary();
                Assert.True(dl.OpenConnection().OperationSuccessful);
                Assert.True(dl.StartLogger().OperationSuccessful);
                Assert.True(dl.CloseConnection().OperationSuccessful);

                List<global::DataLogger.DataLogger.StatusAndSignalValues> received = new List<global::DataLogger.DataLogger.StatusAndSignalValues>();
                ManualResetEvent stopped = new ManualResetEvent(false);
                dl.StatusAndSignalValuesReceived += status => { lock (received) { received.Add(status); } };
                dl.Stopped += ret => stopped.Set();
                dl.StartStatusPolling();
                DateTime end = DateTime.UtcNow.AddSeconds(10);
                while (received.Count < 2 && DateTime.UtcNow < end)
                {
                    Thread.Sleep(20);
                }
                dl.StopStatusPolling();
                Assert.True(stopped.WaitOne(10000));

                global::DataLogger.DataLogger.StatusAndSignalValues first = received[0];
                Assert.Equal(MainState.Running, first.ActualStatus.MainDataLoggerState);
                Assert.Equal(TriggerState.Running, first.ActualStatus.Buffer1TriggerState);
                Assert.Equal(BufferState.Running, first.ActualStatus.Buffer1State);
                Assert.False(first.ActualStatus.Error);
                Assert.Equal(drive.Image.DataLogger.Signals.Count, first.SignalValues.Count);

                global::DataLogger.DataLogger.DataLoggerStatus word = new global::DataLogger.DataLogger.DataLoggerStatus(0x8000 | 0x0080 | 0x0018 | 0x0040);
                Assert.Equal(MainState.Idle, word.MainDataLoggerState);
                Assert.Equal(TriggerState.Trigged, word.Buffer2TriggerState);
                Assert.Equal(BufferState.Frozen, word.Buffer1State);
                Assert.Equal(BufferState.Running, word.Buffer2State);
                Assert.True(word.Error);
            }
        }

        [Fact]
        public void LoggedSessionsAreLoadedFromTheDriveAndDeleted()
        {
            using (SimulatedDrive drive = new SimulatedDrive())
            {
                SimDataLogger logger = drive.Image.DataLogger;
                List<TableColumn> columns = new List<TableColumn>
                {
                    new TableColumn { IECType = (ushort)CommUtils.IECDataTypes.UINT32, Size = 4, Name = "Time" },
                    new TableColumn { IECType = (ushort)CommUtils.IECDataTypes.SINT16, Size = 2, Name = "Speed" },
                };
                byte[] rows = { 0, 0, 0, 0, 0xFE, 0xFF, 10, 0, 0, 0, 7, 0 };
                drive.Image.Files[logger.LogTemplatePath] = new VBNFile(0, new VBNHeader(0, 6, columns, 2, 2), rows).GetAsBinary();
                DataSet set = new DataSet();
                DataTable meta = set.Tables.Add("DL_METADATA");
                meta.Columns.Add("Name");
                meta.Columns.Add("Value");
                meta.Rows.Add("DriveName", "Drive 1");
                drive.Image.Files[logger.MetadataTemplatePath] = new VDBFile(set).GetAsBinary();
                drive.Image.Files[logger.CurrentSettingsPath] = MakeSettings().GetAsBinary();

                DLObjectInterface dl = new DLObjectInterface(1, Connect(drive));
                Assert.True(dl.OpenConnection().OperationSuccessful);
                DLFacadeReturn<List<string>> paths = dl.Log_GetLogFilePaths();
                Assert.True(paths.OperationSuccessful);
                Assert.Empty(paths.ReturnValue);
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(dl.StartLogger().OperationSuccessful);
                    Assert.True(dl.Control_ForceTrigger().OperationSuccessful);
                }
                Assert.Equal("/log/logdata3.vbn", dl.Log_GetLatestLogFilePath().ReturnValue);
                // The listing holds more than the name; the paths come back cut after the
                // extension, the latest first.
                Assert.Equal(new[] { "/log/logdata3.vbn", "/log/logdata1.vbn", "/log/logdata2.vbn" }, dl.Log_GetLogFilePaths().ReturnValue);

                DLFacadeReturn<DLSession> session = dl.Log_GetDataLoggerSession("/log/logdata3.vbn");
                Assert.True(session.OperationSuccessful);
                Assert.Empty(logger.LockedFiles);
                Assert.Equal((ushort)125, session.ReturnValue.Settings.Config.SampleRate);
                Assert.Equal("Drive 1", session.ReturnValue.Metadata.DriveName);
                List<TimeAndValues> values = session.ReturnValue.ValueList;
                Assert.Equal(2, values.Count);
                Assert.Equal(10m, values[1].Time);
                Assert.Equal(7.0, values[1].Values[0].ActualValue);

                // A file the drive does not have comes back as a failure, not an exception.
                Assert.False(dl.Log_GetDataLoggerSession("/log/logdata4.vbn").OperationSuccessful);
                Assert.True(dl.CloseConnection().OperationSuccessful);

                string dir = Path.Combine(Path.GetTempPath(), "dlfiles-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                try
                {
                    DLFileInterface files = new DLFileInterface(1, Connect(drive));
                    Assert.True(files.OpenConnection().OperationSuccessful);
                    string local = Path.Combine(dir, "logdata3.vbn");
                    Assert.True(files.Log_GetLogFile("/log/logdata3.vbn", local).OperationSuccessful);
                    Assert.Equal(drive.Image.Files["/log/logdata3.vbn"], File.ReadAllBytes(local));

                    Assert.True(files.Log_DeleteFiles().OperationSuccessful);
                    Assert.False(drive.Image.Files.ContainsKey("/log/logdata3.vbn"));
                    Assert.Empty(files.Log_GetLogFilePaths().ReturnValue);
                    Assert.True(files.CloseConnection().OperationSuccessful);
                }
                finally
                {
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
