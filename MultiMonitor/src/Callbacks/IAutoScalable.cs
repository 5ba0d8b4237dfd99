namespace Callbacks
{
    /// <summary>
    /// An item whose range follows the chart's auto scaling.
    /// </summary>
    public interface IAutoScalable
    {
    }
}
