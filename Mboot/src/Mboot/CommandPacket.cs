namespace Mboot
{
    /// <summary>
    /// A received command payload before it is matched with its definition: the code and the
    /// raw parameter area.
    /// </summary>
    public class CommandPacket
    {
        private ushort m_code;
        private byte[] m_parameters;

        public CommandPacket(ushort code, byte[] parameters)
        {
            m_code = code;
            m_parameters = parameters;
        }

        public ushort Code
        {
            get { return m_code; }
        }

        public byte[] Parameters
        {
            get { return m_parameters; }
        }
    }
}
