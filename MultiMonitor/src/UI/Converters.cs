/*
 * Value converters for WPF bindings. OperationConverter shifts a number by a fixed amount and
 * shifts it back on ConvertBack. The other two map a PointDataSourceType to a bool or to a column
 * width and back. In each of those two, Realtime is the only value that converts to true or to a
 * non-zero width.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Utils.Core.GUI.Trending;

namespace UI
{
    /// <summary>
    /// Operation and Value are set on the instance, usually in XAML, and apply to every binding
    /// that uses it.
    /// </summary>
    public class OperationConverter : IValueConverter
    {
        #region Properties
        public String Operation { get; set; }
        public double Value { get; set; }
        #endregion


        #region IValueConverter Members

        /// <summary>
        /// With Operation "-" and Value 5, a source of 20 displays as 15. ConvertBack turns 15 into
        /// 20 again.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (Operation == "+")
            {
                return System.Convert.ToDouble(value) + Value;
            }
            if (Operation == "-")
            {
                return System.Convert.ToDouble(value) - Value;
            }
            // Any Operation other than "+" or "-", including null, passes the value through
            // unconverted, in both directions.
            return value;
        }

        /// <summary>
        /// This applies the opposite operation to Convert, so edits in the target return to the
        /// source unshifted.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (Operation == "+")
            {
                return System.Convert.ToDouble(value) - Value;
            }
            if (Operation == "-")
            {
                return System.Convert.ToDouble(value) + Value;
            }
            return value;
        }

        #endregion
    }

    /// <summary>
    /// Realtime converts to true and every other type to false. A false value coming back always
    /// becomes Distance.
    /// </summary>
    [ValueConversion(typeof(PointDataSourceType), typeof(bool))]

    public class PointDAtaSourceTypeBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of the wrong type, such as null, yields null and not an exception.
            if (!(value is PointDataSourceType))
                return null;
            var type = (PointDataSourceType)value;
            return type == PointDataSourceType.Realtime;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Boolean))
                return null;
            var boolValue = (bool)value;
            return boolValue ? PointDataSourceType.Realtime : PointDataSourceType.Distance;
        }

        #endregion
    }

    [ValueConversion(typeof(PointDataSourceType), typeof(double))]

    public class PointDataSourceTypeWidthConverter : IValueConverter
    {
        public double WidthWhenVisible { get; set; }

        public PointDataSourceTypeWidthConverter()
        {
            // This default of 30 applies unless a binding resource sets its own width.
            this.WidthWhenVisible = 30;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is PointDataSourceType))
                return null;
            var type = (PointDataSourceType)value;
            // Both branches are double, so a non-Realtime type gives 0.0 rather than an int.
            return type == PointDataSourceType.Realtime ? WidthWhenVisible : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double))
                return null;
            var width = (double)value;
            // Any width of zero or less maps to Distance.
            return width > 0 ? PointDataSourceType.Realtime : PointDataSourceType.Distance;
        }

        #endregion
    }
}
