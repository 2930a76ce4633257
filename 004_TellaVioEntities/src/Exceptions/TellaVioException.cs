using System;

namespace TellaVio.Entities.Exceptions
{
    /// <summary>
    /// An error whose message is meant for the user (the web API returns it with status 400).
    /// </summary>
    public class TellaVioException : Exception
    {
        public TellaVioException(string message) : base(message)
        {
        }
    }
}
