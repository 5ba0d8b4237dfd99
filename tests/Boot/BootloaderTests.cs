using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Bootloader;
using CommInterfaces;
using Mboot;
using MbootLogic;
using Protocol;
using Xunit;

namespace DCT.Tests.Boot
{
    public class BootloaderTests : IDisposable
    {
        // The numbers and strings of Mboot's "Mboot%" table and Protocol's packed table are not in the
        // repository; the jobs that read them stay skipped with this reason.
        private const string NeedsMbootTable = "Needs the hidden Mboot% table (EmbeddedData/IntTable), not in the repository";
        private const string NeedsProtocolTable = "Needs the hidden packed table of Protocol (PackedDataReader/PackedStringTable), not in the repository";

        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "boot-tests-" + Guid.NewGuid().ToString("N"));

        public BootloaderTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private static readonly string[] s_commands =
        {
            "<Command Name='BL_COMMAND_GET_BOOT_INFO' Value='1'/>",
            "<Command Name='BL_COMMAND_OPEN_RELAY' Value='2'><Parameters><Parameter Name='Channel number' Offset='0' Length='1'/></Parameters></Command>",
            "<Command Name='BL_COMMAND_CLOSE_RELAY' Value='3'/>",
            "<Command Name='BL_COMMAND_SET_MEMORY_AREA' Value='4'><Parameters><Parameter Name='Memory area' Offset='0' Length='1'/></Parameters></Command>",
            "<Command Name='BL_COMMAND_SET_FILENAME' Value='5'><Parameters><Parameter Name='File name' Offset='0' Length='0'/></Parameters></Command>",
            "<Command Name='BL_COMMAND_RESET_BLOCK_NUMBER' Value='6'/>",
            "<Command Name='BL_COMMAND_WRITE' Value='7'/>",
            "<Command Name='BL_COMMAND_ERASE' Value='8'/>",
            "<Command Name='BL_COMMAND_EXIT_BOOTLOADER' Value='9'/>",
            "<Command Name='BL_COMMAND_IS_VALID_BAUD_RATE' Value='10'><Parameters><Parameter Name='Channel number' Offset='0' Length='1'/><Parameter Name='Baud rate' Offset='1' Length='4'/></Parameters></Command>",
            "<Command Name='BL_COMMAND_READ' Value='11'><Parameters><Parameter Name='Address' Offset='0' Length='4'/><Parameter Name='Count' Offset='4' Length='2'/></Parameters></Command>",
            "<Command Name='BL_COMMAND_BOARD_TEST_READ' Value='12'><Parameters><Parameter Name='Type' Offset='0' Length='2'/><Parameter Name='Index' Offset='2' Length='4'/></Parameters></Command>",
            "<Command Name='BL_COMMAND_BOARD_TEST_WRITE' Value='13'><Parameters><Parameter Name='Type' Offset='0' Length='2'/><Parameter Name='Index' Offset='2' Length='4'/><Parameter Name='Value' Offset='6' Length='4'/></Parameters></Command>",
            "<Command Name='BL_RESPONSE_OK' Value='256'/>",
            "<Command Name='BL_RESPONSE_BLOCK_OK' Value='257'/>",
            "<Command Name='BL_RESPONSE_ERROR' Value='258'><Parameters><Parameter Name='Error code' Offset='0' Length='1'/></Parameters></Command>",
            "<Command Name='BL_RESPONSE_READ' Value='259'><Parameters><Parameter Name='Data' Offset='0' Length='0'/></Parameters></Command>",
            "<Command Name='BL_RESPONSE_BOARD_TEST_READ' Value='260'><Parameters><Parameter Name='Value' Offset='0' Length='4'/></Parameters></Command>",
            "<Command Name='BL_RESPONSE_BOOT_INFO' Value='261'><Parameters>" +
                "<Parameter Name='ID' Offset='0' Length='2'/><Parameter Name='Version' Offset='2' Length='1'/>" +
                "<Parameter Name='Channels' Offset='3' Length='1'/><Parameter Name='Communication buffer size' Offset='4' Length='2'/>" +
                "<Parameter Name='Encrypted reception' Offset='6.0' Length='0'/><Parameter Name='Encrypted responses' Offset='6.1' Length='0'/>" +
                "<Parameter Name='CRC16' Offset='6.2' Length='0'/><Parameter Name='Relaying' Offset='6.3' Length='0'/>" +
                "<Parameter Name='Changeable baud rate' Offset='6.4' Length='0'/><Parameter Name='File system' Offset='6.5' Length='0'/>" +
                "<Parameter Name='Minimum version' Offset='7' Length='2'/><Parameter Name='M-boot generic version' Offset='9' Length='2'/>" +
                "</Parameters></Command>",
        };

