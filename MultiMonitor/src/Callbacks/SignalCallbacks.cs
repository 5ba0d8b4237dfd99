/*
 * Declares two callback shapes: one hands over a data source with its updated signal list, the
 * other passes a single signal.
 */
using System.Collections.Generic;
using MultiMonitor.VM;

namespace Callbacks
{
    internal delegate void SignalsUpdatedHandler(PointDataSourceVM sender, IList<SignalVM> signals);

    internal delegate void SignalHandler(SignalVM s);
}
