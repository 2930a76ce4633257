/*
 * Decides which UI language the application uses and which translated languages can be offered.
 * The chosen culture name is stored as the Language value under a shared preferences key: in HKCU
 * for ordinary processes and in HKLM for processes running as LocalSystem. Readers prefer that
 * stored value and fall back on the process culture. The offered list is built once from a fixed
 * table, keeping rows that have a resource file in a language folder under the application
 * directory and whose language is installed on Windows. Thread and app-domain default cultures are
 * set by reflection, with a private-field fallback when the public static properties are missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Seagull.Framework.Properties;
using Microsoft.Win32;

namespace Seagull.Framework.Utility
{
    using IO = global::System.IO;

    public static class CultureSupport
    {
        /// <summary>
        /// One row of the language table: the native display name, the culture name used for
        /// registry values and folder lookups, and the Windows locale ID used for the fallback
        /// match.
        /// </summary>
        private struct LanguageInfo
        {
            public string Translation;
            public string CultureSelector;
            public int LCID;

            public LanguageInfo(string translation, string cultureSelector, int lcid)
            {
                Translation = translation;
                CultureSelector = cultureSelector;
                LCID = lcid;
            }
        }

        /// <summary>
        /// A language offered to the user; CultureSelector is the value that
        /// SetCultureRegistryValue and SetServiceCultureRegistryValue store.
        /// </summary>
        public class LanguageSelection
        {
            public LanguageSelection(string name, string cultureSelector)
            {
                Name = name;
                CultureSelector = cultureSelector;
            }
            public string Name { get; private set; }
            public string CultureSelector { get; private set; }
        }

        #region Fields

        /// <summary>
        /// Key path opened under both HKCU and HKLM; every read and write in this class uses its
        /// Language value.
        /// </summary>
        static readonly string SeagullCommonPreferenceRegistryArea = @"Software\Seagull Scientific\Common\Preferences";

        /// <summary>
        /// Row order matters: the lookup loops return the first matching row, and the offered list
        /// keeps this order.
        /// </summary>
        static readonly LanguageInfo[] SupportedLanguages = new LanguageInfo[]
        {
            new LanguageInfo("Česky", "cs-CZ", 1029), // Czech
            new LanguageInfo("Dansk", "da-DK", 1030), // Danish
            new LanguageInfo("Deutsch", "de-DE", 1031), // German (Germany)
            new LanguageInfo("English", "en-US", 1033), // English (United States)
            new LanguageInfo("Español", "es-ES", 1034), // Spanish
            new LanguageInfo("Français", "fr-FR", 1036), // French (France)
            new LanguageInfo("Italiano", "it-IT", 1040), // Italian (Italy)
            new LanguageInfo("Magyar", "hu-HU", 1038), // Hungarian
            new LanguageInfo("Nederlands", "nl-NL", 1043), // Dutch (Netherlands)
            new LanguageInfo("Norsk", "nb-NO", 1044), // Norwegian
            new LanguageInfo("Polski", "pl-PL", 1045), // Polish
            new LanguageInfo("Português (Brasil)", "pt-BR", 1046), // Portugese (Brazil)
            new LanguageInfo("Português (Portugal)", "pt-PT", 2070), // Portugese (Portugal)
            new LanguageInfo("Suomi", "fi-FI", 1035), // Finnish
            new LanguageInfo("Svenska", "sv-SE", 1053), // Swedish
            new LanguageInfo("Türkçe", "tr-TR", 1055), // Turkish
            new LanguageInfo("Ελληνικά", "el-GR", 1032), // Greek
            new LanguageInfo("Русский", "ru-RU", 1049), // Russian
            new LanguageInfo("ภาษาไทย", "th-TH", 1040), // Thai
            new LanguageInfo("한글", "ko-KR", 1042), // Korean
            new LanguageInfo("日本語", "ja-JP", 1041), // Japanese
            new LanguageInfo("简体中文", "zh-CN", 2052), // Chinese (PRC)
            new LanguageInfo("繁體中文", "zh-TW", 1028)  // Chinese (Taiwan)
        };

        #endregion

        /// <summary>
        /// Gets the native name of the Windows default language, if it is supported.
        /// </summary>
        /// <returns></returns>
        public static string GetTranslatedWindowsDefaultLanguage()
        {
            CultureInfo ci;

            try
            {
                // Reads a private static default-culture field by reflection; if it cannot be
                // read, InvokeMember throws and the current culture is used instead.
                ci = (CultureInfo)typeof(CultureInfo).InvokeMember("s_userDefaultCulture", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField, null, null, null);
            }
            catch
            {
                ci = CultureInfo.CurrentCulture;
            }

            var cultureString = ci.Name;
            
            // First pass matches the exact culture name, e.g. "pt-BR" gives "Português (Brasil)".
            foreach (var language in SupportedLanguages)
            {
                if (language.CultureSelector == cultureString)
                    return language.Translation;
            }

            foreach (var language in SupportedLanguages)
            {
                // Second pass compares only the low byte of the LCID, so a regional variant maps
                // to the first row of the same language. For example, de-AT is 3079 (0x0C07) and
                // de-DE is 1031 (0x0407); both low bytes are 0x07, so the result is "Deutsch".
                if ((language.LCID & 255) == (ci.LCID & 255))
                    return language.Translation;
            }

            // Neither the name nor the language matched any row.
            return Resources.Unsupported;
        }

        /// <summary>
        /// Filled on the first call to GetInstallLanguagesForResourceFile and then returned as is.
        /// </summary>
        private static List<LanguageSelection> _languages;

        /// <summary>
        /// Lists the languages for which the resource file is available.
        /// </summary>
        /// <returns></returns>
        public static List<LanguageSelection> GetInstallLanguagesForResourceFile(string resourceFile)
        {
            // The list is built only once, so later calls return it unchanged whatever
            // resourceFile they pass.
            if (_languages == null)
            {
                // Assigned before the loop because AddLanguage appends to this static field.
                _languages = new List<LanguageSelection>();
                foreach (var language in SupportedLanguages)
                {
                    AddLanguage(language.Translation, language.CultureSelector, resourceFile);
                }
            }
            return _languages;
        }

        /// <summary>
        /// Appends a LanguageSelection to _languages only when the language has resources, or is
        /// English, and a culture of that language is installed on the OS.
        /// </summary>
        private static void AddLanguage(string languageName, string languageSelector, string resourceFileName)
        {
            bool languageIsSupported = false;
            bool osHasMatchingLanguagePack = false;

            // The first two letters of the selector name the language, e.g. "nb" for "nb-NO".
            // shortCode is the folder name tried first.
            var twoLetterCode = languageSelector.Substring(0, 2);
            var shortCode = languageSelector;
            switch (languageSelector)
            {
                // Chinese resources are looked up in the zh-CHS and zh-CHT folders rather than
                // zh-CN and zh-TW.
                case "zh-CN":
                    shortCode = "zh-CHS";
                    break;
                case "zh-TW":
                    shortCode = "zh-CHT";
                    break;
            }

            var installedCultures = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
            // The OS check compares only the ISO language, so any installed culture of the same
            // language counts, e.g. fr-CA for fr-FR.
            foreach (var availableCulture in installedCultures)
            {
                if (availableCulture.TwoLetterISOLanguageName == twoLetterCode)
                {
                    osHasMatchingLanguagePack = true;
                    break;
                }
            }


            // English needs no resource file, but it still has to pass the installed-culture check
            // below.
            if (twoLetterCode == "en")
            {
                languageIsSupported = true;
            }
            else 
            {
                // When BaseDirectory ends with a separator, GetDirectoryName only drops it,
                // leaving the application folder itself.
                string baseFolder = IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
                string localeFolder = IO.Path.Combine(baseFolder, shortCode);
                string localizedResourceFileName = IO.Path.Combine(localeFolder, resourceFileName);
                // Lookup order is the specific folder such as de-DE, then the neutral folder such
                // as de, then for Norwegian the no folder. The first file found marks the language
                // as supported.
                if (IO.File.Exists(localizedResourceFileName))
                {
                    languageIsSupported = true;
                }
                else // neutral culture resources, i.e. <Installdir>\fr, <Installdir>\es, <Installdir>\pt
                {
                    localeFolder = IO.Path.Combine(baseFolder, twoLetterCode);
                    localizedResourceFileName = IO.Path.Combine(localeFolder, resourceFileName);
                    if (IO.File.Exists(localizedResourceFileName))
                    {
                        languageIsSupported = true;
                    }
                    else
                    {
                        string codeOverride = null;
                        switch (twoLetterCode)
                        {
                            // Both nb and nn fall back to the shared no folder, so nb-NO checks
                            // nb-NO, then nb, then no.
                            case "nb":
                            case "nn":
                                codeOverride = "no";
                                break;
                        }
                        if (!string.IsNullOrEmpty(codeOverride))
                        {
                            localeFolder = IO.Path.Combine(baseFolder, codeOverride);
                            localizedResourceFileName = IO.Path.Combine(localeFolder, resourceFileName);
                            if (IO.File.Exists(localizedResourceFileName))
                            {
                                languageIsSupported = true;
                            }
                        }
                    }
                }
            }

            // Both conditions are required; a translated language with no matching installed
            // culture is left out.
            if (languageIsSupported)
            {
                if (osHasMatchingLanguagePack)
                {
                    _languages.Add(new LanguageSelection(languageName, languageSelector));
                }
            }
        }

        /// <summary>
        /// Sets the UI culture of the current thread to the culture selected in the registry.
        /// </summary>
        public static void UpdateCurrentUICulture()
        {
            // Any failure, such as a stored name that is not a valid culture, is swallowed and
            // leaves the UI culture unchanged.
            try
            {
                // CurrentCultureName prefers the stored registry choice; the UI culture is
                // replaced only when the name differs.
                string cultureName = CurrentCultureName;
                if (cultureName != Thread.CurrentThread.CurrentUICulture.Name)
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            }
            catch (Exception) {}   
        }

        /// <summary>
        /// Call this from within a Service to apply the service culture to the default thread cultures.
        /// For executable applications call UpdateCurrentUICulture.
        /// </summary>
        public static void UpdateServiceCultureForAppDomain()
        {
            // Both the formatting and UI cultures take the HKLM choice, on the calling thread and
            // as the default for threads created later.
            DefaultThreadCulture = ServiceCulture;
            DefaultThreadUICulture = ServiceCulture;
        }

        /// <summary>
        /// The culture new threads start with: the public DefaultThreadCurrentCulture when it can
        /// be read, otherwise the private field, otherwise the process current culture.
        /// </summary>
        public static CultureInfo DefaultThreadCulture
        {
            get
            {
                CultureInfo ret = CultureInfo.CurrentCulture;
                try
                {
                    // A null result means no default has been set, so the current culture is kept.
                    ret = (CultureInfo)typeof(CultureInfo).InvokeMember("DefaultThreadCurrentCulture", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null) ?? ret;
                }
                catch (Exception)
                {
                    try
                    {
                        // InvokeMember throws when the public property does not exist; the private
                        // field is read instead.
                        ret = (CultureInfo)typeof(CultureInfo).InvokeMember("s_userDefaultCulture", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField, null, null, null);
                    }
                    catch (Exception) { }
                }
                return ret;
            }
            set
            {
                // The calling thread is set first, so it changes even if both reflection paths
                // below fail.
                Thread.CurrentThread.CurrentCulture = value;

                try
                {
                    // The default for other threads goes through the public property, or through
                    // the private field if the property is missing; failures of both are ignored.
                    typeof(CultureInfo).InvokeMember("DefaultThreadCurrentCulture", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty, null, value, new object[] { value });
                }
                catch (Exception)
                {
                    try
                    {
                        typeof(CultureInfo).InvokeMember("s_userDefaultCulture", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.SetField, null, value, new object[] { value });
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Same lookup and fallbacks as DefaultThreadCulture, applied to the UI culture and its
        /// s_userDefaultUICulture field.
        /// </summary>
        public static CultureInfo DefaultThreadUICulture
        {
            get
            {
                CultureInfo ret = CultureInfo.CurrentUICulture;
                try
                {
                    ret = (CultureInfo)typeof(CultureInfo).InvokeMember("DefaultThreadCurrentUICulture", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty, null, null, null) ?? ret;
                }
                catch (Exception)
                {
                    try
                    {
                        ret = (CultureInfo)typeof(CultureInfo).InvokeMember("s_userDefaultUICulture", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField, null, null, null);
                    }
                    catch (Exception) { }
                }
                return ret;
            }
            set
            {
                // As with DefaultThreadCulture, the current thread is updated before the
                // reflection attempts.
                Thread.CurrentThread.CurrentUICulture = value;
                try
                {
                    typeof(CultureInfo).InvokeMember("DefaultThreadCurrentUICulture", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty, null, value, new object[] { value });
                }
                catch (Exception)
                {
                    try
                    {
                        typeof(CultureInfo).InvokeMember("s_userDefaultUICulture", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.SetField, null, value, new object[] { value });
                    }
                    catch (Exception) { }
                }
            }
        }

        public static string CurrentCultureName
        {
            get
            {
                // A non-empty stored name wins; otherwise the current culture name, e.g. "en-US",
                // is returned.
                string ret = CultureInfo.CurrentCulture.Name;
                string registryValue = GetCultureNameRegistryValue;
                if (!string.IsNullOrEmpty(registryValue))
                {
                    ret = registryValue;
                }
                return ret;
            }
        }

        /// <summary>
        /// Reads the stored choice from HKCU, or from HKLM when the process runs as LocalSystem or
        /// the HKCU read fails.
        /// </summary>
        public static string GetCultureNameRegistryValue
        {
            get
            {
                string ret = string.Empty;

                var principal = WindowsIdentity.GetCurrent();
                // IsSystem is true when the process identity is the LocalSystem account.
                var isLocalSystem = principal.IsSystem;
                if (!isLocalSystem)
                {
                    try
                    {
                        using (RegistryKey hkcuRegistryKey = Registry.CurrentUser.OpenSubKey(SeagullCommonPreferenceRegistryArea))
                        {
                            // OpenSubKey returns null when the key is missing, so GetValue then
                            // throws and the catch switches to HKLM. A Language value that is not
                            // a string yields null.
                            ret = hkcuRegistryKey.GetValue("Language", "") as string;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure reading HKCU falls back to the machine-wide value.
                        isLocalSystem = true;
                    }
                }

                if (isLocalSystem)
                {
                    ret = GetServiceCultureNameRegistryValue;
                }

                return ret;
            }
        }

        /// <summary>
        /// The machine-wide choice used by LocalSystem processes. It is empty when the key or value
        /// is missing or unreadable.
        /// </summary>
        public static string GetServiceCultureNameRegistryValue
        {
            get
            {
                string ret = string.Empty;
                try
                {
                    using (RegistryKey hklmRegistryKey = Registry.LocalMachine.OpenSubKey(SeagullCommonPreferenceRegistryArea))
                    {
                        // The as-cast turns a Language value that is not a string into null, so
                        // the result can be null as well as empty.
                        ret = hklmRegistryKey.GetValue("Language", "") as string;
                    }
                }
                catch (Exception) { }
                return ret;
            }
        }

        public static CultureInfo CurrentCulture
        {
            get
            {
                try
                {
                    // An unknown stored name makes the constructor throw; the process culture is
                    // returned instead.
                    return new CultureInfo(CurrentCultureName);
                }
                catch (Exception) { }
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// The registry settings for the LocalMachine\Software\Seagull Scientific\Common\Preferences.  If you want your executing instance
        /// to follow the registry settings found in HKCU\Software\Seagull Scientific\Common\Preferences, then use @CurrentCulture.Name
        /// </summary>
        public static CultureInfo ServiceCulture
        {
            get
            {
                try
                {
                    string cultureSelection = GetServiceCultureNameRegistryValue;
                    // Blank HKLM values skip construction and go straight to the process culture.
                    if (!string.IsNullOrWhiteSpace(cultureSelection))
                    {
                        return new CultureInfo(cultureSelection);
                    }
                }
                catch (Exception) { }
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// Stores the user's choice under HKCU; CreateSubKey opens the key or creates it. Returns
        /// false on any exception, including a null argument.
        /// </summary>
        public static bool SetCultureRegistryValue(LanguageSelection cultureSelection)
        {
            try
            {
                using (RegistryKey hkcuRegistryKey = Registry.CurrentUser.CreateSubKey(SeagullCommonPreferenceRegistryArea))
                {
                    if (hkcuRegistryKey != null)
                    {
                        hkcuRegistryKey.SetValue("Language", cultureSelection.CultureSelector);
                        return true;
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Same as the LanguageSelection overload, but stores cultureInfo.Name, which need not
        /// match a row of the language table.
        /// </summary>
        public static bool SetCultureRegistryValue(CultureInfo cultureInfo)
        {
            try
            {
                using (RegistryKey hkcuRegistryKey = Registry.CurrentUser.CreateSubKey(SeagullCommonPreferenceRegistryArea))
                {
                    if (hkcuRegistryKey != null)
                    {
                        hkcuRegistryKey.SetValue("Language", cultureInfo.Name);
                        return true;
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Sets the registry settings for the LocalMachine\Software\Seagull Scientific\Common\Preferences, which are used
        /// by components running under the LocalSystem identity.
        /// </summary>
        /// <param name="cultureSelection"></param>
        /// <returns></returns>
        public static bool SetServiceCultureRegistryValue(LanguageSelection cultureSelection)
        {
            try
            {
                // Writing under HKLM needs write access to that key; without it, the exception is
                // caught and false is returned.
                using (RegistryKey hklmRegistryKey = Registry.LocalMachine.CreateSubKey(SeagullCommonPreferenceRegistryArea))
                {
                    if (hklmRegistryKey != null)
                    {
                        hklmRegistryKey.SetValue("Language", cultureSelection.CultureSelector);
                        return true;
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Win32 locale query. With LOCALE_RETURN_NUMBER, the value is written as a number into
        /// lpLCData, and the return value is the count of characters written, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetLocaleInfoW", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern int GetLocaleInfoW(int Locale, uint LCType, out int lpLCData, int cchData);
        /// <summary>
        /// Flag ORed with an LCTYPE so the result comes back as a number instead of text.
        /// </summary>
        private const uint LOCALE_RETURN_NUMBER = 0x20000000;
        private const uint LOCALE_ILZERO = 0x00000012;  // leading zeros

        /// <summary>
        /// Reads the locale's leading zero setting directly from Windows.
        /// </summary>
        /// <param name="localeID">The locale ID; ILZERO 0 means do not show leading zeros</param>
        /// <returns></returns>
        public static bool ShowLeadingZero(int localeID)
        {
            int lcidByte;
            // cchData counts wide characters, so an int buffer is sizeof(int)/sizeof(char) = 2
            // characters.
            if (GetLocaleInfoW(localeID, LOCALE_RETURN_NUMBER | LOCALE_ILZERO, out lcidByte, sizeof(int) / sizeof(char)) > 0)
            {
                // A stored 0 means a value such as one half is shown as .5 rather than 0.5.
                if (lcidByte == 0)
                    return false;

                return true;
            }

            // If the query fails, a leading zero is assumed.
            return true;
        }
    }
}
