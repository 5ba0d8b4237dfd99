/*
 * Holds a chart marker's position, offset, time, description and marker flag, and turns them into
 * a tick record for a device. ToRecord creates that record once and overwrites its fields on each
 * call, so Entry is null until ToRecord runs and then shows the latest conversion.
 */
using System;

namespace Charting
{
    public class ChartMarker {
        /// <summary>
        /// Created lazily by ToRecord and then reused, so every call hands back the same instance.
        /// </summary>
        private TickRecord record;
        private double position;
        private double offset;
        private DateTime time;
        private string description;
        private bool isMarker;

        public ChartMarker(double position, double offset, DateTime time, string description, bool isMarker) {
            Position = position;
            Offset = offset;
            Time = time;
            Description = description;
            IsMarker = isMarker;
        }

        public double Position {
            get {
                return position;
            }
            set {
                position = value;
            }
        }

        public double Offset {
            get {
                return offset;
            }
            set {
                offset = value;
            }
        }

        public DateTime Time {
            get {
                return time;
            }
            set {
                time = value;
            }
        }

        public string Description {
            get {
                return description;
            }
            set {
                description = value;
            }
        }

        public bool IsMarker {
            get {
                return isMarker;
            }
            set {
                isMarker = value;
            }
        }

        public ChartRecord Entry {
            get {
                return record;
            }
        }

        public ChartRecord ToRecord(DeviceInfo device) {
            if (record == null) {
                record = new TickRecord();
            }

            uint realTime = TimeConverter.ToRealTime(Time);
            record.Description = Description;
            // Position is scaled by a factor read from resources; the cast to long truncates
            // toward zero, so a product of 12.9 becomes 12 and -12.9 becomes -12.
            record.Tick = (long)(Position * ResourceReader.ReadDouble(4));
            record.RealTime = realTime;
            record.Device = device;

            // The event kind also comes from resources, read from one entry for markers and from
            // another for everything else.
            if (IsMarker) {
                record.Type = (EventKind)ResourceReader.ReadInt32(12);
            } else {
                record.Type = (EventKind)ResourceReader.ReadInt32(16);
            }


            return record;
        }
    }
}
