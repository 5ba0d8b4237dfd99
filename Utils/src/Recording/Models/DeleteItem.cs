namespace Recording.Models
{
    /// <summary>
    /// Item queued for deletion from a recording.
    /// </summary>
    public interface DeleteItem
    {
    }
}
