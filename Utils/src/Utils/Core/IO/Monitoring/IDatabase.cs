namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// One recording in a trend database: its row id and description.
    /// </summary>
    public interface IDatabase
    {
        long DatabaseID { get; set; }
        string Description { get; set; }
    }
}
