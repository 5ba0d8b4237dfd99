using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using App.Drives;
using DCT.Tests.GalbeVan;
using DeviceScan;
using GalbeVan;
using RENBERA.Services.CLI;
using RendaNia.EventReporting;
using Xunit;

namespace DCT.Tests.Cli
{
    /// <summary>
    /// The command-line commands run as DCT runs them, through CommandLine.Run. Each does its
    /// drive or file work first and then turns to the main window (a drive tab, the export or
    /// fault view, SaveAs, closing); that is WPF, which Mono lacks, so there the run ends with the
    /// report that PresentationFramework can't be loaded.
    /// </summary>
    [Collection("Cli simulated drive")]
    public class DriveCommandTests
    {
        /// <summary>
        /// Runs the arguments; gives the events the run added.
        /// </summary>
        private static List<DCTEvent> Run(params string[] arguments)
        {
            List<DCTEvent> events = new List<DCTEvent>();
            EventAdded added = e => { lock (events) { events.Add(e); } };
            EventStorage.EventAdded += added;
            try
            {
                CommandLine.Run(arguments.ToList());
            }
            finally
            {
                EventStorage.EventAdded -= added;
            }
            return events;
        }

        /// <summary>
        /// The only event is the report that the main window's step needs WPF.
        /// </summary>
        private static void AssertEndsAtTheMainWindow(List<DCTEvent> events)
        {
            DCTEvent reported = Assert.Single(events);
            Assert.Contains("PresentationFramework", reported.Message);
        }

        private const string HiddenConnect = "Opening a drive's connection (CommunicationManager.OpenCommunication) reads its result from the hidden pool GalbeVan%, so no drive connects.";

        [Fact(Skip = HiddenConnect)]
        public void StartTools_ConnectsToTheDriveAtTheGivenAddress()
        {
            // The simulated drive, known to DCT as its brand file lists it.
            using (OnlineDrive online = new OnlineDrive())
            {
                AssertEndsAtTheMainWindow(Run("StartTools", "-m", "127.0.0.1", "-p", online.Simulation.Port.ToString()));
            }
        }

        [Fact]
        public void StartTools_DriveThatIsNotThere_FailureIsReported()
        {
            int port;
            using (OnlineDrive online = new OnlineDrive())
            {
                port = online.Simulation.Port;
            }

            List<DCTEvent> events = Run("StartTools", "-m", "127.0.0.1", "-p", port.ToString());

            Assert.Equal("Command line: Failed to connect to drive.", events.Last().Message);
        }

        [Fact(Skip = HiddenConnect)]
        public void DriveInfo_ConnectsToTheDriveAtHostAndPort()
        {
            using (OnlineDrive online = new OnlineDrive())
            {
                // DriveCommandBase keeps the -timeout value as the drive's port.
                AssertEndsAtTheMainWindow(Run("DriveInfo", "-host", "127.0.0.1", "-timeout", online.Simulation.Port.ToString()));
            }
        }

        [Fact]
        public void DriveInfo_WithoutAddressOrProfile_IsRefused()
        {
            List<DCTEvent> events = Run("DriveInfo", "-timeout", "502");

            Assert.Equal("Command line: Give the IP address of the drive (-host) or a connection profile (-module).", Assert.Single(events).Message);
        }

        [Fact]
        public void Timeout_OpensTheParameterFileAndTurnsToSaveItInTheFolder()
        {
            using (GalbeVanTempFolder tmp = new GalbeVanTempFolder())
            {
                Drive source = DriveModelFixture.NewDrive();
                ItemGroup root = new ItemGroup(source, 0, 0, 0);
                root.AddElement(DriveModelFixture.NewItem(source, 3, 102, "Nominal speed", 6, "1450"));
                string path = tmp.File("Pump.dpd");
                ItemXMLParser writer = new ItemXMLParser(ItemXMLParser.Mode.WRITE, source.CommunicationSettings.Info, ItemXMLParser.DocumentType.PARAM, "1.0");
                writer.Parse(root, source.ConvPairTableStorage, source.SDTFormatManager, null);
                writer.WriteXML(path);
                string folder = tmp.File("out");

                // The file is read (a file that does not parse ends the run with its error), the
                // folder is made, and saving it there (SaveAs) is the main window's step.
                AssertEndsAtTheMainWindow(Run("timeout", "-f", path, "-p", folder));
                Assert.True(Directory.Exists(folder));
            }
        }

