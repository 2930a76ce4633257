/*
 * Keeps the handheld's settings as named key-value pairs behind ISettingsStore. Every Settings
 * property reads the store on each get and writes it on each set, with no caching. Each property
 * uses its own name as its key and supplies a default that is returned when nothing is stored.
 * PreferencesSettingsStore turns the generic calls into the typed Preferences overloads by
 * checking the runtime type of the default or value.
 */
using System;

namespace TellaVio.Handheld.Libs
{
    /// <summary>
    /// Where Settings keeps its values. The app's store is the device's preferences
    /// (Xamarin.Essentials); a host without them hands in its own.
    /// </summary>
    public interface ISettingsStore
    {
        T Get<T>(string key, T defaultValue);
        void Set<T>(string key, T value);
    }

    /// <summary>The device's preferences, through Xamarin.Essentials (works on a device only).</summary>
    public class PreferencesSettingsStore : ISettingsStore
    {
        public T Get<T>(string key, T defaultValue)
        {
            // The overload is chosen from the runtime type of defaultValue, not from T. A null
            // default matches no case and takes the string path.
            switch (defaultValue)
            {
                case string s: return (T)(object)Xamarin.Essentials.Preferences.Get(key, s);
                case bool b: return (T)(object)Xamarin.Essentials.Preferences.Get(key, b);
                case int i: return (T)(object)Xamarin.Essentials.Preferences.Get(key, i);
                case DateTime d: return (T)(object)Xamarin.Essentials.Preferences.Get(key, d);
                // Only string, bool, int and DateTime are handled. A non-null default of any other
                // type, such as long or double, throws InvalidCastException at this cast.
                default: return (T)(object)Xamarin.Essentials.Preferences.Get(key, (string)(object)defaultValue);
            }
        }

        public void Set<T>(string key, T value)
        {
            switch (value)
            {
                // Strings and null have no case of their own and are written through the string
                // overload in default.
                case bool b: Xamarin.Essentials.Preferences.Set(key, b); break;
                case int i: Xamarin.Essentials.Preferences.Set(key, i); break;
                case DateTime d: Xamarin.Essentials.Preferences.Set(key, d); break;
                default: Xamarin.Essentials.Preferences.Set(key, (string)(object)value); break;
            }
        }
    }

    /// <summary>
    /// The handheld's stored settings, read and written where they are used. Defaults are those of
    /// a device that has not been set up: batch mode with a manual sync, the camera as scanner.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Store is read on every access, so replacing it redirects all later reads and writes at
        /// once. Values written to the previous store are not carried over.
        /// </summary>
        public static ISettingsStore Store { get; set; } = new PreferencesSettingsStore();

        /// <summary>
        /// Keys come from nameof, so renaming a property changes its key and leaves values stored
        /// under the old name unread.
        /// </summary>
        public static string TokenUsername { get => Store.Get(nameof(TokenUsername), string.Empty); set => Store.Set(nameof(TokenUsername), value); }
        public static string ConnectionMode { get => Store.Get(nameof(ConnectionMode), Constants.ConnectionMode.BATCHMODE); set => Store.Set(nameof(ConnectionMode), value); }
        public static string BatchModeSync { get => Store.Get(nameof(BatchModeSync), Constants.BatchModeSync.MANUALLY); set => Store.Set(nameof(BatchModeSync), value); }
        public static string BatchSyncDownload { get => Store.Get(nameof(BatchSyncDownload), Constants.BatchSyncDownload.ONHANDHELD); set => Store.Set(nameof(BatchSyncDownload), value); }
        /// <summary>
        /// Until set, this points at the loopback address. LoginHelper.GetAuthenticationServer
        /// falls back to it when no address is passed.
        /// </summary>
        public static string CloudAddress { get => Store.Get(nameof(CloudAddress), "http://127.0.0.1:5000"); set => Store.Set(nameof(CloudAddress), value); }
        public static string CloudRefreshToken { get => Store.Get(nameof(CloudRefreshToken), string.Empty); set => Store.Set(nameof(CloudRefreshToken), value); }
        public static string AccessToken { get => Store.Get(nameof(AccessToken), string.Empty); set => Store.Set(nameof(AccessToken), value); }
        /// <summary>In UTC, as AuthToken.tokenExpires.</summary>
        public static DateTime AccessTokenExpires { get => Store.Get(nameof(AccessTokenExpires), DateTime.MinValue); set => Store.Set(nameof(AccessTokenExpires), value); }
        /// <summary>The name of the IScanner binding to use.</summary>
        public static string ScannerDevice { get => Store.Get(nameof(ScannerDevice), "Native Barcode"); set => Store.Set(nameof(ScannerDevice), value); }
        public static string ScanMode { get => Store.Get(nameof(ScanMode), Constants.ScanMode.RFID); set => Store.Set(nameof(ScanMode), value); }
        /// <summary>Power levels are percentages, 1-100.</summary>
        public static int InventoryPowerLevel { get => Store.Get(nameof(InventoryPowerLevel), 100); set => Store.Set(nameof(InventoryPowerLevel), value); }
        public static int CheckoutPowerLevel { get => Store.Get(nameof(CheckoutPowerLevel), 100); set => Store.Set(nameof(CheckoutPowerLevel), value); }
        public static int AssociateAndEditPowerLevel { get => Store.Get(nameof(AssociateAndEditPowerLevel), 100); set => Store.Set(nameof(AssociateAndEditPowerLevel), value); }
        /// <summary>
        /// HandheldAsset treats an asset as inventoried when LastInventoried is later than now
        /// minus this many days. With the default of 30, a scan 29 days ago counts and one 31 days
        /// ago does not.
        /// </summary>
        public static int InventoryDurationDays { get => Store.Get(nameof(InventoryDurationDays), 30); set => Store.Set(nameof(InventoryDurationDays), value); }
        public static string RfidPrefix { get => Store.Get(nameof(RfidPrefix), string.Empty); set => Store.Set(nameof(RfidPrefix), value); }
        public static string DefaultScreen { get => Store.Get(nameof(DefaultScreen), Constants.DefaultScreen.SCANROOMSCREEN); set => Store.Set(nameof(DefaultScreen), value); }
        /// <summary>
        /// Stays false until something sets it.
        /// </summary>
        public static bool InitialSetupComplete { get => Store.Get(nameof(InitialSetupComplete), false); set => Store.Set(nameof(InitialSetupComplete), value); }
        /// <summary>
        /// Because this is persisted rather than held in memory, a true value survives an app
        /// restart.
        /// </summary>
        public static bool SyncInProgress { get => Store.Get(nameof(SyncInProgress), false); set => Store.Set(nameof(SyncInProgress), value); }
        /// <summary>
        /// MobileLicense.VerifyLicense checks this key against the scanner's device id.
        /// </summary>
        public static string MobileDeviceKey { get => Store.Get(nameof(MobileDeviceKey), string.Empty); set => Store.Set(nameof(MobileDeviceKey), value); }
        /// <summary>-1 until a database has been made.</summary>
        public static int DatabaseVersion { get => Store.Get(nameof(DatabaseVersion), -1); set => Store.Set(nameof(DatabaseVersion), value); }
    }
}
