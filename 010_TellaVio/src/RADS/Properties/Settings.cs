using System.Configuration;

namespace TellaVio.RADS.Properties
{
    /// <summary>
    /// The user's settings, kept by the framework in the user's config file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SelectedReaderName
        {
            get { return (string)this["SelectedReaderName"]; }
            set { this["SelectedReaderName"] = value; }
        }
    }
}
