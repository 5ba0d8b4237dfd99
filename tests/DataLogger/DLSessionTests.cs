using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DataLogger;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace DCT.Tests.DataLogger
{
    public class DLSessionTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dlsession-" + Guid.NewGuid().ToString("N"));

        public DLSessionTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void SessionIsSavedToFileAndCsvAndOpenedBack()
        {
            DLSettings settings = new DLSettings();
            settings.Signals.Add(new DLSignal("V7", SignalCategoryType.ID, "GlobalVariable:Torque"));
            settings.Config.SampleRate = 10;

            DataSet set = new DataSet();
            DataTable meta = set.Tables.Add("DL_METADATA");
            meta.Columns.Add("Name");
            meta.Columns.Add("Value");
            meta.Rows.Add("RealTime", "2026-03-01 10:20:30");
            DLMetadata metadata = new DLMetadata(new global::FileHandler.VDBFile(set).GetAsBinary());

            List<global::FileHandler.TableColumn> columns = new List<global::FileHandler.TableColumn>
            {
                new global::FileHandler.TableColumn { IECType = (ushort)CommUtils.IECDataTypes.UINT32, Size = 4, Name = "Time" },
                new global::FileHandler.TableColumn { IECType = (ushort)CommUtils.IECDataTypes.SINT16, Size = 2, Name = "Speed" },
            };
            byte[] rows = { 0, 0, 0, 0, 0xFE, 0xFF, 10, 0, 0, 0, 7, 0 };
            global::FileHandler.VBNFile log = new global::FileHandler.VBNFile(0, new global::FileHandler.VBNHeader(0, 6, columns, 2, 2), rows);

            DLSession session = new DLSession(log, settings, metadata);
            session.GUISettings = new byte[] { 1, 2, 3 };
            string file = Path.Combine(m_dir, "session.dls");
            session.SaveToFile(file);

            using (ZipFile zip = new ZipFile(file))
            {
                Assert.NotEqual(-1, zip.FindEntry("metadata.vdb", true));
                Assert.NotEqual(-1, zip.FindEntry("settings.vdb", true));
                Assert.NotEqual(-1, zip.FindEntry("GUIsettings.bin", true));
                Assert.NotEqual(-1, zip.FindEntry("logdata.vbn", true));
            }

            DLSession back = new DLSession(file);
            Assert.Equal("V7", back.Settings.Signals[0].Signal);
            Assert.Equal((ushort)10, back.Settings.Config.SampleRate);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 20, 30), back.TriggerMoment);
            Assert.Equal(new byte[] { 1, 2, 3 }, back.GUISettings);
            Assert.Equal(-2.0, back.ValueList[0].Values[0].ActualValue);
            Assert.Equal(log.GetAsBinary(), back.LoggedDataFile);

            string csv = Path.Combine(m_dir, "session.csv");
            back.SaveToCSVFile(csv);
            string text = File.ReadAllText(csv);
            Assert.StartsWith("DL_METADATA" + Environment.NewLine + "Name;Value;", text);
            Assert.Contains("DL_SIGNALS" + Environment.NewLine + "Signal;Category;SignalType;Comment;" + Environment.NewLine + "V7;3;;GlobalVariable:Torque;", text);
            Assert.Contains("DL_CONFIG", text);
            Assert.Contains("Time;Speed;" + Environment.NewLine + "0;-2;" + Environment.NewLine + "10;7;", text);
        }
    }
}
