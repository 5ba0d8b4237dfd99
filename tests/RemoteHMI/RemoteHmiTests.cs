using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CommUtils;
using DriveSimulation;
using HMI;
using RemoteHMIServer;
using TcpIp;
using Welvovia.NorvatiaBaseUtils;
using Welvovia.RemoteHMI;
using Welvovia.UserMessages;
using Xunit;

namespace DCT.Tests.RemoteHMI
{
    /// <summary>The remote-HMI client: its text lines, a connection through the helper server
    /// stand-in to the simulated drive, base type parsing and the debug message handlers.</summary>
    public class RemoteHmiTests
    {
        private const int EmiObject = 0x31;
        private const byte OpenTool = 0x01;

        [Fact]
        public void RequestLineIsParsedBack()
        {
            SimpleFormatter formatter = new SimpleFormatter("tool");
            csRemoteHMIMsg request = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER);
            request.HmiMsg = new HMIMessage { Type = (byte)HMIMessageTypes.READ, Object = 49, DataField = new byte[] { 0x01, 0x0A } };
            request.WaitTimeInMs = 200;
            MemoryStream stream = new MemoryStream();

            formatter.Serialize(stream, request);
            Assert.Equal(">sr 49 01-0A 200 tool\n", Encoding.ASCII.GetString(stream.ToArray()));
            stream.Position = 0;
            csRemoteHMIMsg parsed = (csRemoteHMIMsg)formatter.Deserialize(stream);

            Assert.Equal(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.TRANSFER, parsed.CallType);
            Assert.Equal((byte)HMIMessageTypes.READ, parsed.HmiMsg.Type);
            Assert.Equal(49, parsed.HmiMsg.Object);
            Assert.Equal(new byte[] { 0x01, 0x0A }, parsed.HmiMsg.DataField);
            Assert.Equal(200, parsed.WaitTimeInMs);
        }

        [Fact]
        public void RequestIsAnsweredByTheDriveThroughTheServer()
        {
            using (SimulatedDrive drive = new SimulatedDrive())
            using (RemoteHmiServer server = new RemoteHmiServer())
            {
                int drivePort = drive.StartTcp(0);
                server.Start();
                WrapperHMI hmi = new WrapperHMI(new RemoteSettingConverter(new TCPCommSettings("127.0.0.1", drivePort)), "tool");

                HMIMessage answer = new HMIMessage();
                int result = hmi.SendReceive(EmiObject, new HMIMessage { DataField = new byte[] { OpenTool } }, answer, 1000);

                Assert.Equal(0, result);
                Assert.Equal(2, answer.DataField.Length);
                Assert.Equal(0, answer.DataField[0]);
                Assert.Equal(1UL, hmi.ObjectMsgsReceived);
                hmi.Close();
            }
        }

        [Fact]
        public void ModeIsReadAndCloseEndsTheConnection()
        {
            using (SimulatedDrive drive = new SimulatedDrive())
            using (RemoteHmiServer server = new RemoteHmiServer())
            {
                int drivePort = drive.StartTcp(0);
                server.Start();
                WrapperHMI hmi = new WrapperHMI(new RemoteSettingConverter(new TCPCommSettings("127.0.0.1", drivePort)), "tool");

                Assert.Equal(1, hmi.GetMode());
                hmi.Close();
                hmi.Close();

                Assert.Equal(-1, hmi.SendReceive(EmiObject, new HMIMessage { DataField = new byte[] { OpenTool } }, new HMIMessage(), 1000));
            }
        }

        [Fact]
        public void NothingButOpenIsSentBeforeTheServerAnswers()
        {
            MemoryStream noAnswer = new MemoryStream();
            MemoryStream sent = new MemoryStream();
            WrapperHMI hmi = new WrapperHMI(noAnswer, sent, new RemoteSettingConverter(new TCPCommSettings("127.0.0.1", 5000)), "tool");
            long openLength = sent.Length;

            Assert.StartsWith(">op TCP://127.0.0.1:5000 tool", Encoding.ASCII.GetString(sent.ToArray()));
            Assert.Equal(-1, hmi.SendReceive(EmiObject, new HMIMessage { DataField = new byte[] { OpenTool } }, new HMIMessage(), 0));
            Assert.Equal(-1, hmi.GetMode());
            Assert.Equal(openLength, sent.Length);
        }

        [Fact]
        public void BaseTypesAreParsedAndFormatted()
        {
            int value;
            Assert.True(clsBaseTypeHandler.TryParseReal4("-1.5", out value));
            Assert.Equal(-15000, value);
            Assert.False(clsBaseTypeHandler.TryParseReal4("5", out value));
            Assert.True(clsBaseTypeHandler.TryParseInt("16#FF", out value));
            Assert.Equal(255, value);
            Assert.False(clsBaseTypeHandler.TryParseInt("8#7", out value));

            byte[] buffer = new byte[4];
            Assert.True(clsBaseTypeHandler.TryParseBaseVar("16#1234", IECDataTypes.SINT16, buffer, 1, false));
            Assert.Equal(new byte[] { 0, 0, 0x12, 0x34 }, buffer);
            Assert.False(clsBaseTypeHandler.TryParseBaseVar("200", IECDataTypes.SINT8, buffer, 0, true));

            string text;
            Assert.True(clsBaseTypeHandler.FormatBaseTypeValue(buffer, 2, IECDataTypes.SINT16, null, out text, false));
            Assert.Equal("4660", text);
        }

        [Fact]
        public void TimeOfDayWithWholeSecondsIsParsed()
        {
            byte[] whole = new byte[4];
            byte[] withPoint = new byte[4];
            Assert.True(clsBaseTypeHandler.TryParseBaseVar("12:30:05", IECDataTypes.TIME_OF_DAY, whole, 0, false));
            Assert.True(clsBaseTypeHandler.TryParseBaseVar("12:30:05.0", IECDataTypes.TIME_OF_DAY, withPoint, 0, false));
            Assert.Equal(withPoint, whole);
        }

        [Fact]
        public void MessagesReachTheirHandlers()
        {
            List<string> received = new List<string>();
            object owner = new object();
            DebugMessageEventDelegate handler = (type, caption, message, userObj) =>
            {
                if (userObj == owner)
                {
                    lock (received)
                    {
                        received.Add(type + "|" + caption + "|" + message);
                    }
                }
            };
            clsUserMessage.AddDebugEventHandler(handler, owner);
            try
            {
                clsUserMessage.DebugMessage(MessageBoxIcon.Warning, "HMI", "no answer");
                csRemoteHMIMsg getMode = new csRemoteHMIMsg(csRemoteHMIMsg.E_REMOTE_HMI_CALL_TYPE.GET_MODE);
                new SimpleFormatter("tool").Serialize(new MemoryStream(), getMode);
            }
            finally
            {
                clsUserMessage.RemoveDebugEventHandler(handler, owner);
            }
            clsUserMessage.DebugMessage("after removal");

            Assert.Contains(MessageBoxIcon.Warning + "|HMI|no answer", received);
            Assert.Contains(received, m => m.EndsWith("|>gm tool\n"));
            Assert.DoesNotContain(received, m => m.EndsWith("after removal"));
        }
    }
}
