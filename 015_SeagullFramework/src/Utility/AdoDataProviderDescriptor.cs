/*
 * Describes an ADO.NET data provider as a database driver entry: the constructor fills the base
 * descriptor's description, provider type and file details from the given path, and keeps the
 * provider's names and private flag in read-only properties.
 */
using System.Diagnostics;
using System.IO;

namespace Seagull.Framework.Utility
{
    public class AdoDataProviderDescriptor : DatabaseDriverDescriptorBase
    {
        /// <summary>
        /// path must name an existing file, because FileVersionInfo.GetVersionInfo throws
        /// FileNotFoundException otherwise.
        /// </summary>
        public AdoDataProviderDescriptor(string description, string shortName, string invariantName, string assemblyQualifiedName, string path, bool isPrivate = false)
        {
            Description = description;
            ProviderTypeInfo = new DataProviderTypeInfo() { ProviderType = DataProviderTypeInfo.DataProviderType.Ado, Name = Seagull.Framework.Properties.Resources.Ado_Name};
            FileInfo = new FileInfo(path);
            FileVersionInfo = FileVersionInfo.GetVersionInfo(path);
            ShortName = shortName;
            InvariantName = invariantName;
            AssemblyQualifiedName = assemblyQualifiedName;
            IsPrivate = isPrivate;
        }

        public string ShortName
        {
            get;
            private set;
        }

        public string InvariantName
        {
            get;
            private set;
        }

        public string AssemblyQualifiedName
        {
            get;
            private set;
        }

        public bool IsPrivate
        {
            get;
            private set;
        }
    }
}
