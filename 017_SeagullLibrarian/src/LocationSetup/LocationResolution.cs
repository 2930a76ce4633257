using System;
using System.Collections.Generic;
using System.IO;

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Turns the placeholders «appdata», «docs» and «pictures» of stored locations into the
    /// current user's folders and back, so stored settings move with the user. On systems whose
    /// separator is '/', the stored '\' separators are turned too.
    /// </summary>
    public class LocationResolution
    {
        private static readonly KeyValuePair<string, Environment.SpecialFolder>[] Placeholders =
        {
            new KeyValuePair<string, Environment.SpecialFolder>("«appdata»", Environment.SpecialFolder.ApplicationData),
            new KeyValuePair<string, Environment.SpecialFolder>("«pictures»", Environment.SpecialFolder.MyPictures),
            new KeyValuePair<string, Environment.SpecialFolder>("«docs»", Environment.SpecialFolder.Personal)
        };

        public string GetFullPath(string path)
        {
            if (string.IsNullOrEmpty(path) || SeagullPath.IsLibrarian(path))
            {
                return path;
            }

            foreach (KeyValuePair<string, Environment.SpecialFolder> placeholder in Placeholders)
            {
                if (path.StartsWith(placeholder.Key, StringComparison.OrdinalIgnoreCase))
                {
                    path = Environment.GetFolderPath(placeholder.Value) + path.Substring(placeholder.Key.Length);
                    break;
                }
            }

            return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A path inside one of the placeholder folders gets that placeholder (the longest folder
        /// wins); any other path is returned unchanged.
        /// </summary>
        public string GetRelativePath(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith("«"))
            {
                return path;
            }

            string best = null;
            string bestFolder = string.Empty;
            foreach (KeyValuePair<string, Environment.SpecialFolder> placeholder in Placeholders)
            {
                string folder = Environment.GetFolderPath(placeholder.Value);
                bool inside = folder.Length > 0 && path.StartsWith(folder, StringComparison.OrdinalIgnoreCase) &&
                    (path.Length == folder.Length || path[folder.Length] == Path.DirectorySeparatorChar || path[folder.Length] == '\\');
                if (inside && folder.Length > bestFolder.Length)
                {
                    best = placeholder.Key;
                    bestFolder = folder;
                }
            }

            return best == null ? path : best + path.Substring(bestFolder.Length).Replace(Path.DirectorySeparatorChar, '\\');
        }
    }
}
