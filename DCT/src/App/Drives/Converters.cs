/*
 * Three presenters turn a double signal value into display text through
 * IBaseValueConverter<double, ISignal>, each also giving a label through Name. One formats the
 * number itself using the signal's Decimals. The other two pass the value and the signal's
 * DataType, converted to int, to the IECTypeConverter supplied at construction, calling Present or
 * PresentFactor.
 */
using System;
using GalbeVan;
using MultiMonitor.VM.Core;
using CommUtils;
using ISignal = Callbacks.SignalContext;

namespace App.Drives
{
    class DecimalsValueConverter : IBaseValueConverter<double, ISignal>
    {
        internal DecimalsValueConverter()
        {
        }

        public string Name
        {
            get
            {
                return "Value (Decimals)";
            }
        }

        public string Present(double value, ISignal owner)
        {
            // "N" plus the decimals count makes a standard numeric format string, so with Decimals
            // 2 the value 1234.5 becomes "1,234.50" under a culture using comma grouping.
            return value.ToString("N" + owner.Decimals);
        }
    }

    class EcTypeValueConverter : IBaseValueConverter<double, ISignal>
    {
        private readonly IECTypeConverter _IECConv;

        internal EcTypeValueConverter(IECTypeConverter iecConv)
        {
            _IECConv = iecConv;
        }

        public string Name
        {
            get
            {
                return "Value (IEC-Type)";
            }
        }

        public string Present(double value, ISignal owner)
        {
            // The same IECTypeConverter instance may be shared with EcUnitValueConverter; the two
            // differ only in calling Present versus PresentFactor.
            return _IECConv.Present(value, Convert.ToInt32( owner.DataType));
        }
    }

    class EcUnitValueConverter : IBaseValueConverter<double, ISignal>
    {
        private readonly IECTypeConverter _IECConv;

        internal EcUnitValueConverter(IECTypeConverter iecConv)
        {
            _IECConv = iecConv;
        }

        public string Name
        {
            get
            {
                return "Technological Factor Value (IEC-Type)";
            }
        }

        public string Present(double value, ISignal owner)
        {
            return _IECConv.PresentFactor(value, Convert.ToInt32(owner.DataType));
        }
    }
}
