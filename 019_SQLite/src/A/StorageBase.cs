namespace A
{
    /// <summary>
    /// Base of the trend database storages.
    /// </summary>
    public abstract class StorageBase
    {
    }
}
