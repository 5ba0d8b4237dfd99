using System;
using Callbacks;

namespace Recording.Models
{
    /// <summary>
    /// A break point (event) as stored in a recording.
    /// </summary>
    public class DataItem : IBreakPoint
    {
        public long Tick { get; set; }

        public string Description { get; set; }

        public UInt32 RealTime { get; set; }

        public BreakPointType Type { get; set; }

        public IDevice Device { get; set; }
    }
}
