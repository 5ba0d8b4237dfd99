namespace Callbacks
{
    /// <summary>
    /// An item that belongs to a device.
    /// </summary>
    public interface IDeviceItem
    {
        IDevice Device { get; set; }
    }
}
