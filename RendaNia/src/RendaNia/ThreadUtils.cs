/*
 * Masks a thread state down to its Unstarted, Stopped, WaitSleepJoin, AbortRequested and Aborted
 * flags.
 */
using System.Threading;

namespace RendaNia
{
    public static class ThreadUtils
    {
        public static System.Threading.ThreadState CheckThreadState(System.Threading.ThreadState ts)
        {
            // Background | WaitSleepJoin gives WaitSleepJoin; Background alone gives 0, which is
            // Running.
            return ts & (System.Threading.ThreadState.Unstarted | System.Threading.ThreadState.Stopped | System.Threading.ThreadState.WaitSleepJoin | System.Threading.ThreadState.AbortRequested | System.Threading.ThreadState.Aborted);
        }
    }
}
