using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TellaVio.Handheld.Libs.Converters
{
    /// <summary>
    /// Converts DateTime to and from a Unix epoch count in microseconds, the JSON form used for
    /// these timestamps.
    /// </summary>
    public class MicrosecondEpochConverter : DateTimeConverterBase
    {
        private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Divides the tick count by ten to get whole microseconds, so 1.5 s after
            // the epoch is written as 1500000.
            writer.WriteRawValue((((DateTime)value - _epoch).Ticks / 10).ToString(CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null) { return null; }
            // Divides by 1000 to turn microseconds back into milliseconds, so 1500000 reads as
            // 1500 ms after the epoch.
            return _epoch.AddMilliseconds((long)reader.Value / 1000.0d);
        }
    }
}
