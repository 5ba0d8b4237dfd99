using System.Collections.Generic;
using Callbacks;
using Utils.Core.IO.Monitoring.Enums;

namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// A signal read back from a trend database.
    /// </summary>
    public class Variable : SignalContext
    {
        public Variable()
        {
            Visible = true;
        }

        public string Name { get; set; }
        public string Unit { get; set; }
        public uint VariableModule { get; set; }
        public uint VariableTable { get; set; }
        public uint VariableRow { get; set; }
        public uint VariableID { get; set; }
        public SignalType Type { get; set; }
        public uint Decimals { get; set; }
        public uint DataType { get; set; }
        public bool Visible { get; set; }
        public IList<SignalContext> Signals { get; set; }
        public int Position { get; set; }
        public IDevice Device { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double MonitorMin { get; set; }
        public double MonitorMax { get; set; }
        public int Color { get; set; }
        public string Symbol { get; set; }
        public double AuxLineFirstPosition { get; set; }
        public double AuxLineSecondPosition { get; set; }
        public bool AuxLinesVisible { get; set; }
        public uint GridPosition { get; set; }
        public bool Deleted { get; set; }
        public double XOffset { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
    }
}
