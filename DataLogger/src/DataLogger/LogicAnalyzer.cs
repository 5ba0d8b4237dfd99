using System;
using System.ComponentModel.Design;
using FileHandler;

namespace DataLogger
{
    #region Enum Types MainState, TriggerState and BufferState

    // Main state values
    public enum MainState
    {
        /// <summary>
        /// Idle is 0, so an unassigned MainState field starts out as Idle.
        /// </summary>
        Idle      = 0,            // Logic analyzer is idle
        Running   = 1            // Logic analyzer is running
    }

    // Trigger state values
    public enum TriggerState
    {
        Idle         = 0,        // Trigger is idle - RT not with us
        Running      = 1,        // Trigger is running - RT with us
        PostTrigging = 2,        // Trigger is in post trigging
        Trigged      = 3         // Trigger is triugged and block of data in buffer
    }

    // Buffer state values
    public enum BufferState
    {
        Idle      = 0,           // Buffer is idle
        Running   = 1,           // Buffer is running - RT with us
        Frozen    = 2            // Buffer is frozen - RT not with us
    }

    // Trigger configuration values
    public enum TriggerMode
    {
        /// <summary>
        /// Single is 0, so an unassigned TriggerMode field starts out as Single.
        /// </summary>
        Single    = 0,           // Oscilloscope trigger single mode
        Auto      = 1            // Oscilloscope trigger Auto mode
    }

    // Available DSCLogger operators
    public enum OperatorType
    {
        /// <summary>
        /// No values are given here, so each member's number follows its position (Rising = 0,
        /// Falling = 1, up to GreaterThanOneOrLessThanTwo = 9); inserting or reordering members
        /// renumbers every member after that point.
        /// </summary>
        Rising,           // signal is rising
        Falling,          // signal is falling
        GreaterOrEqual,   // signal is greater or equal to threshold
        GreaterThan,      // signal is greater than threshold
        LessOrEqual,      // signal is less or equal to threshold
        LessThan,         // signal is less than threshold
        Equal,            // signal is equal to threshold
        Different,        // signal is different than threshold
        /// <summary>
        /// Both parts must hold, so a signal can only match when threshold one is above threshold
        /// two; otherwise no value can satisfy it.
        /// </summary>
        LessThanOneAndGreaterThanTwo,   // Signal is less than threshold one and greater than threshold two
        GreaterThanOneOrLessThanTwo     // Signal is greater than threshold one or less than threshold two
    }

    // Memory Type
    public enum MemoryType
    {
        /// <summary>
        /// RAM is 0, so an unassigned MemoryType field starts out as RAM.
        /// </summary>
        RAM = 0,
        Flash = 1
    }

    #endregion
}
