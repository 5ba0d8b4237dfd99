/*
 * Holds the configuration and live state of one monitored channel, and the same object serves as a
 * signal context for the monitoring callbacks. Almost every member is a property over a private
 * field with no checks or side effects, so limits, trigger settings and scaled ranges are read
 * back exactly as written. The constructor fixes the name and device and takes the initial
 * visibility from the constant pool. The two trigger enums reach XML through string mirror
 * properties that EnumConverter translates in both directions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Xml.Serialization;
using Callbacks;
using Utils.Core.IO.Monitoring.Enums;
using ISignal = Callbacks.SignalContext;
using ChannelKind = Utils.Core.IO.Monitoring.Enums.SignalType;
namespace App.Drives
{
    /// <summary>
    /// Derives from ObservableBase, but none of the setters below call any base member, so
    /// assigning a property here raises nothing by itself.
    /// </summary>
    public class ChannelSettings : ObservableBase, ISignal
    {
        /// <summary>
        /// The property stores and returns this reference as given, so a list assigned from outside
        /// is the same list later read back, and changes through either side are seen by both.
        /// </summary>
        private IList<ISignal> signals;
        /// <summary>
        /// Plain int with no range check; negative values are accepted as stored.
        /// </summary>
        private int position;
        private IDevice device;
        private string name;
        private string unit;
        /// <summary>
        /// Together with the table, row and id fields below, these unsigned numbers address the
        /// channel's variable; all start at 0 and can only be changed from inside the assembly.
        /// </summary>
        private uint variableModule;
        private uint variableTable;
        private uint variableRow;
        private uint variableId;
        private ChannelKind type;
        /// <summary>
        /// Unsigned, so a negative decimal count cannot be stored.
        /// </summary>
        private uint decimals;
        private uint dataType;
        /// <summary>
        /// Min/Max, MonitorMin/MonitorMax, AutoScaledMin/AutoScaledMax and MinValue/MaxValue are
        /// four independent pairs; no code here keeps a minimum below its maximum or links one pair
        /// to another.
        /// </summary>
        private double min;
        private double max;
        private double monitorMin;
        private double monitorMax;
        /// <summary>
        /// Kept as a raw int; no conversion to or from a colour type happens in this class.
        /// </summary>
        private int color;
        private string symbol;
        private double auxLineFirstPosition;
        private double auxLineSecondPosition;
        private bool auxLinesVisible;
        private uint gridPosition;

        /// <summary>
        /// Runtime state from here down, as opposed to the addressing and display settings above.
        /// </summary>
        private bool deleted;
        private bool visible;
        private double xOffset;
        private bool isSignalChanged;
        private bool highLight;
        private double autoScaledMax;
        private double autoScaledMin;
        /// <summary>
        /// Both trigger fields start at their enum's default value until assigned or read from XML.
        /// </summary>
        private TriggerMode triggerMode;
        private TriggerKind triggerType;
        private double triggerLimit;
        private double triggerDerivateTimeSec;
        private double triggerDerivateValue;
        /// <summary>
        /// Nullable, unlike the trigger and min/max doubles, so "no value" can be told apart from
        /// 0.
        /// </summary>
        private double? currentValue;
        private double? derivateTimeSec;
        private double maxValue;
        private double minValue;

        /// <summary>
        /// The name is fixed here because its setter is private; no other member can change it
        /// after construction.
        /// </summary>
        public ChannelSettings(IDevice device, string name)
        {
            Name = name;
            Device = device;
            // Any non-zero pooled value makes the channel visible. Visible has a private setter
            // and no other member assigns it, so the value read here stays for the object's
            // lifetime.
            Visible = ConstantPool.ReadInt32(5376) != 0;
        }

        public IList<ISignal> Signals
        {
            get
            {
                return signals;
            }
            set
            {
                signals = value;
            }
        }

        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }
        /// <summary>
        /// Device
        /// </summary>
        public IDevice Device
        {
            get
            {
                return device;
            }
            // The signal model lets the recording set the device it stores the signal under.
            set
            {
                device = value;
            }
        }
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }
        /// <summary>
        /// Unit
        /// </summary>
        public string Unit
        {
            get
            {
                return unit;
            }
            // Internal setter: code in the same assembly can change Unit, while callers outside
            // see it as read-only. The variable-addressing, Type, Decimals and DataType properties
            // below follow the same rule.
            internal set
            {
                unit = value;
            }
        }
        /// <summary>
        /// VariableModule
        /// </summary>
        public uint VariableModule
        {
            get
            {
                return variableModule;
            }
            internal set
            {
                variableModule = value;
            }
        }
        /// <summary>
        /// VariableTable
        /// </summary>
        public uint VariableTable
        {
            get
            {
                return variableTable;
            }
            internal set
            {
                variableTable = value;
            }
        }
        /// <summary>
        /// VariableRow
        /// </summary>
        public uint VariableRow
        {
            get
            {
                return variableRow;
            }
            internal set
            {
                variableRow = value;
            }
        }
        /// <summary>
        /// VariableID
        /// </summary>
        public uint VariableID
        {
            get
            {
                return variableId;
            }
            internal set
            {
                variableId = value;
            }
        }
        /// <summary>
        /// Type
        /// </summary>
        public ChannelKind Type
        {
            get
            {
                return type;
            }
            // Changing Type does not touch Decimals or DataType; each is set on its own.
            internal set
            {
                type = value;
            }
        }
        /// <summary>
        /// Decimals
        /// </summary>
        public uint Decimals
        {
            get
            {
                return decimals;
            }
            internal set
            {
                decimals = value;
            }
        }
        /// <summary>
        /// DataType
        /// </summary>
        public uint DataType
        {
            get
            {
                return dataType;
            }
            internal set
            {
                dataType = value;
            }
        }
        /// <summary>
        /// Min
        /// </summary>
        public double Min
        {
            get
            {
                return min;
            }
            // Accepts any double, including one above Max; nothing is recomputed when it changes.
            set
            {
                min = value;
            }
        }
        /// <summary>
        /// Max
        /// </summary>
        public double Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }
        /// <summary>
        /// MonitorMin
        /// </summary>
        public double MonitorMin
        {
            get
            {
                return monitorMin;
            }
            // Stored separately from Min and Max, so the monitor range can differ from the channel
            // range.
            set
            {
                monitorMin = value;
            }
        }
        /// <summary>
        /// MonitorMax
        /// </summary>
        public double MonitorMax
        {
            get
            {
                return monitorMax;
            }
            set
            {
                monitorMax = value;
            }
        }
        /// <summary>
        /// Color
        /// </summary>
        public int Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                symbol = value;
            }
        }
        /// <summary>
        /// Horizontal line 1
        /// </summary>
        public double AuxLineFirstPosition
        {
            get
            {
                return auxLineFirstPosition;
            }
            // Each auxiliary line position is stored on its own; the two positions may be given in
            // any order and are not kept apart.
            set
            {
                auxLineFirstPosition = value;
            }
        }
        /// <summary>
        /// Horizontal line 2
        /// </summary>
        public double AuxLineSecondPosition
        {
            get
            {
                return auxLineSecondPosition;
            }
            set
            {
                auxLineSecondPosition = value;
            }
        }
        /// <summary>
        /// auxline visible
        /// </summary>
        public bool AuxLinesVisible
        {
            get
            {
                return auxLinesVisible;
            }
            // One flag covers both auxiliary lines; there is no per-line visibility.
            set
            {
                auxLinesVisible = value;
            }
        }

        /// <summary>
        /// GridPosition
        /// </summary>
        public uint GridPosition
        {
            get
            {
                return gridPosition;
            }
            set
            {
                gridPosition = value;
            }
        }

        /// <summary>
        /// deleted
        /// </summary>
        public bool Deleted
        {
            get
            {
                return deleted;
            }
            // Only records the flag; the object is not removed from Signals or anywhere else when
            // it is set.
            set
            {
                deleted = value;
            }
        }
        /// <summary>
        /// visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            // Private setter; only the constructor writes it.
            private set
            {
                visible = value;
            }
        }
        /// <summary>
        /// x-offset.
        /// </summary>
        public double XOffset
        {
            get
            {
                return xOffset;
            }
            // Settable as the signal model requires; the multi-monitoring view keeps it at 0.
            set
            {
                xOffset = value;
            }
        }
        /// <summary>
        /// Flag to set a changed signal
        /// </summary>
        public bool signalChanged
        {
            get
            {
                return isSignalChanged;
            }
            // Nothing in this class clears the flag, so it stays true until a caller sets it back
            // to false.
            set
            {
                isSignalChanged = value;
            }
        }
        /// <summary>
        /// True if the signal is the active one.
        /// </summary>
        public bool HighLight
        {
            get
            {
                return highLight;
            }
            // A plain flag; setting it on one channel does not clear it on the others in Signals.
            set
            {
                highLight = value;
            }
        }

        /// <summary>
        /// The computed Max value.
        /// </summary>
        public double AutoScaledMax
        {
            get
            {
                return autoScaledMax;
            }
            // Written by whatever computes the auto-scaled range; the class itself derives nothing
            // from Min, Max or MinValue/MaxValue.
            set
            {
                autoScaledMax = value;
            }
        }

        /// <summary>
        /// The computed Min value.
        /// </summary>
        public double AutoScaledMin
        {
            get
            {
                return autoScaledMin;
            }
            set
            {
                autoScaledMin = value;
            }
        }

        /// <summary>
        /// Keeps the enum itself out of XML so that only the string mirror below is written;
        /// without it both properties would claim the element name "TriggerMode".
        /// </summary>
        [XmlIgnore]
        public TriggerMode TriggerMode
        {
            get
            {
                return triggerMode;
            }
            set
            {
                triggerMode = value;
            }
        }
        [XmlElement("TriggerMode")]
        public string TriggerModeAsString
        {
            // Reading converts the current enum to text; writing parses the text and goes through
            // the TriggerMode setter, so deserializing the element fills triggerMode.
            get { return EnumConverter<TriggerMode>.ConvertToString(TriggerMode); }
            set { TriggerMode = EnumConverter<TriggerMode>.ConvertFromString(value); }
        }
        /// <summary>
        /// Same split as TriggerMode: the enum is ignored and the string property below carries it
        /// under the element "TriggerType".
        /// </summary>
        [XmlIgnore]
        public TriggerKind TriggerType
        {
            get
            {
                return triggerType;
            }
            set
            {
                triggerType = value;
            }
        }
        [XmlElement("TriggerType")]
        public string TriggerTypeAsString
        {
            // Both directions pass through TriggerType, so the XML text and the enum field never
            // hold separate values.
            get { return EnumConverter<TriggerKind>.ConvertToString(TriggerType); }
            set { TriggerType = EnumConverter<TriggerKind>.ConvertFromString(value); }
        }

        /// <summary>
        /// A single threshold value; no check ties it to Min/Max or to the trigger type.
        /// </summary>
        public double TriggerLimit
        {
            get
            {
                return triggerLimit;
            }
            set
            {
                triggerLimit = value;
            }
        }

        /// <summary>
        /// Stored as given in seconds; zero or negative values are not rejected here.
        /// </summary>
        public double TriggerDerivateTimeSec
        {
            get
            {
                return triggerDerivateTimeSec;
            }
            set
            {
                triggerDerivateTimeSec = value;
            }
        }

        public double TriggerDerivateValue
        {
            get
            {
                return triggerDerivateValue;
            }
            set
            {
                triggerDerivateValue = value;
            }
        }
        /// <summary>
        /// Holds whatever the caller last assigned, including null; the class never updates it or
        /// compares it with TriggerLimit.
        /// </summary>
        public double? CurrentValue
        {
            get
            {
                return currentValue;
            }
            set
            {
                currentValue = value;
            }
        }
        /// <summary>
        /// Nullable like CurrentValue, and separate from TriggerDerivateTimeSec; the two are never
        /// compared or copied into each other here.
        /// </summary>
        public double? DerivateTimeSec
        {
            get
            {
                return derivateTimeSec;
            }
            set
            {
                derivateTimeSec = value;
            }
        }
        /// <summary>
        /// Non-nullable, so it reads 0 until first assigned, which cannot be told apart from a real
        /// value of 0.
        /// </summary>
        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
            }
        }
        /// <summary>
        /// Same as MaxValue: starts at 0 and is never updated from CurrentValue by this class.
        /// </summary>
        public double MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
            }
        }
    }

}
