/*
 * Serializable enums for monitor signals. Each member's XmlEnum name matches its identifier, so
 * XmlSerializer writes and reads that text rather than the number. Every enum gives 0 to
 * Undefined, which is what an unset field holds.
 */
namespace DCT.Monitoring.Enums {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Type of monitor signal.
    /// </summary>
    [Serializable]
    public enum MonitorSignalType
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        [XmlEnum("Undefined")]
        Undefined = 0,
        /// <summary>
        /// Parameter.
        /// </summary>
        [XmlEnum("Parameter")]
        Parameter = 1,
        /// <summary>
        /// Value.
        /// </summary>
        [XmlEnum("Value")]
        Value = 2,
        /// <summary>
        /// Firmware.
        /// </summary>
        [XmlEnum("Firmware")]
        Firmware = 3,
        /// <summary>
        /// Application.
        /// </summary>
        [XmlEnum("Application")]
        Application = 4,
    }

    [Serializable]
    public enum ShowValueType
    {
        [XmlEnum("Undefined")]
        Undefined = 0,
        [XmlEnum("Decimal")]
        Decimal = 1,
        [XmlEnum("Hexadecimal")]
        Hexadecimal = 2,
        [XmlEnum("Binary")]
        Binary = 3
    }

    /// <summary>
    /// Saved XML holds the XmlEnum string, not the identifier, so a member can be renamed safely
    /// only while its string stays the same.
    /// </summary>
    [Serializable]
    public enum TriggerTypes
    {
        [XmlEnum("Undefined")]
        Undefined = 0,
        [XmlEnum("Rising")]
        Rising = 1,
        [XmlEnum("Falling")]
        Falling = 2,
        [XmlEnum("Derivate")]
        Derivate = 3
    }
}
