namespace TellaVio.AlarmMonitoringService.Libs
{
    /// <summary>
    /// Section "ConfigSettings" of appsettings.json. Timer ticks are milliseconds; the web server's
    /// address is in the nested section ServiceOptions (TellaVio.Client.Libs.ServiceOptions).
    /// </summary>
    public class ConfigSettings
    {
        public int BeaconPushModeThreshold { get; set; }
        public bool IgnoreCertChains { get; set; }
        public int MainTasksTimerTicks { get; set; } = 5000;
        public int PrintTaskTimerTicks { get; set; } = 5000;
        public int MaxCommandRetries { get; set; }
        public bool ProcessCommandsWithAms { get; set; }
        public int TagSpeedup { get; set; }
        public bool UseForPrinting { get; set; }
    }
}
