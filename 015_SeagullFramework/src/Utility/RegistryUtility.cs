using System;
using Microsoft.Win32;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Utility class for accessing the Windows registry.
    /// </summary>
    public static class RegistryUtility
    {
        /// <summary>
        /// Resolves the hive and full path with ParseRegistryPath, then creates every missing key
        /// along that path. The caller owns the returned key and must dispose it. Throws
        /// RegistryPathException when registryPath has no "Root:" or "UserRoot:" prefix.
        /// </summary>
        public static RegistryKey CreateKey(string rootPath, string registryPath)
        {
            RegistryKey rootKey;
            ParseRegistryPath(rootPath, ref registryPath, out rootKey);
            return rootKey.CreateSubKey(registryPath);
        }

        /// <summary>
        /// Deletes only when both the parent and subKey exist, so a missing key at either level
        /// does nothing instead of throwing. RegistryKey.DeleteSubKey still throws if subKey has
        /// child keys of its own.
        /// </summary>
        public static void DeleteSubKey(RegistryKey rootKey, string rootKeyName, string subKey)
        {
            using (RegistryKey RootKey = rootKey.OpenSubKey(rootKeyName, true))
            {
                if ((RootKey != null) && (RootKey.OpenSubKey(subKey) != null))
                {
                    RootKey.DeleteSubKey(subKey);
                }
            }
        }

        /// <summary>
        /// Only the parent key is checked. RegistryKey.DeleteValue throws ArgumentException when
        /// valueName does not exist.
        /// </summary>
        public static void DeleteValue(RegistryKey rootKey, string rootKeyName, string valueName)
        {
            using (RegistryKey RootKey = rootKey.OpenSubKey(rootKeyName, true))
            {
                if (RootKey != null)
                {
                    RootKey.DeleteValue(valueName);
                }
            }
        }

        /// <summary>
        /// Opens a registry key.
        /// </summary>
        /// <param name="rootPath">Registry path for variables Root and UserRoot from the path parameter.</param>
        /// <param name="registryPath">Registry path without the top node (Root: or UserRoot:).</param>
        /// <param name="writable">Set whether the key should be writable.</param>
        /// <returns>An already-open RegistryKey.</returns>
        public static RegistryKey OpenKey(string rootPath, string registryPath, bool writable)
        {
            RegistryKey rootKey;
            // Returns null when the resolved key does not exist; otherwise the caller must dispose
            // it. Example: rootPath "SOFTWARE\App" with registryPath "UserRoot:Settings" opens
            // HKCU\SOFTWARE\App\Settings.
            ParseRegistryPath(rootPath, ref registryPath, out rootKey);
            return rootKey.OpenSubKey(registryPath, writable);
        }

        /// <summary>
        /// Opens a registry key in read-only mode.
        /// </summary>
        /// <param name="rootPath">Registry path for variables Root and UserRoot from the path parameter.</param>
        /// <param name="registryPath">Registry path without the top node (Root: or UserRoot:).</param>
        /// <returns>An already-open RegistryKey.</returns>
        public static RegistryKey OpenKeyReadOnly(string rootPath, string registryPath)
        {
            bool writable = false;
            return OpenKey(rootPath, registryPath, writable);
        }

        /// <summary>
        /// Gets a value of type uint from the registry or returns a provided default.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static uint GetUInt(RegistryKey key, string name, uint defaultValue)
        {
            if (key != null)
            {
                // Because defaultValue is passed to GetValue, a missing value comes back as the
                // default itself and then passes the type test. A null key skips the read
                // entirely.
                object value = key.GetValue(name, defaultValue);

                if (value is uint || value is int)
                    return value is int ? unchecked((uint)(int)value) : (uint)value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets a value of type uint from the registry or returns a provided default.
        /// </summary>
        /// <param name="rootKey">Key to retrieve the value from.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static uint GetUIntImmediate(RegistryKey rootKey, string subKey, string name, uint defaultValue)
        {
            // OpenSubKey returns null for a missing subkey, and GetUInt then returns defaultValue,
            // so a missing key does not throw. The key is read-only and is disposed before
            // returning.
            using (RegistryKey Key = rootKey.OpenSubKey(subKey))
            {
                return GetUInt(Key, name, defaultValue);
            }
        }

        /// <summary>
        /// Gets a value of type uint from the registry or doesn't go anywhere.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Whether requested value was found in registry. If value isn't found, the third paramater defaultValue is not changed. If value is found, defaultValue is set to the requested value.</returns>
        public static bool LoadUInt(RegistryKey key, string name, ref uint defaultValue)
        {
            // The ref variable is written only when the value read has the expected type. A null
            // key leaves it unchanged and returns false.
            if (key != null)
            {
                object value = key.GetValue(name, defaultValue);

                if (value is uint || value is int)
                {
                    defaultValue = value is int ? unchecked((uint)(int)value) : (uint)value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets a value of type int from the registry or returns a provided default.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static int GetInt(RegistryKey key, string name, int defaultValue)
        {
            if (key != null)
            {
                // Only DWORD-shaped results are accepted. A string or binary value with the same
                // name is not parsed and yields defaultValue.
                object value = key.GetValue(name, defaultValue);

                if (value is uint || value is int)
                    return (int)value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets a value of type int from the registry or returns a provided default.
        /// </summary>
        /// <param name="rootKey">Key to retrieve the value from.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static int GetIntImmediate(RegistryKey rootKey, string subKey, string name, int defaultValue)
        {
            // A missing subkey gives a null key, so defaultValue is returned.
            using (RegistryKey Key = rootKey.OpenSubKey(subKey))
            {
                return GetInt(Key, name, defaultValue);
            }
        }

        /// <summary>
        /// Gets a value of type int from the registry or doesn't go anywhere.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Whether requested value was found in registry. If value isn't found, the third paramater defaultValue is not changed. If value is found, defaultValue is set to the requested value.</returns>
        public static bool LoadInt(RegistryKey key, string name, ref int defaultValue)
        {
            // The ref variable is written only when the value read has the expected type. A null
            // key leaves it unchanged and returns false.
            if (key != null)
            {
                object value = key.GetValue(name, defaultValue);

                if (value is uint || value is int)
                {
                    defaultValue = (int)value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves a value of Int32 to the registry.
        /// </summary>
        /// <param name="key">Key to store the value in.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveInt(RegistryKey key, string name, int valueToSave)
        {
            // Stored as REG_DWORD so GetInt and GetBool can read it back. A null key, such as one
            // from an OpenSubKey that found nothing, makes this a no-op.
            if (key != null)
                key.SetValue(name, valueToSave, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Saves a value of Int32 to the registry.
        /// </summary>
        /// <param name="rootKey">Key to store the value in.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveIntImmediate(RegistryKey rootKey, string subKey, string name, int valueToSave)
        {
            // Opened writable but never created. When the subkey does not exist, nothing is saved
            // and no error is raised.
            using (RegistryKey Key = rootKey.OpenSubKey(subKey, true))
            {
                SaveInt(Key, name, valueToSave);
            }
        }

        /// <summary>
        /// Gets a value of type bool from the registry or returns a provided default.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static bool GetBool(RegistryKey key, string name, bool defaultValue)
        {
            if (key != null)
            {
                // Booleans are stored as numbers: any nonzero DWORD reads as true and zero as
                // false. Text such as "true" is not recognized and yields defaultValue.
                object value = key.GetValue(name, defaultValue);

                if (value is uint || value is int)
                    return ((int)value != 0);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets a value of type bool from the registry or returns a provided default.
        /// </summary>
        /// <param name="rootKey">Key to retrieve the value from.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static bool GetBoolImmediate(RegistryKey rootKey, string subKey, string name, bool defaultValue)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey))
            {
                return GetBool(Key, name, defaultValue);
            }
        }

        /// <summary>
        /// Gets a value of type bool from the registry or doesn't go anywhere.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Whether requested value was found in registry. If value isn't found, the third paramater defaultValue is not changed. If value is found, defaultValue is set to the requested value.</returns>
        public static bool LoadBool(RegistryKey key, string name, ref bool defaultValue)
        {
            if (key != null)
            {
                object value = key.GetValue(name, defaultValue);

                if (value is uint || value is int)
                {
                    defaultValue = ((int)value != 0);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves a value of Bool to the registry.
        /// </summary>
        /// <param name="key">Key to store the value in.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveBool(RegistryKey key, string name, bool valueToSave)
        {
            // Written as DWORD 1 or 0 rather than as text, matching what GetBool and LoadBool
            // accept.
            if (key != null)
                key.SetValue(name, valueToSave ? 1 : 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Saves a value of Bool to the registry.
        /// </summary>
        /// <param name="rootKey">Key to store the value in.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveBoolImmediate(RegistryKey rootKey, string subKey, string name, bool valueToSave)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey, true))
            {
                SaveBool(Key, name, valueToSave);
            }
        }

        /// <summary>
        /// Gets a value of type string from the registry or returns a provided default.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static string GetString(RegistryKey key, string name, string defaultValue)
        {
            if (key != null)
            {
                // REG_EXPAND_SZ values also come back as string, with their environment variables
                // expanded by GetValue. A REG_MULTI_SZ value comes back as string[], fails the
                // test and yields defaultValue.
                object value = key.GetValue(name, defaultValue);

                if (value is string)
                    return value as string;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets a value of type string from the registry or returns a provided default.
        /// </summary>
        /// <param name="rootKey">Key to retrieve the value from.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static string GetStringImmediate(RegistryKey rootKey, string subKey, string name, string defaultValue)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey))
            {
                return GetString(Key, name, defaultValue);
            }
        }

        /// <summary>
        /// With valueName null, GetValue reads the key's unnamed default value. A missing subkey
        /// returns defaultValue without calling GetString.
        /// </summary>
        public static string GetStringFromSubKey(RegistryKey key, string subKey, string valueName = null, string defaultValue = null)
        {
            using (RegistryKey subk = key.OpenSubKey(subKey))
            {
                return subk != null ? GetString(subk, valueName, defaultValue) : defaultValue;
            }
        }

        /// <summary>
        /// Gets a value of type string from the registry or doesn't go anywhere.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Whether requested value was found in registry. If value isn't found, the third paramater defaultValue is not changed. If value is found, defaultValue is set to the requested value.</returns>
        public static bool LoadString(RegistryKey key, string name, ref string defaultValue)
        {
            if (key != null)
            {
                // The ref variable is written only when a string is read. A null key leaves it
                // unchanged and returns false.
                object value = key.GetValue(name, defaultValue);

                if (value is string)
                {
                    defaultValue = value as string;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves a value of String to the registry.
        /// </summary>
        /// <param name="key">Key to store the value in.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveString(RegistryKey key, string name, string valueToSave)
        {
            // SetValue rejects a null valueToSave, so callers must pass a string; an empty string
            // is allowed.
            if (key != null)
                key.SetValue(name, valueToSave, RegistryValueKind.String);
        }

        /// <summary>
        /// Saves a value of String to the registry.
        /// </summary>
        /// <param name="rootKey">Key to store the value in.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveStringImmediate(RegistryKey rootKey, string subKey, string name, string valueToSave)
        {
            // Never creates the subkey. If it is missing, nothing is written.
            using (RegistryKey Key = rootKey.OpenSubKey(subKey, true))
            {
                SaveString(Key, name, valueToSave);
            }
        }

        /// <summary>
        /// Gets a value of type String[] from the registry or returns a provided default.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static string[] GetStringArray(RegistryKey key, string name, string[] defaultValue)
        {
            if (key != null)
            {
                // Only REG_MULTI_SZ values come back as string[]. A single string value with the
                // same name is not wrapped and yields defaultValue.
                object value = key.GetValue(name, defaultValue);

                if (value is string[])
                    return value as string[];
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets a value of type String[] from the registry or returns a provided default.
        /// </summary>
        /// <param name="rootKey">Key to retrieve the value from.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static string[] GetStringArrayImmediate(RegistryKey rootKey, string subKey, string name, string[] defaultValue)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey))
            {
                return GetStringArray(Key, name, defaultValue);
            }
        }

        /// <summary>
        /// Gets a value of type String[] from the registry or doesn't go anywhere.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Whether requested value was found in registry. If value isn't found, the third paramater defaultValue is not changed. If value is found, defaultValue is set to the requested value.</returns>
        public static bool LoadStringArray(RegistryKey key, string name, ref string[] defaultValue)
        {
            if (key != null)
            {
                object value = key.GetValue(name, defaultValue);

                if (value is string[])
                {
                    defaultValue = value as string[];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Saves a value of String[] to the registry.
        /// </summary>
        /// <param name="key">Key to store the value in.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveStringArray(RegistryKey key, string name, string[] valueToSave)
        {
            if (key != null)
                key.SetValue(name, valueToSave, RegistryValueKind.MultiString);
        }

        /// <summary>
        /// Saves a value of String[] to the registry.
        /// </summary>
        /// <param name="rootKey">Key to store the value in.</param>
        /// <param name="subKey">Subkey name.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveStringArrayImmediate(RegistryKey rootKey, string subKey, string name, string[] valueToSave)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey, true))
            {
                SaveStringArray(Key, name, valueToSave);
            }
        }

        /// <summary>
        /// Gets a value of type string dictionary from the registry or returns a provided default.
        /// </summary>
        /// <param name="key">Key to retrieve the value from.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <returns>Requested value or default value.</returns>
        public static System.Collections.Generic.IDictionary<string, int> GetDictionary(RegistryKey key, string name, System.Collections.Generic.IDictionary<string, int> defaultValue)
        {
            // Any existing key produces a dictionary, possibly empty, so defaultValue is used only
            // when key is null.
            if (key != null)
            {
                // Dictionaries are stored as StringArrays. Each string uses a "key|value" format.
                System.Collections.Generic.IDictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>();
                // An empty array as the fallback means a missing value yields an empty dictionary
                // rather than null.
                string[] strArray = GetStringArray(key, name, new string[] { });
                if (strArray != null)
                {
                    foreach (string stringValue in strArray)
                    {
                        // An entry must contain exactly one '|' followed by an integer.
                        // "Width|120" gives Width = 120, while "a|b|3" and "Width|x" are skipped.
                        string[] parsedValues = stringValue.Split('|');
                        if (parsedValues != null && parsedValues.Length == 2)
                        {
                            int intValue = 0;
                            // A name that appears twice makes Add throw ArgumentException.
                            if (Int32.TryParse(parsedValues[1], out intValue))
                                dictionary.Add(parsedValues[0], intValue);
                        }
                    }
                }
                return dictionary;
            }
            return defaultValue;
        }

        public static System.Collections.Generic.IDictionary<string, int> GetDictionaryImmediate(RegistryKey rootKey, string subKey, string name, System.Collections.Generic.IDictionary<string, int> defaultValue)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey))
            {
                return GetDictionary(Key, name, defaultValue);
            }
        }

        /// <summary>
        /// Saves a value of string dictionary to the registry.
        /// </summary>
        /// <param name="key">Key to store the value in.</param>
        /// <param name="name">Name of value.</param>
        /// <param name="valueToSave">The value to save.</param>
        public static void SaveDictionary(RegistryKey key, string name, System.Collections.Generic.IDictionary<string, int> valueToSave)
        {
            // Keys must not contain '|'. Otherwise GetDictionary will split such an entry into
            // three or more parts and drop it when reading back.
            if (key != null && valueToSave != null)
            {
                // Dictionaries are stored as StringArrays. Each string uses a "key|value" format.
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                foreach (string strKey in valueToSave.Keys)
                {
                    int intValue = 0;
                    if (valueToSave.TryGetValue(strKey, out intValue))
                    {
                        list.Add(strKey + "|" + intValue.ToString());
                    }
                }

                // An empty dictionary writes nothing, so any value already stored under this name
                // stays as it was.
                if (list.Count > 0) SaveStringArray(key, name, list.ToArray());
            }
        }


        public static void SaveDictionaryImmediate(RegistryKey rootKey, string subKey, string name, System.Collections.Generic.IDictionary<string, int> valueToSave)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey, true))
            {
                SaveDictionary(Key, name, valueToSave);
            }
        }

        public static byte[] GetBytes(RegistryKey key, string name, byte[] defaultValue)
        {
            if (key != null)
            {
                object value = key.GetValue(name, defaultValue);

                // Only binary values pass the test. Other value kinds with the same name yield
                // defaultValue.
                if (value is byte[])
                    return value as byte[];
            }

            return defaultValue;
        }

        public static byte[] GetBytesImmediate(RegistryKey rootKey, string subKey, string name, byte[] defaultValue)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey))
            {
                return GetBytes(Key, name, defaultValue);
            }
        }

        public static bool LoadBytes(RegistryKey key, string name, ref byte[] defaultValue)
        {
            if (key != null)
            {
                // The ref variable is written only when a byte array is read. A null key leaves it
                // unchanged and returns false.
                object value = key.GetValue(name, defaultValue);

                if (value is byte[])
                {
                    defaultValue = value as byte[];
                    return true;
                }
            }

            return false;
        }

        public static void SaveBytes(RegistryKey key, string name, byte[] valueToSave)
        {
            // A null array is skipped rather than passed to SetValue. An empty array is still
            // written.
            if (key != null && valueToSave != null)
                key.SetValue(name, valueToSave, RegistryValueKind.Binary);
        }

        public static void SaveBytesImmediate(RegistryKey rootKey, string subKey, string name, byte[] valueToSave)
        {
            using (RegistryKey Key = rootKey.OpenSubKey(subKey, true))
            {
                SaveBytes(Key, name, valueToSave);
            }
        }

        /// <summary>
        /// Parses a string path for the registry into a usable RegistryKey and registry path.
        /// </summary>
        /// <param name="rootPath">Path for the "Root" and "UserRoot" registry items.</param>
        /// <param name="registryPath">The original path given for the registry.  This path is modified to be the new "sub" path.</param>
        /// <param name="rootKey">The key to use.</param>
        private static void ParseRegistryPath(string rootPath, ref string registryPath, out RegistryKey rootKey)
        {
            // Only the text before the first colon selects the hive, and the text after it is
            // appended to rootPath. With rootPath "SOFTWARE\App", "Root:Printers" gives HKLM and
            // "SOFTWARE\App\Printers", while "userroot:" gives HKCU and "SOFTWARE\App".
            int colonIndex = registryPath.IndexOf(':');

            if (colonIndex == -1)
                throw new RegistryPathException();

            // The colon is kept so the prefix can be compared with "Root:" and "UserRoot:"
            // directly; case is ignored.
            string subPath = registryPath.Substring(0, colonIndex + 1);
            string registryKeyName = registryPath.Substring(colonIndex + 1);

            if (subPath.Equals("Root:", StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = Registry.LocalMachine;
                subPath = rootPath;
            }
            else if (subPath.Equals("UserRoot:", StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = Registry.CurrentUser;
                subPath = rootPath;
            }
            else
                throw new RegistryPathException();

            registryPath = subPath;

            // An empty remainder must not add a trailing backslash, so the path stays exactly
            // rootPath.
            if (registryKeyName.Length > 0)
                registryPath += @"\" + registryKeyName;
        }

        /// <summary>
        /// A simple exception class used to signal problems in registry paths.
        /// </summary>
        public class RegistryPathException : ApplicationException
        {
            public RegistryPathException() :
                base("Registry path is malformed or unknown.")
            {
            }
        }
    }
}
