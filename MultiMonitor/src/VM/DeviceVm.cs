using System.Collections.Generic;
using Utils.Core.IO.Monitoring;
using Callbacks;

namespace MultiMonitor.VM
{
    /// <summary>
    /// A device of a point source as shown in the chart; Offset shifts its points and break points
    /// in time (seconds).
    /// </summary>
    public class DeviceVm : ViewModelBase, IDevice
    {
        private readonly IDevice original;
        private readonly PointDataSourceVM owner;
        private double offset;

        public DeviceVm(PointDataSourceVM owner, IDevice original)
        {
            this.owner = owner;
            this.original = original;
        }

        public IDevice Original
        {
            get { return original; }
        }

        public PointDataSourceVM Owner
        {
            get { return owner; }
        }

        public double Offset
        {
            get { return offset; }
            set
            {
                offset = value;
                NotifyPropertyChanged(() => Offset);
            }
        }

        public string DeviceName
        {
            get { return original.DeviceName; }
        }

        IDatabase IDevice.Owner
        {
            get { return original.Owner; }
            set { original.Owner = value; }
        }

        public Dictionary<uint, string> Identification
        {
            get { return original.Identification; }
            set { original.Identification = value; }
        }

        public System.DateTime DeviceMonitoringStartTime
        {
            get { return original.DeviceMonitoringStartTime; }
            set { original.DeviceMonitoringStartTime = value; }
        }
    }
}
