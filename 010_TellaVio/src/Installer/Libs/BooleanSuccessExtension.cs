/*
 * Turns a bool into the display word "Success" or "Fail".
 */
namespace TellaVio.Installer.Libs
{
    public static class BooleanSuccessExtension
    {
        public static string FormatSuccess(this bool myBool)
        {
            return myBool ? "Success" : "Fail";
        }
    }
}
