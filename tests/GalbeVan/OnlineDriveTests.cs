using System;
using System.Collections.Generic;
using DeviceScan;
using DriveSimulation;
using GalbeVan;
using HMI;
using Xunit;

namespace DCT.Tests.GalbeVan
{
    /// <summary>
    /// A drive connected to the simulated drive over TCP on this machine.
    /// </summary>
    internal sealed class OnlineDrive : IDisposable
    {
        public SimulatedDrive Simulation { get; private set; }
        public Drive Drive { get; private set; }

        public OnlineDrive()
        {
            Simulation = new SimulatedDrive();
            int port = Simulation.StartTcp(0);
            lock (DeviceList.SupportedDevices)
            {
                if (!DeviceList.SupportedDevices.Exists(d => d.MCode == "SIMDRIVE01"))
                    DeviceList.SupportedDevices.Add(new DeviceIdentification("SIMDRIVE01", 0x0203, 1, "simulated drive", "Brand", 10, "Micro") { VCXTexts = false });
            }
            Drive = new Drive(DriveProperties.DriveType.COMMUNICATION, 2);
            Drive.CommunicationSettings.Media = CommunicationSettings.CommunicationType.Ethernet;
            Drive.CommunicationSettings.IP = "127.0.0.1";
            Drive.CommunicationSettings.Port = port.ToString();
        }

        /// <summary>
        /// Hands the channel to the drive as a scan hands an open connection over, and connects.
        /// </summary>
        public OnlineDrive Connect()
        {
            var settings = (TcpIp.TCPCommSettings)Drive.CommunicationSettings.CreateConnectionSettings(Drive.CommunicationTimeout);
            Drive.CommunicationManager.CommunicationObject = new HMIMain(new TcpIp.TCPComm(settings));
            Drive.Connect();
            return this;
        }

        public void Dispose()
        {
            Drive.Close();
            Simulation.Dispose();
        }
    }

    public class OnlineDriveTests
    {
        [Fact]
        public void Connect_IdentifiesTheDrive_GoOfflineClosesTheToolSession()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                Drive drive = online.Drive;
                byte[] data = null;

