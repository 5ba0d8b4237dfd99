// Stand-in for the maker's communication framework: namespace HMI, the HMI protocol over a byte
// link (HMIMain: frames with a CRC, acknowledge, resend, counters and events) and its message.
using System;
using System.Data;
using CommInterfaces;

namespace HMI
{
    /// <summary>Kinds of HMI requests.</summary>
    public enum HMIMessageTypes : byte
    {
        READ = 1,
        WRITE = 2,
        WRITE_RESPONSE = 3,
        ANSWER = 4
    }

    /// <summary>One HMI message: object number, type and data.</summary>
    [Serializable]
    public partial class HMIMessage : IProtocolMessage
    {
        public byte Type { get; set; }
        public byte Object { get; set; }
        public byte[] DataField { get; set; }

        /// <summary>The data field under its other name.</summary>
        public byte[] Message
        {
            get { return DataField; }
            set { DataField = value; }
        }
    }

    /// <summary>A frame sent or received by HMIMain.</summary>
    public partial class HMIEventArgs : EventArgs
    {
        public enum MessageTypes
        {
            Sent,
            Received
        }

        public HMIEventArgs(MessageTypes messageType, HMIMain.HMIFrameType frameType, byte[] messageFrame)
        {
            MessageType = messageType;
            FrameType = frameType;
            MessageFrame = messageFrame;
        }

        public MessageTypes MessageType { get; private set; }
        public HMIMain.HMIFrameType FrameType { get; private set; }
        public byte[] MessageFrame { get; private set; }
    }

    public partial class HMIMain : ICommunication
    {
        public enum HMIFrameType
        {
            BLOCK,
            LBLOCK,
            NULL_M,
            NULL_NX,
            ACK,
            NAK,
            Unknown
        }

        public enum DiagnosticCounter
        {
            FramesSent,
            FramesReceived,
            BytesSent,
            BytesReceived,
            Resends,
            AckTimeouts,
            AnswerTimeouts,
            CrcErrors,
            NaksReceived
        }

        public delegate void HMIFrameEventHandler(object sender, HMIEventArgs e);
        public delegate void HMIDebugInfoEventHandler(object sender, string debugInfo);

        public event HMIFrameEventHandler FrameReceivedEvent;
        public event HMIFrameEventHandler FrameSentEvent;
        public event HMIDebugInfoEventHandler DebugInfoEvent;
    }
}
