using System.IO;
using System.Threading;

namespace MbootLogic
{
    /// <summary>
    /// What BoardTesterInterface hands to its asynchronous file read: the stream, the buffer read
    /// into, the bytes it is compared with and the event set when the read has ended.
    /// </summary>
    internal class State
    {
        public FileStream FStream;
        public byte[] ReadArray;
        public byte[] WriteArray;
        public ManualResetEvent ManualEvent;

        public State(FileStream stream, byte[] data, ManualResetEvent manualEvent)
        {
            FStream = stream;
            ReadArray = data;
            WriteArray = data;
            ManualEvent = manualEvent;
        }
    }
}
