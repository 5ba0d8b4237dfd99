using System.Globalization;
using Callbacks;
using MultiMonitor.VM.Core;

namespace MultiMonitor.VM.Conversion
{
    /// <summary>
    /// Shows a value as a decimal number with the signal's number of decimals.
    /// </summary>
    public class Base10ValueConverter : IBaseValueConverter<double, SignalContext>
    {
        public string Name
        {
            get { return "DEC"; }
        }

        public string Present(double value, SignalContext owner)
        {
            uint decimals = owner != null ? owner.Decimals : 0;
            return value.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }
    }
}
