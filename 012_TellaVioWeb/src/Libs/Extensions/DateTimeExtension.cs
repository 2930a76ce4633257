/*
 * Extension methods that move DateTime and DateTimeOffset values into a named time zone. Each
 * method first resolves the zone ID through TimeZoneConverter and then asks TimeZoneInfo to
 * convert. Each starts from a fallback value and returns it, after logging, when the zone can't be
 * resolved or the conversion throws, so callers get the fallback instead of an exception.
 * GetDateTimeInTimeZone builds on the DateTimeOffset overload of ConvertDateTimeToLocal.
 * StampWithLocalOffset and the DateTime overload both use GetCorrectTimeZoneId as a gate before
 * converting.
 */
using TimeZoneConverter;

namespace TellaVio.Web.Libs.Extensions;

public static class DateTimeExtension {

    /// <summary>
    /// The result carries the input's own year, month, day and hour, the zone's offset, and the
    /// minutes and smaller units of the converted clock time. Example: 14:30 +00:00 into a +05:30
    /// zone converts to 20:00 +05:30, whose sub-hour part is zero, so the result is 14:00 +05:30.
    /// With a whole-hour zone such as +02:00, 14:30 converts to 16:30, which keeps the 30 minutes
    /// and gives 14:30 +02:00.
    /// </summary>
    public static DateTimeOffset GetDateTimeInTimeZone(this DateTimeOffset utcDateTime, string timeZoneId, ILogger logger)
    {
        DateTimeOffset localDateTime = ConvertDateTimeToLocal(utcDateTime, timeZoneId, logger);
        logger.LogInformation($"GetDateTimeInTimeZone 1. Orig={utcDateTime} and New={localDateTime}");
        var year = utcDateTime.Year;
        var month = utcDateTime.Month;
        var day = utcDateTime.Day;
        var hour = utcDateTime.Hour;
        // The original year, month, day and hour are set directly, keeping the local part below the hour.
        localDateTime = new DateTimeOffset(new DateTime(year, month, day, hour, 0, 0).AddTicks(localDateTime.Ticks % TimeSpan.TicksPerHour), localDateTime.Offset);
        logger.LogInformation($"GetDateTimeInTimeZone 2. Modified={localDateTime}");
        return localDateTime;
    }

    /// <summary>
    /// Keeps the input's clock time and attaches the offset the zone has at that instant, rather
    /// than shifting the clock to the zone.
    /// </summary>
    public static DateTimeOffset StampWithLocalOffset(this DateTime dateTime, string timeZoneId, ILogger logger) {
        // This is the fallback value. The implicit conversion uses offset zero for a Utc-kind
        // value and the machine's local offset for any other kind.
        DateTimeOffset stampedDateTime = dateTime;
        (bool success, string correctedTimeZone) = GetCorrectTimeZoneId(timeZoneId, logger); 
        if (success) {
            
            try {
                // The conversion is used only to learn the zone's offset at that instant; its
                // converted clock time is discarded.
                DateTimeOffset dateTimeOffset = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(new DateTimeOffset(dateTime), timeZoneId);
                string offset = dateTimeOffset.Offset.ToString();
                // Appends the offset as ±hh:mm. Example: an offset of -03:30 has Hours -3 and
                // Minutes -30, giving "-03:30". The text is parsed back with the current culture,
                // the same culture ToString used to write it.
                string datetimeToParse = $"{dateTime.ToString()} {dateTimeOffset.Offset.Hours:+00;-00}:{Math.Abs(dateTimeOffset.Offset.Minutes):00}";
                stampedDateTime = DateTimeOffset.Parse(datetimeToParse);
                logger.LogInformation($"My StampWithLocalOffset - dateTime={dateTime}, converted={stampedDateTime}, toParse={datetimeToParse} and offset={offset} and timeZoneId={timeZoneId}");
            }
            catch (Exception e) {
                logger.LogError($"StampWithLocalOffset Error - dateTime={dateTime}, timeZoneId={timeZoneId}. Error={e.Message}");
            }
        }
        return stampedDateTime;
    }
    
    /// <summary>
    /// Returns the same instant shown with the zone's offset. A Utc-kind input is taken as UTC, and
    /// any other kind as machine-local time, before converting.
    /// </summary>
    public static DateTimeOffset ConvertDateTimeToLocal( this DateTime dateTime, string timeZoneId, ILogger logger ) {
        DateTimeOffset useDateTime = dateTime;
        (bool success,string correctedTimeZone) = GetCorrectTimeZoneId(timeZoneId, logger);
        if ( success ) {
            try {
                DateTimeOffset yourTimeOffset = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(new DateTimeOffset(dateTime), timeZoneId);
                useDateTime = yourTimeOffset;
                logger.LogInformation($"FormatDateTime - dateTime={dateTime}, timeString={yourTimeOffset} and timeZoneId={timeZoneId}");
            }
            catch ( Exception e ) {
                logger.LogError($"FormatDateTime Error - dateTime={dateTime}, timeZoneId={timeZoneId}. Error={e.Message}");
            }
        }
        return useDateTime;
    }

    /// <summary>
    /// Keeps the instant and changes only the offset and clock fields to the zone's. It resolves
    /// the ID itself because it needs the resolved Id, not just a success flag.
    /// </summary>
    public static DateTimeOffset ConvertDateTimeToLocal(this DateTimeOffset dateTime, string timeZoneId, ILogger logger) {
        DateTimeOffset useDateTime = dateTime;
        bool success = false;
        try {
            var timeZone = TZConvert.GetTimeZoneInfo(timeZoneId);
            // The Id from TZConvert is then used as the system time zone ID. If that
            // lookup fails, the catch below returns the input unchanged.
            timeZoneId = timeZone.Id;
            success = true;
        }
        catch (Exception ex) {
            logger.LogError("Got error in converting timeZoneId " + timeZoneId + " to TimeZoneInfo.");
        }

        if (success) {
            try {
                DateTimeOffset yourTimeOffset = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(dateTime, timeZoneId);
                useDateTime = yourTimeOffset;
                logger.LogInformation($"FormatDateTime - dateTime={dateTime}, yourTime={yourTimeOffset}, timeString={yourTimeOffset} and timeZoneId={timeZoneId}");
            }
            catch (Exception e) {
                logger.LogError($"FormatDateTime Error - dateTime={dateTime}, timeZoneId={timeZoneId}. Error={e.Message}");
            }
        }
        return useDateTime;
    }

    /// <summary>
    /// Only checks whether TimeZoneConverter recognizes the ID, and callers use the flag to decide
    /// whether to attempt conversion. On failure the original ID comes back paired with false.
    /// </summary>
    static (bool,string) GetCorrectTimeZoneId(string timeZoneId, ILogger logger) {
        try {
            var timeZone = TZConvert.GetTimeZoneInfo(timeZoneId);
            timeZoneId = timeZone.StandardName;
            return (true, timeZoneId);
        }
        catch (Exception ex) {
            logger.LogError("Got error in converting timeZoneId " + timeZoneId + " to TimeZoneInfo.");
            return (false, timeZoneId);
        }
    }
}
