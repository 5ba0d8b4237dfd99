using System.Collections.Generic;
using Callbacks;

namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// A device read back from a trend database.
    /// </summary>
    public class Device : IDevice
    {
        public Device()
        {
            Identification = new Dictionary<uint, string>();
        }

        public string DeviceName
        {
            get
            {
                string name;
                return TryGetIdentification(out name, 0) ? name : string.Empty;
            }
        }

        public IDatabase Owner { get; set; }

        public Dictionary<uint, string> Identification { get; set; }

        public System.DateTime DeviceMonitoringStartTime { get; set; }

        public bool TryGetIdentification(out string value, uint key)
        {
            value = null;
            return Identification != null && Identification.TryGetValue(key, out value);
        }
    }
}
