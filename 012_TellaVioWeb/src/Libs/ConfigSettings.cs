using TellaVio.Repository;

namespace TellaVio.Web.Libs
{
    /// <summary>
    /// The "ConfigSettings" section of appsettings.json.
    /// </summary>
    public class ConfigSettings
    {
        public DbOptions DbOptions { get; set; }
        public string WebClientId { get; set; }
        public string WebClientSecret { get; set; }
        /// <summary>Claim that carries the user name in tokens of an outside authentication server.</summary>
        public string ExternalTokenUsernameField { get; set; } = "name";
        public int TagMovementNearestFixedThreshold { get; set; } = 4;
        public string ValleVikPositionReportingMode { get; set; }
        /// <summary>Signal margin a new reader needs to take a batched beacon from the current one.</summary>
        public int BeaconPushModeThreshold { get; set; } = 5;
        /// <summary>Folder where the cloud e-mail stand-in delivers its messages.</summary>
        public string CloudEmailPickupFolder { get; set; }
    }
}
