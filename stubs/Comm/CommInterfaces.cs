// Stand-in for the maker's communication framework: the channel contracts of namespace
// CommInterfaces (ICommunication and the message/memory interfaces the callers use).
using System;

namespace CommInterfaces
{
    /// <summary>A message whose data field travels over a channel.</summary>
    public partial interface IProtocolMessage
    {
        byte[] DataField { get; set; }
    }

    /// <summary>Request/answer content of the remote-HMI channel.</summary>
    public partial interface ICommunicationContent
    {
    }

    /// <summary>Key/value access to a message's contents.</summary>
    public partial interface IVIO
    {
        bool SetValue(string prop);
        int GetIntValue(string prop);
        string GetStringValue(string prop);
    }

    /// <summary>A memory area reached through a bootloader or debug link.</summary>
    public partial interface IMemoryConnection
    {
        void open();
        void close();
        void read(uint address, uint length, byte[] data);
        void write(uint address, uint length, byte[] data);
        bool sign(uint dataAddress, uint dataLength, uint macAddress);
    }

    /// <summary>A drive channel: serial or TCP, direct or through the HMI server.</summary>
    public partial interface ICommunication
    {
        uint MaxMessageDataSize { get; set; }
        uint MaxBlockDataSize { get; set; }
        int SendReceive(int MsgObject, IProtocolMessage outMessage, IProtocolMessage inMessage, int waittimeInMs);
        int SendWriteWithResponse(int MsgObject, IProtocolMessage outMessage, IProtocolMessage inMessage, int waittimeInMs);
        int SendWrite(int MsgObject, IProtocolMessage outMessage);
        int GetMode();
        void Close();
    }

    /// <summary>Error text reported by a data link.</summary>
    public delegate void ErrorEventDelegate(object sender, string info);

    /// <summary>The byte link below an HMI connection (serial port or TCP socket).</summary>
    public partial interface ICommLink
    {
        event ErrorEventDelegate ErrorInfoEvent;
        bool IsOpen { get; }
        void Open();
        void Close();
        void Write(byte[] data);
        /// <summary>Reads up to count bytes; returns the number read (0 on timeout).</summary>
        int Read(byte[] buffer, int offset, int count, int timeoutMs);
        void DiscardInBuffer();
    }
}
