namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// Base of the trend database storages.
    /// </summary>
    public abstract class StorageBase
    {
    }
}
