/*
 * Declares AppConstants as a public class that has no members.
 */
namespace TellaVio.Handheld.Libs.Constants
{
    public class AppConstants
    {
    }
}
