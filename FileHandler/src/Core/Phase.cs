/*
 * Names four states, visible only inside this assembly: idle, running, paused and stopped.
 */
namespace Core
{
    internal enum Phase
    {Idle,
Running,
Paused,
Stopped,
}
}
