namespace TellaVio.RADS.Libs
{
    /// <summary>
    /// The "ConfigSettings" section of appsettings.json. A keyboard-wedge scanner types ScanPrefix,
    /// the card or asset number, then ScanPostfix; each is one character.
    /// </summary>
    public class ConfigSettings
    {
        public string ScanPrefix { get; set; }
        public string ScanPostfix { get; set; }
        public bool IgnoreCertChains { get; set; }
    }
}
