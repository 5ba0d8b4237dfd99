/*
 * Lists the horizontal axis units: milliseconds, seconds, or NOT_SET.
 */
namespace MultiMonitor.View
{
    public enum HORIZONTAL_AXIS_DISPLAY_UNIT { MILLISECOND, SECOND, NOT_SET }

}
