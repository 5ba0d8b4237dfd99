// Stand-in for the maker's communication framework: the types that some callers reach under the
// VFC.* namespace names. Each is the same contract as the one in the plain namespace (it derives
// from it), so an object made under one name passes where the other is expected.
namespace VFC.CommInterfaces
{
    public partial interface ICommunication : global::CommInterfaces.ICommunication { }
    public partial interface IVIO : global::CommInterfaces.IVIO { }
    public partial interface ICommunicationContent : global::CommInterfaces.ICommunicationContent { }
}

namespace VFC.Serial
{
    [System.Serializable]
    public partial class SerialPortSettings : global::Serial.SerialPortSettings
    {
        public SerialPortSettings() { }
        public SerialPortSettings(string portName, int baudRate) : base(portName, baudRate) { }
    }
}
