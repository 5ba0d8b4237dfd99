using System.Collections.Generic;

namespace MultiMonitor.VM
{
    /// <summary>
    /// The zoom steps taken in the chart, so that each can be undone, the latest first.
    /// </summary>
    public class ZoomService
    {
        private readonly Stack<ZoomRequest> history = new Stack<ZoomRequest>();

        public void AddDeltaHistory(ZoomRequest request)
        {
            history.Push(request);
        }

        public bool HasHistory()
        {
            return history.Count > 0;
        }

        /// <summary>
        /// Takes the latest step off the history; null when there is none.
        /// </summary>
        public ZoomRequest Prev()
        {
            return history.Count > 0 ? history.Pop() : null;
        }
    }
}
