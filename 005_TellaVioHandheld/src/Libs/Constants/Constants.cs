/*
 * Integer constants: a location permission request code, the current database version and the
 * maximum entity request size.
 */
namespace TellaVio.Handheld.Libs.Constants
{
    public class Constants
    {
        public const int PERMISSION_LOCATION_REQUEST = 199;
        public const int CURRENT_DATABASE_VERSION = 7;
        public const int MAX_ENTITY_REQUEST_SIZE = 2500;
    }
}
