/*
 * Plain field bag mirroring the values MessageHelper.prepareSetOptionsMsg sends.
 */
namespace GatewayConfigShared.Entities
{
    public class SystemOptions
    {
        public bool hideWebServer;
        public bool enableSecurityMode;
        public int securityThresholdDbm;
        public bool automaticUpdates;
    }
}
