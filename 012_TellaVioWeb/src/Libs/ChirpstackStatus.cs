using System;
using System.Threading.Tasks;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs
{
    /// <summary>
    /// Whether the LoRaWAN server of the settings (ValleVikGpsServer*) is usable, and the ids on it
    /// that registrations use: the first organization, its first application and device profile.
    /// </summary>
    public class ChirpstackStatus
    {
        private readonly IDataCache dataCache;
        private readonly ChirpstackClient chirpstackClient;
        private readonly ILogger<ChirpstackStatus> logger;

        public ChirpstackStatus(IDataCache dataCache, ChirpstackClient chirpstackClient, ILogger<ChirpstackStatus> logger)
        {
            this.dataCache = dataCache;
            this.chirpstackClient = chirpstackClient;
            this.logger = logger;
        }

        public string OrganizationID { get; private set; }
        public string ApplicationID { get; private set; }
        public string DeviceProfileID { get; private set; }

        /// <summary>False when no server is set or it lacks an organization, application or device profile.</summary>
        public async Task<bool> CheckChirpstackSetup()
        {
            var settings = await dataCache.GetApplicationSetting();
            var address = settings?.ValleVikGpsServerAddress;
            if (string.IsNullOrWhiteSpace(address))
            {
                return false;
            }
            if (!address.Contains("://"))
            {
                address = "http://" + address + (settings.ValleVikGpsServerPort > 0 ? ":" + settings.ValleVikGpsServerPort : "");
            }
            try
            {
                chirpstackClient.SetServiceOptions(new ChirpstackClient.ServiceOptions
                {
                    BaseUrl = address,
                    Username = settings.ValleVikGpsServerUsername,
                    Password = settings.ValleVikGpsServerPassword
                });
                OrganizationID = (await chirpstackClient.GetOrganization())?.id;
                ApplicationID = OrganizationID == null ? null : await chirpstackClient.GetFirstID("applications", OrganizationID);
                DeviceProfileID = OrganizationID == null ? null : await chirpstackClient.GetFirstID("device-profiles", OrganizationID);
                return OrganizationID != null && ApplicationID != null && DeviceProfileID != null;
            }
            catch (Exception ex)
            {
                logger.LogError("ChirpstackStatus.CheckChirpstackSetup: {0}", ex.FullMessage());
                return false;
            }
        }
    }
}
