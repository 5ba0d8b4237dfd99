using System;

namespace App.Drives
{
    /// <summary>
    /// Whether a channel's samples are checked against its trigger. None leaves the channel
    /// untriggered; Single stops the checks of the whole sampler at the first hit.
    /// </summary>
    public enum TriggerMode
    {
        None,
        Single
    }

    /// <summary>
    /// The condition a channel's trigger waits for: the value crossing TriggerLimit upwards or
    /// downwards, or changing faster than TriggerLimit per second over TriggerDerivateTimeSec.
    /// </summary>
    public enum TriggerKind
    {
        RisingEdge,
        FallingEdge,
        Derivative
    }

    /// <summary>
    /// Turns enum values into their names for the channel XML and back.
    /// </summary>
    public static class EnumConverter<T> where T : struct
    {
        public static string ConvertToString(T value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Text that names no member gives the default value (the first member).
        /// </summary>
        public static T ConvertFromString(string text)
        {
            T value;
            return Enum.TryParse(text, true, out value) ? value : default(T);
        }
    }

    /// <summary>
    /// The clock the sampler paces its reads by and stamps its samples with, in milliseconds.
    /// </summary>
    public interface ITimeSource
    {
        bool Started { get; }
        double CurrentTimeMs { get; }
        void Start();
    }
}
