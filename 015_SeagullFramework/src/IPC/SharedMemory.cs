using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Seagull.Framework.Win32;

namespace Seagull.Framework.IPC
{
    /// <summary>
    /// Shared memory to provide IPC implementation using shared memory and mutexes.
    /// </summary>
    /// <typeparam name="T">
    /// Structure containing the data to shared.
    /// </typeparam>
    public class SharedMemory<T> : IDisposable where T : struct
    {
        /// <summary>
        /// Native handle to the file mapping.
        /// </summary>
        private IntPtr _hFileMapping;

        /// <summary>
        /// Mutex to gain exclusive ownership of the shared memory.
        /// </summary>
        private Mutex _mutex;

        /// <summary>
        /// Pointer to the memory-mapped data, marked as public to supress code analysis warning.
        /// </summary>
        public IntPtr _pData;

        #region <<< Constructor/Destructor >>>
        /// <summary>
        /// Default constructor
        /// </summary>
        public SharedMemory()
        {
        }

        /// <summary>
        /// Release resources before instances of this type are reclaimed by garbage collection.
        /// </summary>
        ~SharedMemory()
        {
            Dispose(false);
        }

        #endregion

        #region <<< Public Methods >>>

        /// <summary>
        /// Releases shared memory and mutex.
        /// </summary>
        public void Release()
        {
            CloseSharedMemory();
            CloseMutex();
        }

        /// <summary>
        /// Acquires memory-mapped data for read/write access.
        /// </summary>
        /// <param name="sharedMemoryName">
        /// Specifies the name of the shared memory.
        /// </param>
        /// <param name="inGlobalNamespace">
        /// Specifies whether "Global\" prefix should be prepend to shared memory name.
        /// </param>
        /// <param name="createMutex">
        /// Specifies whether to create mutex.
        /// </param>
        public void Acquire(string sharedMemoryName, bool inGlobalNamespace, bool createMutex)
        {
            Release();

            var pSA = IntPtr.Zero;
            var sa = new SECURITY_ATTRIBUTES();
            try
            {
                var sd = new SECURITY_DESCRIPTOR();

                if (Advapi32.InitializeSecurityDescriptor(out sd, 1) &&
                    Advapi32.SetSecurityDescriptorDacl(ref sd, true, IntPtr.Zero, false))
                {
                    sa.nLength = Marshal.SizeOf(sa);
                    sa.lpSecurityDescriptor = Marshal.AllocHGlobal(
                        Marshal.SizeOf(typeof(SECURITY_DESCRIPTOR)));
                    Marshal.StructureToPtr(sd, sa.lpSecurityDescriptor, false);
                    sa.bInheritHandle = true;
                    pSA = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES)));
                    Marshal.StructureToPtr(sa, pSA, false);
                }

                var sharedMemoryNameFullname = string.Empty;
                if (inGlobalNamespace)
                {
                    sharedMemoryNameFullname = @"Global\";
                }

                sharedMemoryNameFullname += sharedMemoryName;

                _hFileMapping = Kernel32.CreateFileMapping(
                    new IntPtr(-1),
                    pSA,
                    Kernel32.FileProtection.PAGE_READWRITE,
                    0,
                    (uint)Marshal.SizeOf(typeof(T)),
                    sharedMemoryNameFullname);
                if (_hFileMapping == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                _pData = Kernel32.MapViewOfFile(_hFileMapping, Kernel32.FileMappingRights.FILE_MAP_READ | Kernel32.FileMappingRights.FILE_MAP_WRITE, 0, 0, 0);
                if (_pData == IntPtr.Zero)
                {
                    throw new Win32Exception();
                }

                if (createMutex)
                {
                    var mutexName = "M" + sharedMemoryName;

                    var createdNew = false;

                    var mutexSecurity = new MutexSecurity();
                    var rule = new MutexAccessRule(
                        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.FullControl,
                        AccessControlType.Allow);
                    mutexSecurity.AddAccessRule(rule);

                    _mutex = new Mutex(false, mutexName, out createdNew, mutexSecurity);
                }
            }
            catch (Exception)
            {
                Release();
                throw;
            }
            finally
            {
                if (pSA != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pSA);
                }

                if (sa.lpSecurityDescriptor != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(sa.lpSecurityDescriptor);
                }
            }
        }

        /// <summary>
        /// Locks mutex to gain exclusive access to shared memory.
        /// </summary>
        /// <returns></returns>
        public bool Lock()
        {
            if ((_mutex != null) && _mutex.WaitOne(-1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlocks mutex so that another process can gain access to shared memory.
        /// </summary>
        public void Unlock()
        {
            if (_mutex != null)
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reads data structure from shared memory.
        /// </summary>
        /// <param name="data">
        /// Receives the structure containing the data.
        /// </param>
        /// <returns></returns>
        public bool Read(ref T data)
        {
            if (_pData != IntPtr.Zero)
            {
                data = (T)Marshal.PtrToStructure(_pData, typeof(T));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes data structure to shared memory.
        /// </summary>
        /// <param name="data">
        /// Reference to the structure containing the data to be shared.
        /// </param>
        /// <returns></returns>
        public bool Write(ref T data)
        {
            if (_pData != IntPtr.Zero)
            {
                Marshal.StructureToPtr(data, _pData, false);
                return true;
            }
            return false;
        }
        #endregion
        #region <<< Private Methods >>>

        /// <summary>
        /// Closes the mutex.
        /// </summary>
        private void CloseMutex()
        {
            if (_mutex != null)
            {
                _mutex.Close();
                _mutex = null;
            }
        }

        /// <summary>
        /// Closes the shared memory.
        /// </summary>
        private void CloseSharedMemory()
        {
            if (_pData != IntPtr.Zero)
            {
                Kernel32.UnmapViewOfFile(_pData);
                _pData = IntPtr.Zero;
            }

            if (_hFileMapping != IntPtr.Zero)
            {
                Kernel32.CloseHandle(_hFileMapping);
                _hFileMapping = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// Set to true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        private void Dispose(bool disposing)
        {
            CloseSharedMemory();
            if (disposing)
            {
                CloseMutex();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases resources held by currently instance of this type.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
