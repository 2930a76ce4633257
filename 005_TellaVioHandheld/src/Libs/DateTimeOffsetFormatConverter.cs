/*
 * Implements the Xamarin.Forms IValueConverter and keeps the GridDateTimeColumn passed to its
 * constructor. Convert returns the fixed text "hello world" for any input, and ConvertBack returns
 * DateTimeOffset.Now.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace TellaVio.Handheld.Libs
{
  public class DateTimeOffsetFormatConverter : IValueConverter
  {
    private readonly GridDateTimeColumn cachedColumn;

    public DateTimeOffsetFormatConverter(GridDateTimeColumn column)
    {
      this.cachedColumn = column;
    }

    public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return "hello world";
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return System.DateTimeOffset.Now;
    }
  }
}
