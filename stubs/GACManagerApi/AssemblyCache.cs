// Stand-in for the GACManagerApi library (not served by NuGet): enumerates the global assembly
// cache by walking its folders (<root>\<Name>\[v4.0_]<Version>_<Culture>_<PublicKeyToken>\<Name>.dll)
// on Windows (.NET 4 and 2.0 caches) and on Mono (<mono lib>/gac). Only what 015 GacUtility calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GACManagerApi.Fusion
{
    /// <summary>
    /// The identity of one assembly in the cache.
    /// </summary>
    public interface IAssemblyName
    {
        string Name { get; }
        string Version { get; }
        string Culture { get; }
        string PublicKeyToken { get; }
        string Path { get; }
    }

    internal sealed class CachedAssemblyName : IAssemblyName
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Culture { get; set; }
        public string PublicKeyToken { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// Walks the cache, one assembly per GetNextAssembly call; null when done. A non-null
    /// assemblyName keeps only the assemblies of that simple name.
    /// </summary>
    public class AssemblyCacheEnumerator
    {
        private readonly IEnumerator<IAssemblyName> _names;

        public AssemblyCacheEnumerator(string assemblyName)
        {
            _names = Enumerate(assemblyName).GetEnumerator();
        }

        public IAssemblyName GetNextAssembly()
        {
            return _names.MoveNext() ? _names.Current : null;
        }

        /// <summary>
        /// This stub adds a Mono root, &lt;runtime folder&gt;/../gac, after the Windows roots; the
        /// library asks the Windows Fusion API for the cache and reads no folders.
        /// </summary>
        internal static IEnumerable<string> CacheRoots()
        {
            string windir = Environment.GetEnvironmentVariable("WINDIR");
            if (!string.IsNullOrEmpty(windir))
            {
                foreach (string sub in new[] { "GAC_MSIL", "GAC_32", "GAC_64" })
                    yield return System.IO.Path.Combine(windir, "Microsoft.NET", "assembly", sub);
                foreach (string sub in new[] { "GAC", "GAC_MSIL", "GAC_32", "GAC_64" })
                    yield return System.IO.Path.Combine(windir, "assembly", sub);
            }
            string runtimeDir = System.IO.Path.GetDirectoryName(typeof(object).Assembly.Location);
            if (!string.IsNullOrEmpty(runtimeDir))
                yield return System.IO.Path.GetFullPath(System.IO.Path.Combine(runtimeDir, "..", "gac"));
        }

        /// <summary>
        /// This stub lists assemblies from folder names, not from Fusion, so it skips a version
        /// folder whose name, after any "v4.0_" prefix, does not split into exactly three parts at
        /// '_', or that holds no &lt;Name&gt;.dll or &lt;Name&gt;.exe.
        /// </summary>
        private static IEnumerable<IAssemblyName> Enumerate(string assemblyName)
        {
            foreach (string root in CacheRoots().Distinct().Where(Directory.Exists))
            {
                foreach (string nameDir in Directory.GetDirectories(root))
                {
                    string name = System.IO.Path.GetFileName(nameDir);
                    if (assemblyName != null && !string.Equals(name, assemblyName, StringComparison.OrdinalIgnoreCase))
                        continue;

                    foreach (string versionDir in Directory.GetDirectories(nameDir))
                    {
                        string folder = System.IO.Path.GetFileName(versionDir);
                        if (folder.StartsWith("v4.0_", StringComparison.Ordinal))
                            folder = folder.Substring(5);
                        string[] parts = folder.Split('_');
                        if (parts.Length != 3)
                            continue;

                        string file = new[] { ".dll", ".exe" }.Select(ext => System.IO.Path.Combine(versionDir, name + ext)).FirstOrDefault(File.Exists);
                        if (file == null)
                            continue;

                        yield return new CachedAssemblyName
                        {
                            Name = name,
                            Version = parts[0],
                            Culture = string.IsNullOrEmpty(parts[1]) ? "neutral" : parts[1],
                            PublicKeyToken = parts[2],
                            Path = file
                        };
                    }
                }
            }
        }
    }
}

namespace GACManagerApi
{
    using GACManagerApi.Fusion;

    /// <summary>
    /// Name, display name and file of one cached assembly.
    /// </summary>
    public class AssemblyDescription
    {
        public AssemblyDescription(IAssemblyName assemblyName)
        {
            Name = assemblyName.Name;
            Path = assemblyName.Path;
            DisplayName = string.Format("{0}, Version={1}, Culture={2}, PublicKeyToken={3}",
                assemblyName.Name, assemblyName.Version, assemblyName.Culture, assemblyName.PublicKeyToken);
        }

        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Path { get; private set; }
    }
}
