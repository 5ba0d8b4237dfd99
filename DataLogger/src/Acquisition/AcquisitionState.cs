/*
 * Acquisition states, numbered explicitly: Idle 0, Running 1, Frozen 2.
 */
namespace Acquisition
{
    public enum AcquisitionState
    {
        Idle = 0,
        Running = 1,
        Frozen = 2
    }
}
