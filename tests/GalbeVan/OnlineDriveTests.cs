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
        public void Faults_ActiveAndHistoryEachCleared()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                DriveCommunication communication = online.Drive.DriveCommunication;

                Assert.Single(communication.V20FaultActive());
                Assert.Equal(Drive.DriveFault.off2Active, online.Drive.IsFaulty());
                Assert.True(communication.ClearActiveFaults(DriveModel.Micro));
                Assert.Empty(communication.V20FaultActive());
                Assert.Equal(Drive.DriveFault.noFault, online.Drive.IsFaulty());
                Assert.Equal(2, communication.V20FaultHistory().Count);
                Assert.True(communication.ClearFaultHistory(DriveModel.Micro));
                Assert.Empty(communication.V20FaultHistory());
            }
        }

        [Fact]
        public void Download_SetOfItemsByIDAndByAddress_ValuesReadBack()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                DriveCommunication communication = online.Drive.DriveCommunication;
                byte status = 0;
                string name = null;
                List<string> values = null;
                // An explicit string of 16 characters, two of them outside ASCII.
                string sixteen = "P\u00e4\u00e4pumppu no 123";

                Assert.True(communication.SetItemValueAsString(1101, (int)CommUtils.IECDataTypes.REAL, "4.5", ref status));
                Assert.True(communication.SetItemValueAsString(1103, (int)CommUtils.IECDataTypes.UINT16, "1500", ref status));
                Assert.True(communication.SetItemValueAsString(1, 80, 7, 816, sixteen, ref status));

                Assert.True(communication.ReadMultipleValuesFromDrive(new List<CommUtils.clsMtr> { new CommUtils.clsID(1101), new CommUtils.clsID(1103) }, ref values));
                Assert.Equal(new List<string> { "4.5", "1500" }, values);
                Assert.True(communication.GetItemValueAsString(1, 80, 7, 816, ref name));
                Assert.Equal(sixteen, name);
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

        /// <summary>
        /// A micro's flash as the drive holds it: each 16-bit word byte-swapped.
        /// </summary>
        private static byte[] MicroFlashImage()
        {
            byte[] image = new byte[0x600];
            // Flash header at 0x100: version 5 (6-byte table list entries), size 20, table list
            // at 0x200 with one entry.
            image[0x100] = 5;
            image[0x102] = 20;
            image[0x10C] = 0x00; image[0x10D] = 0x02;
            image[0x10E] = 6;
            // Table list entry: table 79 at 0x401, two rows.
            image[0x200] = 79;
            image[0x201] = 0x01; image[0x202] = 0x04;
            image[0x204] = 2;
            var columns = new List<global::FileHandler.TableColumn>
            {
                new global::FileHandler.TableColumn { Name = "ID", IECType = (ushort)CommUtils.IECDataTypes.UINT16, Size = 2 },
                new global::FileHandler.TableColumn { Name = "V", IECType = (ushort)CommUtils.IECDataTypes.UINT16, Size = 2 }
            };
            byte[] header = new global::FileHandler.VBNHeader(0, 4, columns, 2, 2).Data;
            Array.Copy(header, 0, image, 0x401, header.Length);
            byte[] rows = { 0xFF, 0xFF, 0x34, 0x12, 0xFE, 0xFF, 0x00, 0x0C };
            Array.Copy(rows, 0, image, 0x401 + header.Length, rows.Length);
            return new CommUtils.Endianness().Swap16Endian(image);
        }

        [Fact]
        public void MicroPath_FlashHeaderTableListAndVBNTable_ReadFromTheMemoryImage()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                online.Simulation.Image.Memory[2] = MicroFlashImage();
                var emi = new EMI.ExternalMessageInterface2(online.Drive.CommunicationManager.CommunicationObject);
                MicroCommunicationHandler micro = new MicroCommunicationHandler(emi, 0x100, global::FileHandler.MicroModuleType.Application);
                micro.UseFileCommunication = false;
                byte[] data = null;

                global::FileHandler.VBNFile table = micro.GetVBNFile(79, true, Guid.NewGuid());

                Assert.Equal(0x200u, micro.ActualTableListBaseAddress);
                Assert.Equal(2, table.AsDataTable.Rows.Count);
                Assert.Equal("65535", table.AsDataTable.Rows[0]["ID"]);
                Assert.Equal("4660", table.AsDataTable.Rows[0]["V"]);
                Assert.Equal("3072", micro.GetDataTableRow(4, 79, 2, true, Guid.Empty)["V"]);
                // A read running past the end of the image fails after its retries.
                Assert.False(micro.ReadMicroFlash(0x5F0, 40, ref data));
            }
        }

        [Fact]
        public void MondeoTables_MenuAndParameterTableUploaded()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                var emi = new EMI.ExternalMessageInterface2(online.Drive.CommunicationManager.CommunicationObject);
                MondeoCommunicationHandler tables = new MondeoCommunicationHandler(emi, 1, 1);
                Guid session = Guid.NewGuid();

                System.Data.DataTable menu = tables.GetDataTable(1, 3, false, session);
                System.Data.DataRow limit = tables.GetDataTableRow(1, 10, 3, false, session);

                Assert.Equal(2, menu.Rows.Count);
                Assert.Equal("Motor speed", menu.Rows[1]["Text"]);
                Assert.Equal("Current limit", limit["Name"]);
                Assert.Equal("150", limit["Max"]);
                Assert.Equal("80", limit["Var_TABLE"]);
                Assert.Equal("%", limit["UnitText"]);
            }
        }

        private const string NeedsHiddenModelConstants = "Needs the hidden GalbeVan% constants: TargetInfo.Model and Element.Visible read the pool, which is not in the repository.";

        [Fact(Skip = NeedsHiddenModelConstants)]
        public void UploadTree_ThenDownloadItems_ValuesReadBack()
        {
            using (OnlineDrive online = new OnlineDrive().Connect())
            {
                Drive drive = online.Drive;
                bool whole = true;
                byte status = 0;

                Assert.True(drive.UploadTreeFromDrive(ref whole, false));
                List<Item> items = drive.GetItems();
                Assert.NotEmpty(items);
                Item limit = items.Find(i => i.ItemName == "Current limit");
                Assert.True(drive.ReadValue(limit, true));
                limit.ItemEditableValue = "75";
                Assert.True(drive.WriteValue(limit, false, ref status, true));
                Assert.Equal("75", limit.ItemEditableValue);
            }
        }
    }
}
