/*
 * Integer defaults paired with the configuration key names for trim and reporting-interval
 * settings; the numbers carry no units in code.
 */
namespace TellaVio.Web.Libs
{
    public class ServiceConstants
    {
        public const string EVENT_TRIM_CONFIG = "EVENT_TRIM";
        public const string ALARM_TRIM_CONFIG = "ALARM_TRIM";
        public const string SENSORREADING_TRIM_CONFIG = "SENSORREADING_TRIM";
        /// <summary>
        /// Unlike the other keys, this string keeps the _CONFIG suffix, so lookups must use this
        /// constant rather than a rebuilt name.
        /// </summary>
        public const string COMMAND_TRIM_CONFIG = "COMMAND_TRIM_CONFIG";
        public const string SENSORSTATS_TRIM_CONFIG = "SENSORSTATS_TRIM";
        public const string VALLEVIK_REPORTING_INTERVAL_CONFIG = "VALLEVIK_REPORTING_INTERVAL";


        public const int VALLEVIK_REPORTING_INTERVAL_DEFAULT = 60;
        public const int EVENT_TRIM_DEFAULT = 30;
        public const int ALARM_TRIM_DEFAULT = 180;
        public const int SENSORREADING_TRIM_DEFAULT = 30;
        public const int SENSORSTATS_TRIM_DEFAULT = 300;
        public const int COMMANDS_TRIM_DEFAULT = 365;
    }
}
