/*
 * A WPF value converter that shows a double rounded to three decimals, so 2.34567 shows as
 * "2.346", and parses text back to a double; text that does not parse is returned unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DCT
{
    [ValueConversion(typeof(double), typeof(string))]
    public class RoundDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value).ToString("0.000");
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            string sVal = value.ToString();
            double dVal;
            
            if (double.TryParse(sVal, out dVal))
                return dVal;

            return value;
        }
    }
}
