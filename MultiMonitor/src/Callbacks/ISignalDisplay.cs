namespace Callbacks
{
    /// <summary>
    /// An item drawn in the chart for a signal's source: a signal or a break point.
    /// </summary>
    public interface ISignalDisplay
    {
    }
}
