using System.Globalization;
using System.Text.RegularExpressions;

namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// Rewrites the temperatures of a report text (values and units such as "25.5°C" and "(°C)")
    /// between Celsius, the unit the devices report in, and Fahrenheit for display.
    /// </summary>
    public static class TemperatureDisplayHelper
    {
        private static readonly Regex Celsius = new Regex(@"(-?\d+(?:\.\d+)?)\s*°C");
        private static readonly Regex Fahrenheit = new Regex(@"(-?\d+(?:\.\d+)?)\s*°F");

        /// <param name="toCelsius">False turns Celsius into Fahrenheit, true the reverse.</param>
        public static string fixReport(bool toCelsius, string report)
        {
            if (string.IsNullOrEmpty(report))
            {
                return report;
            }
            var from = toCelsius ? Fahrenheit : Celsius;
            var result = from.Replace(report, m =>
            {
                var value = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                var converted = toCelsius ? (value - 32) * 5 / 9 : value * 9 / 5 + 32;
                return converted.ToString("0.0", CultureInfo.InvariantCulture) + (toCelsius ? "°C" : "°F");
            });
            return toCelsius ? result.Replace("(°F)", "(°C)") : result.Replace("(°C)", "(°F)");
        }
    }
}
