using System;

namespace TellaVio.Client.Libs
{
    /// <summary>
    /// The bearer token the clients send, shared by every client of a program. EntityClient fills
    /// it from the token endpoint; tokenExpires is in UTC.
    /// </summary>
    public class AuthToken
    {
        public string token { get; set; }
        public DateTime tokenExpires { get; set; }
    }
}
