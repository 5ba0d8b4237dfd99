// Stand-in for the target description of the maker's communication framework
// (VFC.CommInterfaces.TargetInfo and ConnectionInfo): the device a SUT project programs and the
// interface it is reached through. Only what SUT reads.
namespace VFC.CommInterfaces
{
    public partial class ConnectionInfo
    {
        public enum InterfaceKind
        {
            None,
            Serial,
            Ethernet
        }

        public InterfaceKind Kind { get; set; }

        /// <summary>
        /// The port name (serial) or host address (Ethernet).
        /// </summary>
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// The baud rate (serial) or port number (Ethernet).
        /// </summary>
        public string Parameter { get; set; } = string.Empty;
    }

    public partial class TargetInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Identifier { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public ConnectionInfo Connection { get; set; } = new ConnectionInfo();
    }
}
