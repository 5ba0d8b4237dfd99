using System;
using Recording.Models;

namespace Callbacks
{
    /// <summary>
    /// A marked point in time of a recording. The one event model; IEvent and DataItem name it too.
    /// </summary>
    public interface IBreakPoint : BufferItem, DeleteItem
    {
        long Tick { get; }
        string Description { get; set; }
        /// <summary>
        /// Wall-clock time of the mark, 0 when there is none.
        /// </summary>
        UInt32 RealTime { get; }
        BreakPointType Type { get; }
        IDevice Device { get; set; }
    }
}
