/*
 * Enumerates signal kinds, with Unknown as the zero default.
 */
namespace Utils.Core.IO.Monitoring.Enums
{
    /// <summary>
    /// Signal type.
    /// </summary>
    public enum SignalType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Values are implicit and follow declaration order (Application is 1, MenuIndex is 12), so
        /// reordering members shifts them.
        /// </summary>
        Application,
        Firmware,
        MenuParameter,
        MenuValue,
        Virtual,
        Field,
        VirtualPort0,
        Item,
        ObsItem,
        MenuId,
        MenuIndex
    }
}
