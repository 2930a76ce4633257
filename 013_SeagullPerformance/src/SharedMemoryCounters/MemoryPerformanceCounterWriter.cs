/*
 * Stores a counter's value as an Int64 at offset 0 of its 8-byte shared-memory view; the increment
 * methods read the current value and write back the changed one.
 */
using System;

namespace Seagull.Performance.SharedMemoryCounters
{
    public class MemoryPerformanceCounterWriter : MemoryPerformanceCounter, IPerformanceCounterWriter
    {
        internal MemoryPerformanceCounterWriter(string group, string name, System.IO.MemoryMappedFiles.MemoryMappedViewAccessor memoryMappedViewer) 
            : base(group, name, memoryMappedViewer) {}

        #region IPerformanceCounterWriter Members

        public virtual void UpdateValue(long value)
        {
            this._sharedMemoryViewer.Write(0, value);
        }


        public virtual void UpdateValue(double value)
        {
            // Rounds with Convert.ToInt64 and dispatches to the virtual long overload, so a
            // subclass that overrides only UpdateValue(long) also receives double inputs.
            this.UpdateValue(Convert.ToInt64(value));
        }

        public virtual void Increment()
        {
            long count = this._sharedMemoryViewer.ReadInt64(0);
            this._sharedMemoryViewer.Write(0, ++count);
        }

        public virtual void Decrement()
        {
            long count = this._sharedMemoryViewer.ReadInt64(0);
            this._sharedMemoryViewer.Write(0, --count);
        }

        public virtual void IncrementBy(long value)
        {
            // A negative value decrements; sums past long.MaxValue wrap without an exception in
            // the default unchecked context.
            long count = this._sharedMemoryViewer.ReadInt64(0);
            this._sharedMemoryViewer.Write(0, (count + value));
        }

        #endregion
    }
}
