/*
 * Handles slash-separated vault paths as plain strings: it finds a parent directory, joins two
 * segments, reads an extension and appends a "?r" revision query. The lenient revision helper
 * leaves marked paths alone and otherwise calls the strict one, which rejects any path that
 * already has a query.
 */
using System.IO;

using Seagull.Librarian.Core;

namespace Seagull.Librarian
{
    internal static class VaultPath
    {
        public static string GetDirectoryName(string path)
        {
            int lastindex = path.LastIndexOf("/");
            // A parent is never cut shorter than the vault root prefix, so a last slash inside
            // that prefix, or no slash at all (-1), returns just the root prefix.
            if (lastindex > Constants.VaultRootLength)
            {
                return path.Substring(0, lastindex);
            }
            return path.Substring(0, Constants.VaultRootLength);
        }

        public static string Combine(string path1, string path2)
        {
            string slash = @"/";

            if(string.IsNullOrEmpty(path1))
            {
                if(string.IsNullOrEmpty(path2))
                {
                    return string.Empty;
                }

                return path2;
            }

            if(string.IsNullOrEmpty(path2))
            {
                if(string.IsNullOrEmpty(path1))
                {
                    return string.Empty;
                }

                return path1;
            }

            // Exactly one slash ends up between the parts: "a/" + "/b" gives "a/b", and "a" + "b"
            // gives "a/b".
            if(path1.EndsWith(slash))
            {
                if(path2.StartsWith(slash))
                {
                    return path1 + path2.Substring(1);
                }

                return path1 + path2;
            }

            if(path2.StartsWith(slash))
            {
                return path1 + path2;
            }

            return path1 + slash + path2;
        }

        public static string GetExtension(string path)
        {
            return Path.GetExtension(path);
        }

        public static string AddRevisionIfNoneExists(string path, int revision)
        {
            // Any "?r" substring counts as an existing revision, so that revision is kept.
            if(path.Contains("?r"))
            {
                return path;
            }

            return AddRevisionOrThrow(path, revision);
        }

        public static string AddRevisionOrThrow(string path, int revision)
        {
            // Any other query text also blocks the append; "x" with revision 3 gives "x?r3".
            if(path.Contains("?"))
            {
                throw new VaultException(string.Format("Couldn't add revision {0} to path {1}.", revision, path));
            }
            return path + "?r" + revision;
        }
    }
}
