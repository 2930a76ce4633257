using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// This class holds the build number, build date and build time.
    /// </summary>
    /// <remarks>
    /// It replaces framework.Version.
    /// </remarks>
    public static class AssemblyInfo
    {
        /// <summary>
        /// Determines the build number from the GetExecutingAssembly file version info.
        /// </summary>
        /// <remarks>
        /// This code has to be cut and paste into the header of any executable you want to collect this build number from.
        /// [assembly: AssemblyFileVersion("$Revision$")]
        /// </remarks>
        public static int GetAssemblyBuildNumber()
        {
            Assembly assemb = System.Reflection.Assembly.GetExecutingAssembly();
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assemb.Location);

            int build = fvi.FileBuildPart * 1000 + fvi.FilePrivatePart;
            return build;
        }

        public static string GetAssemblyVersion()
        {
            // Uses CodeBase, so the version is read from the file the assembly was loaded from
            // even when it runs from a shadow copy. Only major and minor are returned, for example
            // "10.2".
            var codeBaseUrl = new System.Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            string codeBasePath = codeBaseUrl.LocalPath;

            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(codeBasePath);
            int major = fvi.FileMajorPart;
            int minor = fvi.FileMinorPart;
            return major.ToString() + "." + minor.ToString();
        }

        /// <summary>
        /// Modifies the concept of version lightly to also express the idea of an option pack, but not quite as far as to say an FCS.
        /// </summary>
        /// <returns>major * 100 + minor * 10.</returns>
        public static int GetAssemblyVersionNumber()
        {
            Assembly assemb = Assembly.GetExecutingAssembly();
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assemb.Location);

            // File version 10.2 gives 1000 + 20 = 1020. A minor part above 9 spills into the major
            // digits, so 10.12 gives 1120.
            int version = fvi.FileMajorPart * 100 + fvi.FileMinorPart * 10;
            return version;
        }

        /// <summary>
        /// Formats the version number into a string.
        /// </summary>
        /// <param name="versionNumber">The version number to format.</param>
        /// <returns>The string representation of the specified versionNumber.</returns>
        public static string GetVersionString(int versionNumber)
        {
            // Reverses GetAssemblyVersionNumber: 1020 gives "10.2". Only the tens digit is kept,
            // so 1025 also gives "10.2".
            return String.Format("{0}.{1}", versionNumber / 100, (versionNumber % 100) / 10);
        }

    }
}
