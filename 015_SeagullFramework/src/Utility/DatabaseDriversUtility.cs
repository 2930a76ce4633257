/*
 * Lists the database access components installed on the machine and wraps each one in a
 * descriptor. OLE DB providers come from the OleDbEnumerator root enumerator, and ODBC driver
 * names come from SQLGetInstalledDriversW in odbccp32. ADO.NET providers come from the
 * DbProviderFactories registry. Provider assemblies named by the caller are looked up beside the
 * executing assembly and, through GacUtility, in the GAC. The members share no state and can be
 * called in any order.
 */
namespace Seagull.Framework.Utility
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.OleDb;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using GACManagerApi;

    public class DatabaseDriversUtility
    {
        /// <summary>
        /// Gets a list of OleDB providers present in the system
        /// </summary>
        public IEnumerable<OleDbProviderDescriptor> OleDbProviders
        {
            // An iterator: nothing is read until the result is enumerated, and each enumeration
            // opens a new enumerator reader.
            get
            {
                // Create an enumerator reader
                var rdr = OleDbEnumerator.GetRootEnumerator();

                while (rdr.Read())
                {
                    // Get the type of data source
                    int srcType;
                    try
                    {
                        // Any read or cast failure becomes 0, so such a row is skipped.
                        srcType = (int)rdr.GetValue(3);
                    }
                    catch
                    {
                        srcType = 0;
                    }

                    // If we have a driver, return it
                    if (srcType == 1)
                    {
                        // as yields null when a column does not hold a string.
                        var description = rdr.GetValue(2) as string;
                        var clsId = rdr.GetValue(5) as string;
                        yield return new OleDbProviderDescriptor(description, clsId);
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of ODBC drivers present in the system
        /// </summary>
        public IEnumerable<OdbcDriverDescriptor> OdbcDrivers
        {
            get
            {
                // The names are fetched when the property is read; only the wrapping into
                // descriptors is deferred.
                return this.GetOdbcDriverNames().Select(n => new OdbcDriverDescriptor(n));
            }
        }

        /// <summary>
        /// CharSet.Unicode matches the wide-character entry point and the char[] buffer.
        /// </summary>
        [DllImport(@"odbccp32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool
        SQLGetInstalledDriversW(
            char[] lpszBuf,
            ushort cbufMax,
            out ushort pcbBufOut
            );

        public string[] GetOdbcDriverNames()
        {
            // Results
            string[] ret = new string[0];

            // API data
            const ushort BufSize = 65535;
            // BufSize is 65535, the largest value the ushort cbufMax parameter can carry.
            char[] driverInfo = new char[BufSize];
            ushort bytesCopied;
            
            // Make the API call
            bool result = SQLGetInstalledDriversW(driverInfo, BufSize, out bytesCopied);
            
            // Process results
            if (result)
            {
                // Trim trailing nulls
                char[] trimmed = new char[bytesCopied - 1];
                // Keeps the first bytesCopied - 1 characters: with "A\0B\0" and a count of 4,
                // "A\0B" is kept, which splits into "A" and "B".
                Array.Copy(driverInfo, trimmed, bytesCopied - 1);
                
                // Get null-separated string and tokenize
                string stringified = new string(trimmed);
                char[] separator = new char[] { '\0' };
                // Split keeps empty entries, so consecutive separators give empty names.
                ret = stringified.Split(separator);
            }
            
           // When the call returns false, the result is an empty array.
           return ret;
        }

        /// <summary>
        /// Gets the ADO data providers contained in the given assemblies, found either
        /// next to this assembly or in the GAC.
        /// </summary>
        /// <param name="assemblyNames">File names of the provider assemblies</param>
        public IEnumerable<AdoDataProviderDescriptor> GetPrivateProvidersFromAssemblies(string[] assemblyNames)
        {
            // A name can match both beside this assembly and in the GAC; every match is added, and
            // duplicates are not removed.
            var providers = new List<AdoDataProviderDescriptor>();
            // If no directory is found, the empty path leaves the assembly name relative to the
            // current directory.
            var path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            foreach (var assemblyName in assemblyNames)
            {
                AdoDataProviderDescriptor provider;
                if (this.TryGetPrivateProviderFromPath(assemblyName, path, out provider))
                {
                    providers.Add(provider);
                }
                AdoDataProviderDescriptor[] providersFromGac;
                if (this.TryGetPrivateProviderFromGac(assemblyName, out providersFromGac))
                {
                    providers.AddRange(providersFromGac);
                }
            }
            return providers;
        }

        private bool TryGetPrivateProviderFromPath(string assemblyName, string path, out AdoDataProviderDescriptor descriptor)
        {
            descriptor = null;
            var filepath = System.IO.Path.Combine(path, assemblyName);
            if (!System.IO.File.Exists(filepath))
            {            
                // A missing file yields false and a null descriptor.
                return false;
            }
            var versionInfo = FileVersionInfo.GetVersionInfo(filepath);
            var assemblyNameObj = System.Reflection.AssemblyName.GetAssemblyName(filepath);
            // Comments and FileDescription come from the file's version resource; the last
            // argument is true here but false for GAC and factory entries.
            descriptor = new AdoDataProviderDescriptor(versionInfo.Comments, versionInfo.FileDescription, assemblyNameObj.Name, assemblyNameObj.FullName, filepath, true);
            return true;
        }

        private bool TryGetPrivateProviderFromGac(string assemblyName, out AdoDataProviderDescriptor[] descriptors)
        {

            descriptors = null;
            AssemblyDescription[] gacProviders;
            // One name can match several GAC entries, and each match becomes its own descriptor.
            if (!GacUtility.TryGetAssemblyDescription(assemblyName, out gacProviders))
            {
                return false;
            }

            descriptors = gacProviders
                .Select(d => new { d, versionInfo = FileVersionInfo.GetVersionInfo(d.Path) })
                .Select(a => new AdoDataProviderDescriptor(a.versionInfo.Comments, a.versionInfo.FileDescription, a.d.Name, a.d.DisplayName, a.d.Path, false))
                .ToArray();
            return true;
        }

        /// <summary>
        /// Gets a list of ADO data providers present in the system
        /// </summary>
        public IEnumerable<AdoDataProviderDescriptor> AdoDataProviders
        {
            get
            {
                var providers = DbProviderFactories.GetFactoryClasses();

                // Deferred: GetFactory runs for each row only during enumeration, so a factory
                // that fails to load throws there, not when the property is read.
                return providers.Rows
                    .Cast<DataRow>()
                    .Select(row => new
                    {
                        row,
                        path = DbProviderFactories.GetFactory(row).GetType().Assembly.Location
                    })
                    .Select(a => new AdoDataProviderDescriptor(
                        a.row[1] as string,
                        a.row[0] as string,
                        a.row[2] as string,
                        a.row[3] as string,
                        a.path,
                        false));
            }
        }
    }
}