                Assert.True(drive.IsOnline);
                Assert.Equal("SIMDRIVE01", drive.CommunicationSettings.Info.MCode);
                Assert.Equal((ushort)0x0203, drive.CommunicationSettings.Info.DeviceType);
                Assert.Equal(10, drive.CommunicationSettings.Info.DriveModelType);
                Assert.Equal("SIM0000001", drive.CommunicationSettings.Info.SerialNumber);
                // The tool session opens with the first process data request.
                Assert.True(drive.ReadProcessData(0, 1, ref data));
                Assert.NotEmpty(online.Simulation.Image.ToolHandles);
                drive.GoOffline();
                Assert.False(drive.IsOnline);
                Assert.Empty(online.Simulation.Image.ToolHandles);
            }
        }

        [Fact]
        public void ProcessData_RunCommandAndSpeedReference_GiveActualSpeedAndStatus()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                Drive drive = online.Drive;
                online.Simulation.Image.ActiveFaults.Clear();

                Assert.True(drive.WriteProcessData(2, 1, new byte[] { 0, 0, 0x03, 0xE8 }));
                Assert.True(drive.WriteDriveCommand(Drive.DriveCommand.Run));

                Assert.Equal(1000, drive.GetSpeedReference());
                Assert.Equal(1000, drive.GetActualSpeed());
                Assert.Equal((int)Drive.DriveState.Running, drive.GetMotorRunning());
                Assert.True(drive.WriteDriveCommand(Drive.DriveCommand.Stop));
                Assert.Equal(0, drive.GetActualSpeed());
            }
        }

        [Fact]
        public void Faults_ActiveAndHistoryRead_EachCleared()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                DriveCommunication communication = online.Drive.DriveCommunication;

                List<V20Fault> active = communication.V20FaultActive();
                List<V20Fault> history = communication.V20FaultHistory();

                Assert.Single(active);
                Assert.Equal("Overcurrent", active[0].FaultText);
                Assert.Equal(2, history.Count);
                Assert.True(online.Drive.IsFaulty());
                Assert.True(communication.ClearActiveFaults(DriveModel.Micro));
                Assert.Empty(communication.V20FaultActive());
                Assert.False(online.Drive.IsFaulty());
                Assert.Equal(2, communication.V20FaultHistory().Count);
                Assert.True(communication.ClearFaultHistory(DriveModel.Micro));
                Assert.Empty(communication.V20FaultHistory());
            }
        }

        [Fact]
        public void ParameterValue_ReadWrittenAndReadBack()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                DriveCommunication communication = online.Drive.DriveCommunication;
                int uint16 = (int)CommUtils.IECDataTypes.UINT16;
                byte status = 0;
                string value = null;

                Assert.True(communication.GetItemValueAsString(1, 80, 3, uint16, ref value));
                Assert.Equal("90", value);
                Assert.True(communication.SetItemValueAsString(1, 80, 3, uint16, "75", ref status));
                Assert.True(communication.GetItemValueAsString(1, 80, 3, uint16, ref value));
                Assert.Equal("75", value);
            }
        }

        [Fact]
        public void Connect_DriveNotAnswering_FailsAndReportsAnError()
        {
            using (OnlineDrive online = new OnlineDrive())
            {
                online.Simulation.Answering = false;
                online.Drive.CommunicationTimeout = 1;
                var reported = new List<global::RendaNia.EventReporting.DCTEvent>();
                global::RendaNia.EventReporting.EventAdded handler = e => { lock (reported) reported.Add(e); };
                global::RendaNia.EventReporting.EventStorage.EventAdded += handler;
                var settings = (TcpIp.TCPCommSettings)online.Drive.CommunicationSettings.CreateConnectionSettings(1);
                online.Drive.CommunicationManager.CommunicationObject = new HMIMain(new TcpIp.TCPComm(settings)) { ACKTimeout = 50, ResendCount = 1 };

                Assert.False(online.Drive.TryConnect());
                Assert.False(online.Drive.IsOnline);
                global::RendaNia.EventReporting.EventStorage.EventAdded -= handler;
                Assert.Contains(reported, e => e.Type == global::RendaNia.EventReporting.DCTEvent.EventType.Error && e.Message.Contains("does not answer"));
            }
        }

        [Fact]
        public void DriveInfo_ValuesRead_ReportSaved_UnreadGroupMarkedNotAvailable()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            using (var tmp = new GalbeVanTempFolder())
            {
                DriveInfoManager manager = online.Drive.CommunicationSettings.DriveInfoManager;
                manager.Init("Drive", "not available");
                DriveInfoGroup identification = new DriveInfoGroup("Identification", "Identification");
                identification.AddElement(new DriveInfoItem("Serial number", "Serial number", string.Empty, new CommUtils.clsID(827), false));
                identification.AddElement(new DriveInfoItem("Nominal voltage", "Nominal voltage", string.Empty, new CommUtils.clsID(2300), false));
                DriveInfoGroup option = new DriveInfoGroup("Option board", "Option board");
                option.AddElement(new DriveInfoItem("Option serial", "Option serial", string.Empty, new CommUtils.clsID(4999), false));
                manager.RootDriveInfoGroup.AddElement(identification);
                manager.RootDriveInfoGroup.AddElement(option);

                online.Drive.DriveCommunication.ReadMicroDriveInfoValues(manager.DriveInfos);
                string path = tmp.File("driveinfo.txt");
                manager.Save(path);
                string[] lines = System.IO.File.ReadAllLines(path);

                Assert.Equal("SIM0000001", manager.GetDriveInfo(827).Value);
                Assert.Contains("\tSerial number: SIM0000001", lines);
                Assert.Contains("\tNominal voltage: 400", lines);
                Assert.Contains("\tOption board: not available", lines);
                Assert.DoesNotContain(lines, l => l.Contains("Option serial"));
            }
        }
    }
}
