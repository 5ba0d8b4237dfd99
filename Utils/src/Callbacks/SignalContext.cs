using System.Collections.Generic;
using Recording.Models;
using Utils.Core.IO.Monitoring.Enums;

namespace Callbacks
{
    /// <summary>
    /// A monitored signal (variable) of a device: what the chart shows and the trend database
    /// stores. The one signal model; ISignal, Signal and IVariable name it too.
    /// </summary>
    public interface SignalContext : BufferItem, UpdateItem
    {
        string Name { get; }
        string Unit { get; }
        uint VariableModule { get; }
        uint VariableTable { get; }
        uint VariableRow { get; }
        uint VariableID { get; }
        SignalType Type { get; }
        uint Decimals { get; }
        uint DataType { get; }
        bool Visible { get; }
        IList<SignalContext> Signals { get; set; }
        int Position { get; set; }
        IDevice Device { get; set; }
        double Min { get; set; }
        double Max { get; set; }
        double MonitorMin { get; set; }
        double MonitorMax { get; set; }
        int Color { get; set; }
        string Symbol { get; set; }
        double AuxLineFirstPosition { get; set; }
        double AuxLineSecondPosition { get; set; }
        bool AuxLinesVisible { get; set; }
        uint GridPosition { get; set; }
        bool Deleted { get; set; }
        double XOffset { get; set; }
        double MaxValue { get; set; }
        double MinValue { get; set; }
    }
}
