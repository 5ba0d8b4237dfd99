using System;
using System.ComponentModel;

namespace MultiMonitor.Resources
{
    public class DefaultStrings : IStrings, INotifyPropertyChanged
    {
        public string ActualSampleRate {
            get { return "Sample rate"; }
        }

        public string SampleRate
        {
            get { return "Minimum sampling time (ms)"; }
        }

        public string Remove
        {
            get { return "Remove"; }
        }

        public string Visible
        {
            get { return "Visible"; }
        }

        public string Device {
            get { return "Device"; }
        }

        public string Type
        {
            get { return "Type"; }
        }

        public string Name
        {
            get { return "Name"; }
        }

        public string AutoScale
        {
            get { return "Auto-scale"; }
        }

        public string BottomRuler
        {
            get { return "Negative"; }
        }

        public string TopRuler
        {
            get { return "Positive"; }
        }

        public string LeftRuler
        {
            get { return "Vertical"; }
        }

        public string RightRuler
        {
            get { return "Horizontal"; }
        }

        public string InvalidValue
        {
            get { return "Invalid value"; }
        }

        public string ValueOutOfRange
        {
            get { return "Value out of range"; }
        }

        public string Id {
            get { return "ID"; }
        }

        public string Index
        {
            get { return "Position"; }
        }

        public string Actual
        {
            get { return "Actual value"; }
        }

        public string Unit
        {
            get { return "Unit"; }
        }

        public string RulerDeltaX
        {
            get { return "Horizontal scaling (Time in seconds)"; }
        }

        public string RulerDeltaY
        {
            get { return "Vertical scaling"; }
        }

        public string Min {
            get { return "Minimum"; }
        }

        public string Max {
            get { return "Maximum"; }
        }

        public string Offset
        {
            get { return "Offset"; }
        }

        public string Second
        {
            get { return "Seconds"; }
        }

        public string Millisecond
        {
            get { return "Milliseconds"; }
        }

        public string Application
        {
            get { return "Application"; }
        }

        public string Firmware
        {
            get { return "Firmware"; }
        }

        public string MenuParameter
        {
            get { return "Parameter"; }
        }

        public string MenuValue
        {
            get { return "Value"; }
        }

        public string SelectDeviceCaption
        {
            get
            {
                var str = "" +
                "Select the devices you are interested in.";
                return str;
            }
        }

        public string SelectTypeCaption
        {
            get
            {
                var str = "" +
                "Select the type of signals you want to monitor.";
                return str;
            }
        }

        public string SelectSignalCaption
        {
            get
            {
                var str = "" +
                "Select the signals that you want to visualize.";
                return str;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string SignalGroup
        {
            get
            {
                return "Group Name";
            }
        }

        public string IecType
        {
            get
            {
                return "Type";
            }
        }

        public string SignalCategory
        {
            get
            {
                return "Signal Category";
            }
        }
    }
}
