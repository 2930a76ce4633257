/*
 * Base for shared-memory counters: keeps the group and counter names and owns a view accessor over
 * the counter's 8-byte slot, which readers and writers address at offset 0 and which Dispose
 * releases.
 */
using System;
using System.IO.MemoryMappedFiles;

namespace Seagull.Performance.SharedMemoryCounters
{
    public class MemoryPerformanceCounter : IDisposable
    {
        protected MemoryMappedViewAccessor _sharedMemoryViewer;
        private bool _disposed = false;

        internal MemoryPerformanceCounter(string group, string name, MemoryMappedViewAccessor memoryMappedViewer)
        {
            this.Name = name;
            this.Group = group;
            this._sharedMemoryViewer = memoryMappedViewer;
        }

        public string Name { get; private set; }
        public string Group { get; private set; }
        private int Offset { get; set; }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the view accessor only on explicit Dispose and only once; later calls return
        /// immediately.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == true)
            {
                return;
            }
            if (disposing)
            {
                _sharedMemoryViewer.Dispose();
            }
            this._disposed = true;
        }

        #endregion
    }
}
