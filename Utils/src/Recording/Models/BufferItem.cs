namespace Recording.Models
{
    /// <summary>
    /// Item queued for insertion into a recording.
    /// </summary>
    public interface BufferItem
    {
    }
}
