/*
 * Two run states, numbered explicitly: Idle is 0 and Running is 1.
 */
namespace Acquisition
{
    public enum RunState
    {
        Idle = 0,
        Running = 1
    }
}
