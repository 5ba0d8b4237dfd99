namespace Callbacks
{
    /// <summary>
    /// An item the chart's rulers read values from.
    /// </summary>
    public interface IRulerSource
    {
    }
}
