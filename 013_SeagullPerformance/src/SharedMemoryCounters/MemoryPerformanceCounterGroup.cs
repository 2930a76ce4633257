/*
 * Holds the memory-mapped file for one named group and the reader or writer objects created over
 * its counter slots, indexed by counter name. The manager fills it through AddCounter, and callers
 * fetch typed counters by definition name. A lookup for a missing name, or for the other kind than
 * was stored, returns null.
 */
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace Seagull.Performance.SharedMemoryCounters
{
    public class MemoryPerformanceCounterGroup : IDisposable
    {
        private MemoryMappedFile _memoryFile;
        private bool _disposed = false;
        private Dictionary<string, MemoryPerformanceCounter> _performanceWriters = new Dictionary<string, MemoryPerformanceCounter>();

        internal MemoryPerformanceCounterGroup(string groupName, MemoryMappedFile sharedFile)
        {
            this.GroupName = groupName;
            this._memoryFile = sharedFile;
        }

        public String GroupName { get; private set; }

        internal void AddCounter(MemoryPerformanceCounter counter)
        {
            // Dictionary.Add throws ArgumentException if a counter with the same name was already
            // added.
            this._performanceWriters.Add(counter.Name, counter);
        }

        public MemoryPerformanceCounterWriter GetMemoryPerformanceCounterWriter(PerformanceCounterDefinition counterDefinition)
        {
            if(this._performanceWriters.ContainsKey(counterDefinition.CounterName))
            {
                // The as cast yields null when the stored counter is a reader, so a group opened
                // read-only never hands out writers.
                return this._performanceWriters[counterDefinition.CounterName] as MemoryPerformanceCounterWriter;
            }

            return null;
        }

        public MemoryPerformanceCounterReader GetMemoryPerformanceCounterReader(PerformanceCounterDefinition counterDefinition)
        {
            if(this._performanceWriters.ContainsKey(counterDefinition.CounterName))
            {
                return this._performanceWriters[counterDefinition.CounterName] as MemoryPerformanceCounterReader;
            }

            return null;
        }

        public List<MemoryPerformanceCounter> GetAllCounters()
        {
            return this._performanceWriters.Values.ToList();
        }
        public MemoryMappedFile MapFile
        {
            get { return _memoryFile; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Only the mapped file is disposed here; each counter's view accessor is released by that
        /// counter's own Dispose, for example over the list from GetAllCounters.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == true)
            {
                return;
            }
            if (disposing)
            {
                if (this._memoryFile != null)
                {
                    this._memoryFile.Dispose();
                }
            }
            this._disposed = true;
        }
    }
}
