/*
 * Mutable settings object passed to each client constructor in these files, holding the service
 * base address, token endpoint details, client credentials, refresh token, user login and a
 * boolean flag.
 */
namespace TellaVio.Client.Libs
{
    public class ServiceOptions
    {
        public string BaseUrl { get; set; }
        public string TokenEndpoint { get; set; }
        public string GrantType { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string AuthenticationServer { get; set; }
        public string RefreshToken { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsUser { get; set; }
    }
}