        private string WriteDefinitions()
        {
            string path = Path.Combine(m_folder, "commands.xml");
            File.WriteAllText(path, "<?xml version='1.0'?><Commands>" + string.Join("", s_commands) + "</Commands>");
            return path;
        }

        private static ScriptCommandFrame BootInfoFrame()
        {
            ScriptCommandFrame frame = new ScriptCommandFrame("BL_RESPONSE_BOOT_INFO", 261);
            string[] names = { "ID", "Version", "Channels", "Communication buffer size" };
            byte[] lengths = { 2, 1, 1, 2 };
            for (int i = 0, offset = 0; i < names.Length; offset += lengths[i], i++)
            {
                frame.AddParam(new CommandParameter(names[i], offset, lengths[i], 0));
            }
            string[] bits = { "Encrypted reception", "Encrypted responses", "CRC16", "Relaying", "Changeable baud rate", "File system" };
            for (int i = 0; i < bits.Length; i++)
            {
                frame.AddParam(new CommandParameter(bits[i], 6 + i / 10.0, 0, 0));
            }
            frame.AddParam(new CommandParameter("Minimum version", 7, 2, 0));
            frame.AddParam(new CommandParameter("M-boot generic version", 9, 2, 0));
            return frame;
        }

        [Fact]
        public void BootInfoIsDecodedFromTheReceivedReply()
        {
            // ID 0x0102, version 3, 2 channels, buffer 512, CRC16 and relaying set, versions 4 and 5.
            byte[] area = { 0x01, 0x02, 3, 2, 0x02, 0x00, 0x0C, 0x00, 4, 0x00, 5 };
            ScriptCommandFrame reply = BootInfoFrame();
            reply.Deserialize(area);

            BootInfo info = new BootInfo(reply);

            Assert.Equal(0x0102, info.ID);
            Assert.Equal(512, info.CommunicationBufferSize);
            Assert.True(info.CRC16);
            Assert.True(info.Relaying);
            Assert.False(info.ChangeableBaudrate);
            Assert.Equal(5, info.GenericVersion);
            Assert.Equal(area, reply.Serialize());
        }

        [Fact]
        public void BootInfoRefusesAnotherReply()
        {
            Exception e = Assert.Throws<Exception>(() => new BootInfo(new ScriptCommandFrame("BL_RESPONSE_OK", 256)));
            Assert.Contains("Not bootinfo frame.", e.Message);
        }

        [Fact]
        public void InternetChecksumValidatesAFrameCarryingIt()
        {
            byte[] frame = { 0x12, 0x34, 0x00, 0x00, 0xAB, 0xCD, 0x01 };
            ushort sum = InternetChecksum.ComputeChecksum(frame);
            frame[2] = (byte)(sum >> 8);
            frame[3] = (byte)sum;
            Assert.True(InternetChecksum.Validate(frame));
            frame[4] ^= 0x01;
            Assert.False(InternetChecksum.Validate(frame));
        }

        [Fact(Skip = NeedsMbootTable)]
        public void CommandCatalogFindsCommandsByNameAndId()
        {
            CommandCatalog catalog = new CommandCatalog(WriteDefinitions());
            ScriptCommandFrame read = catalog.FindCommandByName("BL_COMMAND_READ");
            Assert.Equal(11, read.Value);
            read.EditParameter("Count", "16");
            Assert.Equal("BL_COMMAND_READ", catalog.FindCommandById(11).Name);
            Assert.Equal("0", catalog.FindCommandById(11).GetParameterAsString("Count"));
            Assert.Throws<Exception>(() => catalog.FindCommandByName("BL_COMMAND_NONE"));
        }

