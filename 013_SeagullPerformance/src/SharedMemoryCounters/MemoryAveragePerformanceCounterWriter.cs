/*
 * Writes the running mean of every reported value into a shared-memory counter slot instead of the
 * raw value, while Increment, Decrement and IncrementBy do nothing.
 */
using System;

namespace Seagull.Performance.SharedMemoryCounters
{
    public class MemoryAveragePerformanceCounterWriter : MemoryPerformanceCounterWriter
    {
        private bool _disposed = false;
        /// <summary>
        /// The mean and sample count live only in this writer instance; the shared slot receives
        /// just the rounded mean, so another writer or a new instance starts again from zero.
        /// </summary>
        double _averageValue;
        long _count;

        internal MemoryAveragePerformanceCounterWriter(string group, string name, System.IO.MemoryMappedFiles.MemoryMappedViewAccessor memoryMappedViewer) 
            : base(group, name, memoryMappedViewer) { }

        public override void IncrementBy(long value)
        { }
        public override void Decrement()
        { }
        public override void Increment()
        { }

        public override void UpdateValue(long value)
        {
            if(this._disposed)
            {
                throw new ObjectDisposedException("Average Performance counter has been disposed.");
            }

            // Incremental mean: with mean 10 after 2 values, reporting 16 gives (10*2+16)/3 = 12;
            // Convert.ToInt64 then rounds to nearest with ties to even, so a mean of 2.5 is
            // written as 2.
            this._averageValue = ((this._averageValue * this._count) + value) / (++this._count);
            base.UpdateValue(Convert.ToInt64(this._averageValue));
        }

        public override void UpdateValue(double value)
        {
            if(this._disposed)
            {
                throw new ObjectDisposedException("Average Performance counter has been disposed.");
            }

            this._averageValue = ((this._averageValue * this._count) + value) / (++this._count);
            base.UpdateValue(Convert.ToInt64(this._averageValue));
        }

        protected override void Dispose(bool disposing)
        {
            if(this._disposed)
            {
                return;
            }

            base.Dispose(disposing);
            this._disposed = true;
        }
    }
}
