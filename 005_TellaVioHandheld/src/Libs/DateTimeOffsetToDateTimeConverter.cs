/*
 * Implements the Xamarin.Forms IValueConverter with methods that ignore their arguments: Convert
 * returns a fixed string and ConvertBack returns DateTimeOffset.Now. Two further private overloads
 * take a language string instead of a CultureInfo and behave the same way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TellaVio.Handheld.Libs
{
    public class DateTimeOffsetToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
          return "world helloo";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
          return DateTimeOffset.Now;
        }

        /// <summary>
        /// This is private and takes a string instead of a CultureInfo, so it does not implement
        /// IValueConverter; bindings reach only the public methods above.
        /// </summary>
        object Convert(object value, Type targetType, object parameter, string language)
        {
            return "helloo world";
        }

        object ConvertBack(object value, Type targetType, object parameter, string language)
        {
          return DateTimeOffset.Now;
        }
    }
}
