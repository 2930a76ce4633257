/*
 * String constants naming the two authentication modes, browser or in-app.
 */
namespace TellaVio.Entities.Libs
{
    public class AuthenticationMode
    {
        public const string BROWSER = "Browser";
        public const string INAPP = "In App";
    }
}
