/*
 * Plain field bag for enterprise Wi-Fi settings; MessageHelper copies each field into
 * CmdSetEnterpriseOptions and skips null strings.
 */
namespace GatewayConfigShared.Entities
{
    public class EnterpriseOptions
    {
        public bool bEnabled;
        public bool bUseCaCert;
        public bool bUseClientCert;
        public bool bUseClientLogin;
        public string username;
        public string anonymousIdentity;
        public string privateKeyPassword;
    }
}
