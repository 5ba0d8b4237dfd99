namespace Recording.Models
{
    /// <summary>
    /// Item queued for an update of a recording.
    /// </summary>
    public interface UpdateItem
    {
    }
}
