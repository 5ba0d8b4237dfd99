/*
 * Provides nested types for the MainWindow4 partial class. DateTimeRecord is filled through eight
 * short properties and read through ToBytes, which builds a new array on each read, so later
 * changes do not reach an array already taken. The enums and delegates hold no state; they only
 * fix numbered states and callback shapes.
 */
namespace App.Drives {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    
    
    public partial class MainWindow4 : LiveUserControlBase, IStreamHolder, System.Windows.Markup.IComponentConnector {
        #region Nested type: DateTimeRecord
        
        /// <summary>
        /// Each field is a short with no range check, so any value, including a negative or an
        /// out-of-range month, is kept as given and written out unchanged.
        /// </summary>
        public class DateTimeRecord
        {
            private short second;

            public short Second
            {
                get {
                    return second;
                }

                set {
                    second = value;
                }
            }
            private short minute;

            public short Minute
            {
                get {
                    return minute;
                }

                set {
                    minute = value;
                }
            }
            private short hour;

            public short Hour
            {
                get {
                    return hour;
                }

                set {
                    hour = value;
                }
            }
            private short day;

            public short Day
            {
                get {
                    return day;
                }

                set {
                    day = value;
                }
            }

            private short month;

            public short Month
            {
                get {
                    return month;
                }

                set {
                    month = value;
                }
            }

            private short year;

            public short Year
            {
                get {
                    return year;
                }

                set {
                    year = value;
                }
            }
            private short weekDay;

            public short WeekDay
            {
                get {
                    return weekDay;
                }

                set {
                    weekDay = value;
                }
            }
            private short dayLightSaving;

            public short DayLightSaving
            {
                get {
                    return dayLightSaving;
                }

                set {
                    dayLightSaving = value;
                }
            }

            /// <summary>
            /// Writes each field as two bytes, low byte first, in the order second, minute, hour,
            /// day, month, year, week day, daylight saving; for Year 2024 (0x07E8), data[10] is
            /// 0xE8 and data[11] is 0x07.
            /// </summary>
            public byte[] ToBytes
            {
                get {
                    // Only bytes 0 to 15 are written below, so bytes 16 to 19 keep the zero that
                    // every new byte array starts with.
                    byte[] data = new byte[20];
                    // The byte cast keeps the low eight bits, and the shift in the next line is
                    // arithmetic, so a value of -1 yields 0xFF in both bytes.
                    data[0] = (byte)this.Second;
                    data[1] = (byte)(this.Second >> 8);
                    data[2] = (byte)this.Minute;
                    data[3] = (byte)(this.Minute >> 8);
                    data[4] = (byte)this.Hour;
                    data[5] = (byte)(this.Hour >> 8);
                    data[6] = (byte)this.Day;
                    data[7] = (byte)(this.Day >> 8);
                    data[8] = (byte)this.Month;
                    data[9] = (byte)(this.Month >> 8);
                    data[10] = (byte)this.Year;
                    data[11] = (byte)(this.Year >> 8);
                    data[12] = (byte)this.WeekDay;
                    data[13] = (byte)(this.WeekDay >> 8);
                    data[14] = (byte)this.DayLightSaving;
                    data[15] = (byte)(this.DayLightSaving >> 8);
                    return data;
                }
            }
        }
        #endregion
        #region Delegates
        
        /// <summary>
        /// Handler signature that carries the sender together with a GalbeVan.Drive.
        /// </summary>
        public delegate void DriveEventHandler(object sender, GalbeVan.Drive drive);
        
        /// <summary>
        /// The values are set explicitly, so int conversions give the same numbers even if the
        /// members are reordered.
        /// </summary>
        public enum DisplayMode : int {
            
            Closed = 0,
            
            Open = 1,
        }

        /// <summary>
        /// Fifteen states numbered 0 to 14 with no gaps; casting any other int succeeds without
        /// error but matches no named member.
        /// </summary>
        private enum ViewMode : int {
            
            None = 0,

            Pending = 1,

            Running = 2,

            Paused = 3,

            Complete = 4,

            Failed = 5,

            Skipped = 6,

            Retry = 7,

            Cancelled = 8,

            Queued = 9,

            Deferred = 10,

            TimedOut = 11,

            Aborted = 12,

            Reset = 13,

            Closed = 14,
        }
        
        /// <summary>
        /// Unsorted is 0, so a default CompareResult reads as Unsorted.
        /// </summary>
        private enum CompareResult : int {
            
            Unsorted = 0,

            Ascending = 1,

            Descending = 2,
        }

        /// <summary>
        /// Every delegate here except FailureCallback and CompareRowsCheck takes no arguments and
        /// returns nothing, so they differ only in name and any such method fits each of them.
        /// </summary>
        private delegate void ProgressCallback();
        
        private delegate void CancelCallback();
        
        private delegate void CloseCallback();
        
        private delegate void RefreshCallback();

        private delegate void ResetCallback();
        
        /// <summary>
        /// Takes a list of failure rows and returns a nullable bool, which allows three outcomes:
        /// true, false or null.
        /// </summary>
        private delegate System.Nullable<bool> FailureCallback(System.Collections.Generic.List<RendaNia.UIComponents.FailureRow> rows);

        private delegate System.Nullable<bool> CompareRowsCheck(System.Collections.Generic.List<RendaNia.UIComponents.CompareRow> rows);

        private delegate void SaveCallback();

        private delegate void DispatchCallback();
        
        private delegate void DispatchAction();
        
        private delegate void ExportCallback();
        
        private delegate void ClearCallback();
        
        private delegate void UpdateCallback();
        
        private delegate void RefreshStatusCallback();
        
        private delegate void ApplyCallback();
        
        private delegate void ValidateCallback();
        
        private delegate void NotifyCallback();
        #endregion
    }
}
