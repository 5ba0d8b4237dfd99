using System.Collections.Generic;
using System.Collections.ObjectModel;
using Callbacks;
using Recording.Models;
using Utils.Core.GUI.Trending.Utils;

namespace Utils.Core.GUI.Trending.Data
{
    /// <summary>
    /// Raised when a source has new points to load.
    /// </summary>
    public delegate void PointsChangedEvent(IPointDataSource sender);

    /// <summary>
    /// Hands the points a source loaded for a signal.
    /// </summary>
    public delegate void SignalPointsReadEvent(IPointDataSource sender, SignalContext signal, IList<SamplePoint> points);

    /// <summary>
    /// Raised with the signals added to or removed from a source.
    /// </summary>
    public delegate void SignalsChangedEvent(IPointDataSource sender, IList<SignalContext> signals);

    /// <summary>
    /// A source of the points of one or more signals, with their devices and break points. Ticks
    /// are in PointTickUnit.
    /// </summary>
    public interface IPointDataSource
    {
        event PointsChangedEvent PointsChanged;
        event SignalsChangedEvent SignalsAdded;
        event SignalsChangedEvent SignalsRemoved;

        string Description { get; }
        PointDataSourceType Type { get; }
        TickUnit PointTickUnit { get; }
        double MinTick { get; }
        double MaxTick { get; }
        ObservableCollection<IDevice> Devices { get; }
        ObservableCollection<SignalContext> Signals { get; }
        ObservableCollection<IBreakPoint> BreakPoints { get; }

        /// <summary>
        /// Loads the points of a signal between two ticks and hands them to the callback.
        /// </summary>
        void GetPoints(SignalContext signal, double from, double to, SignalPointsReadEvent callback);
    }
}
