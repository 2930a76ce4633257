namespace TellaVio.Entities
{
    /// <summary>
    /// What a client needs to sign in: the token server and its client IDs.
    /// </summary>
    public class AuthenticationData
    {
        public string AuthenticationServer { get; set; }
        public string WebClientID { get; set; }
        public string WebClientSecret { get; set; }
        public string MobileClientID { get; set; }
        public string MobileClientSecret { get; set; }
        public bool UseLocalStorage { get; set; }
    }
}
