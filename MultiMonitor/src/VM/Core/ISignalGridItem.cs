/*
 * Lets a grid row report whether it is a signal, a device or a selector.
 */
namespace MultiMonitor.VM.Core
{
    public interface ISignalGridItem
    {
        bool IsSignal { get; }
        bool IsDevice { get; }
        bool IsSelector { get; }
    }
}