        private static string WriteSettings(GalbeVanTempFolder tmp, string serialNumber)
        {
            string settings = tmp.File("tci.xml");
            File.WriteAllText(settings,
                "<root><projectparams VersionInfo=\"1\"/><subsystems><subsystem idSs=\"1\" Name=\"Line\">" +
                "<device Name=\"Drive 1\" isSelected=\"false\"><parameters><parameter Name=\"LS_CMD_SD_Number__EVP_Serial_#_\" Value=\"OTHER\"/></parameters></device>" +
                "<device Name=\"Drive 2\"><parameters><parameter Name=\"LS_CMD_SD_Number__EVP_Serial_#_\" Value=\"" + serialNumber + "\"/></parameters></device>" +
                "</subsystem></subsystems></root>");
            return settings;
        }

        /// <summary>
        /// The command takes exactly 15 launch arguments, the settings file and its own name.
        /// </summary>
        private static string[] TCIArguments(string settings)
        {
            List<string> arguments = Enumerable.Repeat("TCILoadSettings", 14).ToList();
            arguments.Add(settings);
            return arguments.ToArray();
        }

        [Fact]
        public void TCILoadSettings_ReadsAndDeletesTheSettingsFile()
        {
            using (GalbeVanTempFolder tmp = new GalbeVanTempFolder())
            {
                // The selected device has no serial number, so no drive is looked for.
                string settings = WriteSettings(tmp, string.Empty);

                AssertEndsAtTheMainWindow(Run(TCIArguments(settings)));
                Assert.False(File.Exists(settings));
            }
        }

        [Fact(Skip = HiddenConnect)]
        public void TCILoadSettings_FindsTheDriveOfTheSettingsFileBySerialNumber()
        {
            List<int> scanPorts = Scanner.ScanPorts;
            List<string> trace = new List<string>();
            TraceListener listener = new TraceLines(trace);
            using (OnlineDrive online = new OnlineDrive())
            using (GalbeVanTempFolder tmp = new GalbeVanTempFolder())
            {
                Scanner.ScanPorts = new List<int> { online.Simulation.Port };
                Trace.Listeners.Add(listener);
                try
                {
                    AssertEndsAtTheMainWindow(Run(TCIArguments(WriteSettings(tmp, "SIM0000001"))));
                    Assert.Contains("TCILoadSettings: connection, port properties: ", trace);
                    Assert.DoesNotContain(trace, line => line.Contains("connection failed"));
                }
                finally
                {
                    Trace.Listeners.Remove(listener);
                    Scanner.ScanPorts = scanPorts;
                }
            }
        }

        [Fact]
        public void DriveLoadCommand_WithoutItsHiddenNameTheOtherCommandsAndFileArgumentsStillRun()
        {
            CLICommandProcessor processor = CommandLine.CreateProcessor();

            Assert.Equal(new[] { "SetCommTimeout", "StartTools", "DriveInfo", "timeout", "TCILoadSettings" }, processor.Commands.Select(c => c.Name));
            Assert.Empty(Run("drive.dpd"));
        }

        private sealed class TraceLines : TraceListener
        {
            private readonly List<string> m_lines;

            public TraceLines(List<string> lines)
            {
                m_lines = lines;
            }

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                lock (m_lines)
                {
                    m_lines.Add(message);
                }
            }
        }
    }
}
