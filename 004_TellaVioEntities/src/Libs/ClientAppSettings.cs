/*
 * String constants holding the client identifiers of several programs, and for two of them a
 * matching secret, used when those programs authenticate.
 */
namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// These constants are from the description field of applications in AuthServer
    /// </summary>
    public class ClientAppSettings
    {
        public const string AMSCLIENTID = "AlarmMonitoringService";
        public const string TELLAVIOMOBILECLIENTID = "TellaVioMobile";
        /// <summary>
        /// Only the mobile and web clients have a secret constant here; the other IDs stand alone.
        /// </summary>
        public const string TELLAVIOMOBILECLIENTSECRET = "<MOBILE_CLIENT_SECRET>";
        public const string HANDHELDSYNCCLIENTID = "TellaVioHandheldSync";
        public const string RADSCLIENTID = "TellaVioRADS";
        public const string ALARMNOTIFIERCLIENTID = "TellaVioAlarmNotifier";
        public const string TELLAVIOWEBCLIENTID = "tellavio.web";
        public const string TELLAVIOWEBCLIENTSECRET = "<WEB_CLIENT_SECRET>";
    }
}
