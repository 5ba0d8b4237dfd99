/*
 * Trigger modes, numbered explicitly: Single is 0 and Auto is 1.
 */
namespace Acquisition
{
    using System;

    public enum TriggerMode
    {
        Single = 0,
        Auto = 1
    }
}
