/*
 * Empty message type with no data, so only its type can carry meaning.
 */
namespace TellaVio.Client.Libs
{
    public class LicenseExceededMessage
    {
        public LicenseExceededMessage()
        {
        }
    }
}
