/*
 * Value converters for bindings. AndConverter folds several values into one bool, and
 * BooleanNotConverter inverts a bool in both directions. ValueToBoolConverter yields false when a
 * value appears in a comma-separated parameter list. Only BooleanNotConverter supports
 * ConvertBack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace EpubWriter.ValueConverters
{
    public class AndConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True only when every value is a bool and all are true. Any non-bool value gives
            // false, and an empty array gives true.
            var bs = values.OfType<bool>();
            if (bs.Count() == values.Length)
            {
                return bs.All(b => b == true);
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-bool values pass through unchanged, and a null value throws on GetType.
            if (value.GetType() == typeof(bool))
            {
                return !(bool)value;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.GetType() == typeof(bool))
            {
                return !(bool)value;
            }

            return value;
        }
    }

    public class ValueToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Compares string forms exactly. With parameter "0,2", the value 2 gives false and the
            // value 1 gives true. With "0, 2", the value 2 gives true because of the space.
            if (parameter.ToString().Split(',').Contains(value.ToString()))
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
