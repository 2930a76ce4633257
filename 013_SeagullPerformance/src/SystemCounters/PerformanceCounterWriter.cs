using System;
using System.Diagnostics;

namespace Seagull.Performance.SystemCounters
{
    /// <summary>
    /// Writable wrapper over a system counter; constructing it resets the shared value to zero.
    /// </summary>
    public class PerformanceCounterWriter : IDisposable, IPerformanceCounterWriter
    {
        private PerformanceCounter _counter;
        internal PerformanceCounterWriter(PerformanceCounter counter, PerformanceCounterDefinition definition)
        {
            this._counter = counter;
            // Reset the value to 0
            this._counter.RawValue = 0;
            this.Definition = definition;
        }

        public string Category
        {
            get { return this._counter.CategoryName; }
        }

        public PerformanceCounterDefinition Definition { get; private set; }

        public virtual void Decrement()
        {
            this._counter.Decrement();
        }

        public virtual void Increment()
        {
            this._counter.Increment();
        }

        public virtual void IncrementBy(long value)
        {
            this._counter.IncrementBy(value);
        }

        /// <summary>
        /// RawValue sets the counter outright, which replaces rather than adds to the current
        /// value.
        /// </summary>
        public virtual void UpdateValue(long value)
        {
            this._counter.RawValue = value;
        }

        public virtual void UpdateValue(double value)
        {
            // Convert.ToInt64 rounds to nearest, with ties to even: 2.5 becomes 2 and 3.5 becomes
            // 4.
            this._counter.RawValue = Convert.ToInt64(value);
        }

        #region IDisposable Members

        /// <summary>
        /// This code added to correctly implement the disposable pattern.
        /// </summary>
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources.
            Dispose(true);

            // Tell the garbage collector not to call the method if it runs.
            GC.SuppressFinalize(this);
        }

        #endregion


        private bool _disposed = false;

        /// <summary>
        /// This protects any derived classes from trying to dispose portions of 
        /// this class if it has already been disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed == true)
            {
                return;
            }
            if(disposing)
            {
                this._counter.Close();
            }
            this._disposed = true;
        }
    }
}
