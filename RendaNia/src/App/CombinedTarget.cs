namespace App
{
    /// <summary>
    /// Owner of a recent-items menu that shows both lists: it opens the primary list's entries and
    /// takes the secondary list's text.
    /// </summary>
    public interface CombinedTarget : IMessageHandler, ITextSink
    {
    }
}
