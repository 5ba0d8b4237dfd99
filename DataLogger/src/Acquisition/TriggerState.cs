/*
 * Trigger progress states, from Idle through Running and PostTrigging to Trigged.
 */
namespace Acquisition
{
    public enum TriggerState
    {
        Idle = 0,
        Running = 1,
        PostTrigging = 2,
        Trigged = 3
    }
}
