/*
 * Wraps a read-only System.Diagnostics PerformanceCounter and exposes its raw sample or calculated
 * value until disposed, after which both calls throw ObjectDisposedException.
 */
using System;
using System.Diagnostics;

namespace Seagull.Performance.SystemCounters
{
    public class PerformanceCounterReader : IDisposable, IPerformanceCounterReader
    {
        private PerformanceCounter _counter;

        internal PerformanceCounterReader(PerformanceCounter counter)
        {
            this._counter = counter;
        }

        public CounterSample NextSample()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("This performance counter reader has been disposed.");
            }

            return this._counter.NextSample();
        }

        /// <summary>
        /// NextValue computes from successive samples, so for a rate counter such as
        /// RateOfCountsPerSecond32 the first call returns 0 and later calls give the rate since the
        /// previous call.
        /// </summary>
        public float NextValue()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("This performance counter reader has been disposed.");
            }

            return this._counter.NextValue();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;
        /// <summary>
        /// Closes the underlying counter only on explicit Dispose and only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            if (disposing)
            {
                this._counter.Close();
            }
            this.disposed = true;
        }
    }
}
