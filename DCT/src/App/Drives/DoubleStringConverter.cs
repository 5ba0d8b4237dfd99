/*
 * Formats a bound double as text with a pooled format string and parses edited text back,
 * returning a pooled fallback string whenever conversion throws.
 */
using System;
using System.Globalization;

using System.Windows.Data;
namespace App.Drives
{
  [ValueConversion(typeof(double), typeof(string))]
  public class DoubleStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        double d = System.Convert.ToDouble(value);
        return d.ToString(StringPool.ReadString(74381));
      }
      catch
      {
        return StringPool.ReadString(23070);
      }
    }
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        string d = value.ToString();
        // TryParse uses the current culture, not the culture argument; text that fails to parse is
        // handed back unchanged.
        if (double.TryParse(d, out double result))
        {
          return result;
        }
        return value;
      }
      catch
      {
        return StringPool.ReadString(23070);
      }
    }
  }
}
