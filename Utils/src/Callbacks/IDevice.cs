using System.Collections.Generic;
using Utils.Core.IO.Monitoring;
using Recording.Models;

namespace Callbacks
{
    /// <summary>
    /// A device whose signals are monitored. The one device model; DeviceInfo and Device name it too.
    /// </summary>
    public interface IDevice : BufferItem, UpdateItem
    {
        string DeviceName { get; }

        /// <summary>
        /// The recording the device is stored in.
        /// </summary>
        IDatabase Owner { get; set; }

        /// <summary>
        /// Identification entries of the device by key.
        /// </summary>
        Dictionary<uint, string> Identification { get; set; }

        /// <summary>
        /// When the monitoring of the device started.
        /// </summary>
        System.DateTime DeviceMonitoringStartTime { get; set; }
    }
}
