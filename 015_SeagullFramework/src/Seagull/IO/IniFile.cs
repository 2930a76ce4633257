using System;
using System.IO;

namespace Seagull.IO
{
    /// <summary>
    /// Reads values from an INI file ("[Section]" headers and "Key=Value" lines; ';' starts a comment).
    /// </summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The value of key in section (both matched ignoring case), or an empty string when the
        /// file, the section or the key is missing.
        /// </summary>
        public string ReadValue(string section, string key)
        {
            if (!File.Exists(_path))
                return string.Empty;

            bool inSection = false;
            foreach (string rawLine in File.ReadAllLines(_path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';')
                    continue;

                if (line[0] == '[' && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                int equals = line.IndexOf('=');
                if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(equals + 1).Trim();
            }
            return string.Empty;
        }
    }
}
