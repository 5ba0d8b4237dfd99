namespace Protocol
{
    /// <summary>
    /// A byte store that a property container is read from and written to.
    /// </summary>
    public interface StorageBase
    {
        void ReadRange(uint offset, uint size, byte[] data);
        void WriteRange(uint offset, uint size, byte[] data);
        bool IsCompatible(uint offset, uint size, uint option);
        void Flush();
        void Close();
    }
}
