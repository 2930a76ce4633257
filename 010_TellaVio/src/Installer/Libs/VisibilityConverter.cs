using System;
using System.Windows;
using System.Windows.Data;

namespace TellaVio.Installer.Libs
{
    //Create a new converter class
    [ValueConversion(typeof(object), typeof(bool))]
    public class VisibilityConverter : IValueConverter
    {
        //Convert method
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //Cast the value to a bool and if true return visible or if false return collapsed
            return !(bool)value ? Visibility.Collapsed : Visibility.Visible;
        }


        //ConvertBack method 
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only; the view never writes visibility back.
            return null;
        }
    }
}
