using System;
using System.Globalization;
using Xamarin.Forms;

namespace TellaVio.Handheld.Libs.Converters
{
    /// <summary>Shows a DateTimeOffset (or DateTime) in local time, short date and time; nothing for null.</summary>
    public class DatetimOffseteToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTimeOffset d: return d.ToLocalTime().ToString("g", culture);
                case DateTime d: return d.ToString("g", culture);
                default: return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTimeOffset.TryParse(value as string, culture, DateTimeStyles.AssumeLocal, out var result) ? result : (DateTimeOffset?)null;
        }
    }

    /// <summary>Shows a Guid (a BLE device id) as text.</summary>
    public class GuidConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Guid g ? g.ToString() : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Guid.TryParse(value as string, out var g) ? g : Guid.Empty;
    }

    /// <summary>The icon of a room scan row's SortOrder (see HandheldAsset): sortorder1.png … sortorder4.png.</summary>
    public class AssetSortOrderImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is int order && order >= 1 && order <= 4 ? ImageSource.FromFile($"sortorder{order}.png") : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
