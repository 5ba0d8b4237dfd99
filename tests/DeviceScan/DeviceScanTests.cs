using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DeviceScan;
using DriveSimulation;
using HMI;
using Xunit;

namespace DCT.Tests.DeviceScan
{
    public class DeviceScanTests
    {
        /// <summary>As the scan view does for Ethernet: the scanner reports the drive, a
        /// connection with its HMI connection is made for it and listed.</summary>
        private static TargetDevice ScanEthernet(SimulatedDrive drive)
        {
            Scanner.ScanPorts = new List<int> { drive.StartTcp(0) };
            Scanner scanner = new Scanner_x64();
            List<EthernetHMIScannerNotificationMessage> messages = new List<EthernetHMIScannerNotificationMessage>();
            scanner.NewMessage += message => { lock (messages) { messages.Add(message); } };
            Assert.Equal(0, scanner.SetBrandIDFactoryScanSetting(new List<string> { "0", "1" }));
            Stopwatch watch = Stopwatch.StartNew();
            scanner.StopScanner();
            Assert.Equal(0, scanner.StartScanner());
            // The view gives a scan 10000 ms.
            while (messages.Count == 0 && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(20);
            }
            Assert.False(scanner.IsDone());
            scanner.Close();
            Assert.True(scanner.IsDone());

            EthernetHMIScannerNotificationMessage found = Assert.Single(messages);
            Assert.Equal("127.0.0.1", found.IpAddress);
            Assert.Equal(drive.Port, (int)found.Port);

            Connection connection = new Connection();
            connection.Opened = true;
            connection.Port = found.IpAddress;
            connection.EthernetPort = found.Port;
            connection.Device = found.DeviceID;
            connection.Type = Connection.ConnectionType.Ethernet;
            connection.HMIConnection = new ServoCommObject(new EASerialCommHMI(new TCPHMICommObject(found.IpAddress, (int)found.Port, Consts.INVOKING_PRIORITY_MEDIUM_LOW_WORKER, 100, 5000)));
            TargetDevice target = new TargetDevice(connection);
            target.DriveName = found.FriendlyName;
            return target;
        }

        [Fact]
        public void ScannedDriveIsIdentifiedAndMatchedAgainstTheDeviceList()
        {
            using (SimulatedDrive drive = new SimulatedDrive())
            {
                TargetDevice target = ScanEthernet(drive);
                IdentificationChecker checker = new IdentificationChecker(target.Connection.HMIConnection, 2000);

                IdentificationStructure identification;
                Assert.True(checker.CheckIdentification(out identification));
                target.DriveIdentity = identification;
                Assert.Equal(drive.Image.Identification.Code, target.MCode);
                Assert.Equal(drive.Image.Identification.DeviceType, target.DeviceType);
                Assert.Equal(drive.Image.Identification.SerialNumber, target.SerialNumber);
                Assert.Equal(drive.Image.Identification.VBId, identification.VB_id);

                List<DeviceIdentification> devices = new List<DeviceIdentification>
                {
                    new DeviceIdentification(target.MCode, target.DeviceType + 1, 0, "Other", "BrandA", 1, "Servo"),
                    new DeviceIdentification(target.MCode, target.DeviceType, 0, "Sim drive", "BrandB", 3, "Inverter"),
                };
                int descriptionNumber, driveType, segmentLabel, customerCode;
                string name, type, brand;
                Assert.True(checker.GetDriveInfo(devices, target.MCode, target.DeviceType, out descriptionNumber, out name, out type, out brand, out driveType, out segmentLabel, out customerCode));
                Assert.Equal("Sim drive", name);
                Assert.Equal("BrandB", brand);
                Assert.Equal(3, driveType);

                devices.RemoveAt(1);
                Assert.False(checker.GetDriveInfo(devices, target.MCode, target.DeviceType, out descriptionNumber, out name, out type, out brand, out driveType, out segmentLabel, out customerCode));
                Assert.Equal(string.Empty, name);

                drive.Answering = false;
                Assert.False(new IdentificationChecker(target.Connection.HMIConnection, 300).CheckIdentification(out identification));
                target.CloseConnection();
                Assert.NotEqual(ServoCommObject.STATUS_OK, target.Connection.HMIConnection.GetStatus());
            }
        }
    }
}
