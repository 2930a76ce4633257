/*
 * Provides WPF binding converters. One turns an enum value into true when its text equals the
 * converter parameter, and turns true back into that enum member. The other turns a bool into
 * Visible or Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TellaVio.Installer.Libs
{
     public class EnumMatchToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Compares by ToString without regard to case, so a value "Jwt" matches the parameter
        /// "JWT". A null value or parameter gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            string checkValue = value.ToString();
            string targetValue = parameter.ToString();
            return checkValue.Equals(targetValue,
                     StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Only true produces a value, by parsing the parameter as a member of targetType; that
        /// throws if the text names no member. False gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;

            bool useValue = (bool)value;
            string targetValue = parameter.ToString();
            if (useValue)
                return Enum.Parse(targetType, targetValue);

            return null;
        }
    }
    [ValueConversion(typeof(object), typeof(bool))]
    public class VisibilityConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a bool; anything else fails on the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(bool)value)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        /// <summary>
        /// One-way only; nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
