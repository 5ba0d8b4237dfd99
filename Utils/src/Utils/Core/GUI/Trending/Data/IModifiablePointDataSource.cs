using Callbacks;

namespace Utils.Core.GUI.Trending.Data
{
    /// <summary>
    /// A point source whose signals can be added and removed.
    /// </summary>
    public interface IModifiablePointDataSource : IPointDataSource
    {
        void AddSignal(SignalContext signal);
        void RemoveSignal(SignalContext signal);
    }
}
