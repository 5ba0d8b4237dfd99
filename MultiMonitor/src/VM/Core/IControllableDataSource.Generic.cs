/*
 * Adds a strongly typed Device property to the controllable data source contract.
 */
namespace MultiMonitor.VM.Core
{
    public interface IControllableDataSource<TDevice> : IControllableDataSource
    {
        TDevice Device { get; }
    }
}
