namespace Seagull.Framework.ActiveDirectory
{
    /// <summary>
    /// Defines the information of the Integration Service account
    /// </summary>
    public static class IntegrationServiceAccount
    {
        /// <summary>
        /// The login name
        /// </summary>
        public static string UserName
        {
            get { return "Integration Service"; }
        }

        /// <summary>
        /// The security identifier of the account
        /// </summary>
        public static string UserSid
        {
            get { return "S-1-5-18-Integration-Service"; }
        }
    }
}
