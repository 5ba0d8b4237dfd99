namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// The schema version read from a trend database; -1 on error, 0 when there is none.
    /// </summary>
    public interface IDatabaseLookup
    {
        int Version { get; }
    }
}
