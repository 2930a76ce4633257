/*
 * Holds the installation-wide settings as one flat object: display options, data retention, email
 * delivery, the V-Tag GPS server, asset-name serial numbering, sign-in and the switches for the
 * global message feeds. The class checks no ranges or combinations itself.
 */
namespace TellaVio.Entities
{
    /// <summary>
    /// The settings row of the installation; the *Trim values are days to keep, 0 keeps everything.
    /// </summary>
    public class ApplicationSetting : TenantBusEntity
    {
        public string Version { get; set; }
        public string Type { get; set; }
        public string LicenseKey { get; set; }
        public string Company { get; set; }
        /// <summary>
        /// Nullable, unlike most settings here, so a missing value stays null rather than 0.
        /// </summary>
        public long? LastRfidSerialNumber { get; set; }
        public string TemperatureFormat { get; set; }
        public bool UseMeters { get; set; }
        public string AssetDisplayColumns { get; set; }
        public string ValleVikPopupDisplayRows { get; set; }
        /// <summary>
        /// The Cmd values are plain ints and bools, so an unset one reads as 0 or false.
        /// </summary>
        public int CmdMapRefresh { get; set; }
        public int CmdActiveTimeout { get; set; }
        public bool CmdMapPinZoomInEnabled { get; set; }
        public int CmdMapPinDisplacePixels { get; set; }
        public int EventTrim { get; set; }
        public int AlarmTrim { get; set; }
        public int SensorReadingTrim { get; set; }
        public int LocationHistoryTrim { get; set; }
        public int CommandTrim { get; set; }
        public int SensorStatTrim { get; set; }
        public int AuditTrim { get; set; }
        public bool AuditEnabled { get; set; }
        /// <summary>
        /// The SMTP fields hold the mail server connection. SmtpEmailPort is a plain int, so an
        /// unset port is 0.
        /// </summary>
        public bool SmtpEmailEnableSSL { get; set; }
        public string SmtpEmailFrom { get; set; }
        public string SmtpEmailHost { get; set; }
        public string SmtpEmailPassword { get; set; }
        public int SmtpEmailPort { get; set; }
        public string SmtpEmailTo { get; set; }
        public string SmtpEmailUsername { get; set; }
        public string EmailMethod { get; set; }
        public string EmailCloudUsername { get; set; }
        public string EmailCloudPassword { get; set; }
        public string DateFormat { get; set; }
        public string ValleVikPositionReportingMode { get; set; }
        public bool AlarmUnassociatedAssets { get; set; }
        /// <summary>
        /// Address, port and credentials for the V-Tag GPS server. The port, like the SMTP one,
        /// defaults to 0.
        /// </summary>
        public string ValleVikGpsServerAddress { get; set; }
        public int ValleVikGpsServerPort { get; set; }
        public string ValleVikGpsServerUsername { get; set; }
        public string ValleVikGpsServerPassword { get; set; }
        /// <summary>
        /// The asset-name serial settings are a switch, a prefix, a length and the current serial,
        /// kept as plain values with no rule here linking them.
        /// </summary>
        public bool AutomaticallySerializeAssetName { get; set; }
        public string AssetNameSerialPrefix { get; set; }
        public int AssetNameSerialLength { get; set; }
        public int CurrentAssetNameSerial { get; set; }
        public bool TwoFactorAuthEnabled { get; set; }
        /// <summary>
        /// These sign-in fields share their names with AuthenticationData, so a copy between the
        /// two can go field by field.
        /// </summary>
        public string AuthenticationServer { get; set; }
        public bool AuthenticationServerUsesJwt { get; set; }
        public string IntrospectThumbprint { get; set; }
        public bool MqttEnabled { get; set; }
        public string WebClientID { get; set; }
        public string WebClientSecret { get; set; }
        public string MobileClientID { get; set; }
        public string MobileClientSecret { get; set; }
        /// <summary>
        /// Nullable here but a plain bool in AuthenticationData.UseLocalStorage, so copying it
        /// across needs a choice for null.
        /// </summary>
        public bool? WebClientUseLocalStorage { get; set; }
        public bool EnableAssetUnseen { get; set; }
        public bool EnableGlobalEventMessages { get; set; }
        public bool EnableGlobalAlarmMessages { get; set; }
        public bool EnableGlobalGatewayMessages { get; set; }
        public bool EnableGlobalSensorReadingMessages { get; set; }
        public bool EnableGlobalTagMovementMessages { get; set; }
        public bool EnableGlobalTagObservationMessages { get; set; }
        public bool UpdateLastInventoriedForMovedAssets { get; set; }
        public bool FixedTagsMoveToDiffMap { get; set; }
        /// <summary>
        /// Nullable keys, so having no default check-in or check-out location is null rather than
        /// 0.
        /// </summary>
        public long? DefaultCheckinLocationId { get; set; }
        public long? DefaultCheckoutLocationId { get; set; }
    }
}
