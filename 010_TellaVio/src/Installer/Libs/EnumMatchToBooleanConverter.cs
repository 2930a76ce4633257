/*
 * Binds an enum property to a bool by comparing the value with a member name given as the
 * converter parameter, and converts true back into that member.
 */
using System;
using System.Windows.Data;

namespace TellaVio.Installer.Libs
{
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return false;
            }

            var checkvalue = value.ToString();
            var targetvalue = parameter.ToString();
            // Compares text, not values: a value whose name is Full with parameter "full" gives
            // true. A null on either side gives false.
            return checkvalue.Equals(targetvalue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            var useValue = (bool)value;
            var targetValue = parameter.ToString();
            // False yields null rather than a member. Enum.Parse throws if the parameter is not a
            // member name of targetType, and the bool cast throws for a non-bool value.
            if (useValue)
            {
                return Enum.Parse(targetType, targetValue);
            }
            return null;
        }
    }
}
