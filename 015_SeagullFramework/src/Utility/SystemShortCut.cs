using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Security;
using System.Collections.Generic;
using System.IO;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Resolves Windows .lnk shortcut files to their target paths through the shell link COM
    /// interfaces.
    /// </summary>
    public class SystemShortCut
    {
        #region Consts

        const int STGM_READ = 0;
        const int MAX_PATH = 260;

        #endregion

        #region unmanaged

        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);        
        #endregion

        #region Public Methods
        /// <summary>
        /// Parse the link name, return the target file path if it has one of the expected extensions.
        /// </summary>
        /// <param name="filePath">File path to be parsed</param>
        /// <param name="expectedExtentionsInFile">The expected file extentions. e.g. pdf/jpg for PDF or image files</param>
        /// <returns>The lower-cased target file path, or an empty string if it has none of the expected extensions</returns>
        /// <example>
        /// shortcut file name for my.jpg is Shortcut to my.lnk, 
        /// Then your should call : SystemShortCut.Parse(Shortcut to my.lnk, new List&lt;string&gt; { "jpg" });
        /// Then you will get the path of "my.jpg" for return value. 
        /// </example>
        public static string Parse(string filePath, IList<string> expectedExtentionsInFile)
        {
            string ret = string.Empty;
            if (expectedExtentionsInFile == null || expectedExtentionsInFile.Count == 0 || string.IsNullOrEmpty(filePath))
            {
                return ret;
            }

            // The target path is lower-cased before matching, so the extension match is not
            // case-sensitive as long as the extensions passed in are lower case.
            string path = GetRealFilePath(filePath).ToLower();
            if(!string.IsNullOrEmpty(path))
            {
                foreach (string ext in expectedExtentionsInFile)
                {
                    // Extensions are given without the dot. For example, "jpg" matches
                    // "c:\a\my.jpg".
                    if (path.EndsWith("." + ext))
                    {
                        ret = path;
                        break;
                    }
                }
            }

            return ret;
        }



        /// <summary>
        /// Parse the link name, return the target file path if it has the expected extension.
        /// </summary>
        /// <param name="filePath">Link path to be parsed</param>
        /// <param name="expectedExtentionInFile">The expected file extention. e.g. pdf/jpg for PDF or image files</param>
        /// <returns>The lower-cased target file path, or an empty string if it does not have the expected extension</returns>
        /// <example>
        /// shortcut file name for my.jpg is Shortcut to my.lnk, 
        /// Then your should call : SystemShortCut.Parse(Shortcut to my.lnk, "jpg");
        /// Then you will get the path of "my.jpg" for return value. 
        /// </example>
        public static string Parse(string filePath, string expectedExtentionInFile)
        {
            string ret = string.Empty;
            if (string.IsNullOrEmpty(expectedExtentionInFile) || string.IsNullOrEmpty(filePath))
            {
                return ret;
            }

            ret = Parse(filePath, new List<string>() { expectedExtentionInFile });
            return ret;
        }

        public static string GetRealFilePath(string linkPath)
        {
            string ret = string.Empty;

            // Any path that does not end in ".lnk" gives an empty string, as does any failure
            // while loading or resolving the shortcut.
            if (linkPath.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
            {
                // The buffer holds MAX_PATH (260) characters, so longer target paths are not
                // returned in full.
                StringBuilder sb = new StringBuilder(MAX_PATH);

                try
                {
                    ShellLink link = new ShellLink();

                    // Get a pointer to the IPersistFile interface.
                    ((IPersistFile)link).Load(linkPath, STGM_READ);

                    // Resolve the link.
                    ((IShellLinkW)link).Resolve(IntPtr.Zero, SLR_FLAGS.SLR_NO_UI);

                    // Get the path to the link target.
                    WIN32_FIND_DATAW data = new WIN32_FIND_DATAW();
                    ((IShellLinkW)link).GetPath(sb, sb.Capacity, out data, SLGP_FLAGS.SLGP_UNCPRIORITY);

                    ret = sb.ToString();
                }
                catch
                {
                    // Nothing 
                }
            }

            return ret;
        }

        #endregion
    }
}
