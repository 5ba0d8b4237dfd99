using System.Collections.Generic;
using Callbacks;

namespace Utils.Core.GUI.Trending.Data
{
    /// <summary>
    /// Raised with a source added to or removed from a collection.
    /// </summary>
    public delegate void DataSourceChangedEvent(IPointDataSourceCollection sender, IPointDataSource pointDataSource);

    /// <summary>
    /// Raised with the signals added to or removed from a source of a collection.
    /// </summary>
    public delegate void DataSourceSignalsChangedEvent(IPointDataSource sender, IList<SignalContext> signals);

    /// <summary>
    /// The sources one chart shows.
    /// </summary>
    public interface IPointDataSourceCollection
    {
        event DataSourceChangedEvent DataSourceAdded;
        event DataSourceChangedEvent DataSourceRemoved;
        event DataSourceSignalsChangedEvent DataSourceSignalsAdded;
        event DataSourceSignalsChangedEvent DataSourceSignalsRemoved;

        IList<IPointDataSource> DataSources { get; }
        PointDataSourceType Type { get; }
        double MinTick { get; }
        double MaxTick { get; }
    }
}