        [Fact(Skip = NeedsMbootTable)]
        public void PacketIsSerialisedWithHeaderPaddingAndChecksum()
        {
            Packet packet = new Packet(3, 0x01020304, new byte[] { 9, 8, 7 }, true);
            byte[] bytes = packet.Serialize();
            Assert.Equal(3, bytes[1]);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { bytes[2], bytes[3], bytes[4], bytes[5] });
            Assert.Equal(packet.Checksum, (ushort)((bytes[bytes.Length - 2] << 8) + bytes[bytes.Length - 1]));
        }

        [Fact(Skip = NeedsMbootTable)]
        public void SutLogicConnectsSendsErasesReadsExecutesAndCloses()
        {
            string definitions = WriteDefinitions();
            BootBoard board = new BootBoard(definitions, 3);
            MbootMain main = new MbootMain(board, definitions);
            SUTMbootLogic logic = new SUTMbootLogic(main);
            try
            {
                logic.Connect(null, "0.1.2", "", "", "", "reset");
                Assert.Equal(2, logic.CurrentLevel);

                logic.SendFile(Encoding.ASCII.GetBytes("0A0B\r\n0C\r\n"), "3:app.bin", "");
                Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, board.GetArea(3));
                logic.ExecuteAction("EraseFlash", null, "3:", "");
                Assert.Null(board.GetArea(3));

                Assert.Null(logic.ExecuteAction("GetProperty(5:1/2)", null, "", ""));
                Assert.Throws<Exception>(() => logic.ExecuteAction("ExecuteXml", Encoding.ASCII.GetBytes("<x/>"), "5:", ""));

                logic.Close();
                Assert.Equal(0, board.OpenLevel);
                Assert.Equal("BL_COMMAND_EXIT_BOOTLOADER", board.Received[board.Received.Count - 1]);
            }
            finally
            {
                main.StopSession();
            }
        }

        [Fact(Skip = NeedsMbootTable)]
        public void BoardTesterWritesAndReadsBack()
        {
            string definitions = WriteDefinitions();
            MbootMain main = new MbootMain(new BootBoard(definitions, 1), definitions);
            BoardTesterInterface tester = new BoardTesterInterface(main);
            try
            {
                tester.BoardTesterConnect(string.Empty, "0", "", "", "", "reset");
                tester.BoardTesterWrite(2, 7, 1234);
                Assert.Equal(1234u, tester.BoardTesterRead(2, 7));
            }
            finally
            {
                main.StopSession();
            }
        }

        [Fact(Skip = NeedsProtocolTable)]
        public void CommandFileIsLoadedAndSavedBack()
        {
            string file = Path.Combine(m_folder, "batch.xml");
            File.WriteAllText(file, "<?xml version='1.0'?><vn:Batch xmlns:vn='welvovia'><vn:Command Type='set' PropertyId='12'><vn:Property PropertyId='12'><vn:UINT16>5</vn:UINT16></vn:Property></vn:Command></vn:Batch>");
            CommandFileSerializer serializer = new CommandFileSerializer(new SegmentOptions());
            List<Request> requests = serializer.LoadFromFile(file);
            Assert.Single(requests);
            Assert.Equal(Request.CommandType.Set, requests[0].CommandKind);

            string saved = Path.Combine(m_folder, "saved.xml");
            new CommandFileSerializer(new SegmentOptions()).SaveToFile(requests, saved);
            Assert.Equal(12, new CommandFileSerializer(new SegmentOptions()).LoadFromFile(saved)[0].Record.Address);
        }

        [Fact(Skip = NeedsProtocolTable)]
        public void NodeIsEncodedAndDecodedWithItsChecksum()
        {
            ProtocolNode node = new ProtocolNode(new SegmentOptions());
            node.Address = 12;
            node.Kind = (ushort)new CommUtils.IECTypeConverter().IecToShort("UINT16");
            node.AddEntry("5");
            byte[] bytes = node.ToBytes(false);
            Assert.True(InternetChecksum.Validate(bytes));

            byte[] header = new byte[8];
            Array.Copy(bytes, header, 8);
            ProtocolNode read = new ProtocolNode(null, header, false, 0, new SegmentOptions());
            byte[] data = new byte[read.DataSize];
            Array.Copy(bytes, 8, data, 0, data.Length);
            read.LoadEntries(data, false);
            Assert.Equal("5", read.Entries[0]);
        }
    }
}
