/*
 * A two-value switch, with Disabled as 0 and Enabled as 1 by default numbering.
 */
namespace Acquisition
{
    public enum EnableFlag
    {
        Disabled,
        Enabled
    }
}
