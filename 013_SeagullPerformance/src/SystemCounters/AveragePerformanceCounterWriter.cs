/*
 * Reports the running mean of every value passed to UpdateValue to a Windows performance counter,
 * written as the counter's raw value; Increment, Decrement and IncrementBy are ignored.
 */
using System;
using System.Diagnostics;

namespace Seagull.Performance.SystemCounters
{
    public class AveragePerformanceCounterWriter : PerformanceCounterWriter
    {
        /// <summary>
        /// Mean and count are kept per writer instance and start from zero, and the base
        /// constructor has already reset the counter's raw value to 0.
        /// </summary>
        double _averageValue;
        long _count;
        private bool _disposed;
        internal AveragePerformanceCounterWriter(PerformanceCounter counter, PerformanceCounterDefinition definition)
            : base(counter, definition) { }

        public override void IncrementBy(long value)
        {
        }

        public override void Decrement()
        {
        }

        public override void Increment()
        {
        }

        public override void UpdateValue(long value)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("Average Performance counter has been disposed.");
            }
            // Each call folds the value into the mean: a mean of 4 over 3 values plus 8 gives
            // (4*3+8)/4 = 5, and the rounded 5 replaces the raw value.
            this._averageValue = ((this._averageValue * this._count) + value) / (++this._count);
            base.UpdateValue(Convert.ToInt64(this._averageValue));
        }

        public override void UpdateValue(double value)
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException("Average Performance counter has been disposed.");
            }
            this._averageValue = ((this._averageValue * this._count) + value) / (++this._count);
            base.UpdateValue(Convert.ToInt64(this._averageValue));
        }

        protected override void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }
            base.Dispose(disposing);
            this._disposed = true;
        }
    }
}
