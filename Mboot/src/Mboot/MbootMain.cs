using System;

namespace Mboot
{
    /// <summary>
    /// The calls MbootLogic makes on the session, in the names it uses.
    /// </summary>
    public partial class MbootMain
    {
        /// <summary>
        /// True when frames to and from the current level carry the CRC-16 trailer.
        /// </summary>
        public bool CRCUsed
        {
            get { return protocol.CrcUsed; }
            set { protocol.CrcUsed = value; }
        }

        public ScriptCommandFrame GetSriptCommandFrame(string name)
        {
            return CreateFrame(name);
        }

        public ScriptCommandFrame GetSriptCommandFrame(ushort code)
        {
            return CreateFrame(code);
        }

        public void SendMessage(TransportFrame frame)
        {
            frame.Crc = CRCUsed;
            EnqueueResponse(frame);
        }

        public bool ResetAndHandShake(string resetCommand, int timeout)
        {
            return ProcessCommand(resetCommand, timeout);
        }

        /// <summary>
        /// Sets the host port to the baud rate the first module was switched to.
        /// </summary>
        public void ChangeHostBaudRate(string baudRate)
        {
            PortSettings settings = (PortSettings)port.GetSettings();
            settings.BaudRate = Convert.ToInt32(baudRate);
            port.ApplySettings(settings);
        }
    }
}
