namespace Callbacks
{
    /// <summary>
    /// A signal read live from its device; CurrentValue is null until a value has been read.
    /// </summary>
    public interface ISignalOnline
    {
        double? CurrentValue { get; }
    }
}
