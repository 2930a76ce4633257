/*
 * Keeps an index of the assemblies in the global assembly cache, built on first use. Its keys are
 * upper-cased file names, and one name can hold several assembly descriptions. Every public read
 * first builds the index if it is still null, then reads it under a shared read lock. RefreshCache
 * rebuilds the index under the exclusive write lock. Lookups upper-case the name they are given,
 * so matching ignores case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SysPath = System.IO.Path;
using GACManagerApi;
using GACManagerApi.Fusion;
using Seagull.Framework;
using Seagull.Framework.Collections;

namespace Seagull.Framework.Utility
{
    public static class GacUtility
    {
        private static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private static MultiValueDictionary<string, AssemblyDescription> _cache;

        public static IEnumerable<AssemblyDescription> Assemblies
        {
            get
            {
                // The refresh has to run before the read lock is taken. RefreshCache enters the
                // write lock, and a ReaderWriterLockSlim created with default settings throws if a
                // thread that holds its read lock tries to do that.
                RefreshCacheIfNeeded();
                _lock.EnterReadLock();
                try
                {
                    return _cache.Values.SelectMany(x => x);
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified file exists in the gac.
        /// </summary>
        public static bool IsFileInGac(string fileName)
        {
            // Upper-casing matches the keys built by RefreshCache, so "system.dll" and
            // "System.Dll" both look up "SYSTEM.DLL". A null name throws here.
            fileName = fileName.ToUpper();
            RefreshCacheIfNeeded();
            _lock.EnterReadLock();
            try
            {
                return _cache.ContainsKey(fileName);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Try to get the descriptions of the assemblies that have the specified file name.
        /// </summary>
        public static bool TryGetAssemblyDescription(string fileName, out AssemblyDescription[] descriptions)
        {
            fileName = fileName.ToUpper();
            RefreshCacheIfNeeded();
            // When the name is missing, descriptions stays null and the method returns false.
            descriptions = null;
            if (!IsFileInGac(fileName))
            {
                return false;
            }

            _lock.EnterReadLock();
            try
            {
                descriptions = _cache[fileName].ToArray();
                return true;
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Refreshes the assembly cache.
        /// </summary>
        public static void RefreshCache()
        {
            _lock.EnterWriteLock();
            try
            {
                // The old dictionary is replaced rather than cleared. The write lock keeps readers
                // out until the loop below has finished filling the new one.
                _cache = new MultiValueDictionary<string, AssemblyDescription>();
                var enumerator = new AssemblyCacheEnumerator(null);
                IAssemblyName asmName = enumerator.GetNextAssembly();
                // GetNextAssembly returns null when enumeration ends, and that stops the loop.
                while (asmName != null)
                {
                    var description = new AssemblyDescription(asmName);
                    // The key is the upper-cased file name taken from the assembly's path. A path
                    // with no file name is stored under the empty string.
                    _cache.Add((SysPath.GetFileName(description.Path) ?? string.Empty).ToUpper(), description);
                    asmName = enumerator.GetNextAssembly();
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Refreshes the GAC Cache if it has not been loaded already.
        /// </summary>
        private static void RefreshCacheIfNeeded()
        {
            // The null check runs without the lock, so two threads that both see null can each
            // call RefreshCache. The write lock makes the two calls run one after the other.
            if (_cache == null)
                RefreshCache();
        }
    }
}
