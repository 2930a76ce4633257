/*
 * Display strings for the two connection modes: batch mode and web services.
 */
namespace TellaVio.Handheld.Libs.Constants
{
    public class ConnectionMode
    {
        public const string BATCHMODE = "Batch Mode";
        public const string WEBSERVICES = "Web Services";
    }
}
