/*
 * Holds the message for a failed API call, and the constructor always sets isError to true; detail
 * is left unset.
 */
namespace TellaVio.Client.Libs
{
    public class ApiError
    {
        public string message { get; set; }
        public bool isError { get; set; }
        public string detail { get; set; }
        public ApiError(string message)
        {
            this.message = message;
            isError = true;
        }
    }
}
