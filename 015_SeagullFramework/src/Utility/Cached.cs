namespace Seagull.Framework.Utility
{
    using System;

    /// <summary>
    /// Implements a cached value with timeout
    /// </summary>
    /// <typeparam name="T">Type of the cached value</typeparam>
    public class Cached<T>
    {
        /// <summary>
        /// Delegate that can retrieve the value
        /// </summary>
        private Func<T> _valueFactory;

        /// <summary>
        /// Timespan for the value, once it is set
        /// </summary>
        private long _lifeSpanInSeconds;

        /// <summary>
        /// Holds the actual value
        /// </summary>
        private T _value;

        /// <summary>
        /// Keeps the record of the last time that we retrieved the value
        /// </summary>
        private DateTime _lastGetValueTime = DateTime.MinValue;

        /// <summary>
        /// Initializes a new instance of the Cached<T> class.
        /// </summary>
        /// <param name="valueFactory">Delegate to evaluate value of the cache</param>
        /// <param name="lifeSpanInSeconds">Life span of the cache in seconds</param>
        public Cached(Func<T> valueFactory, long lifeSpanInSeconds)
        {
            // The value is recomputed at most once per life span. The MinValue start time forces
            // the first read to call the factory.
            if( valueFactory == null )
            {
                throw new ArgumentNullException("valueFactory");
            }

            this._valueFactory = valueFactory;

            // Force minimum life span of 3 seconds
            this._lifeSpanInSeconds = Math.Max(lifeSpanInSeconds, 3);
        }

        /// <summary>
        /// Gets the value
        /// </summary>
        public T Value
        {
            get
            {
                // Math.Abs makes a clock moved backwards also count as expiry once the gap exceeds
                // the life span.
                if (Math.Abs((DateTime.UtcNow - this._lastGetValueTime).TotalSeconds) > this._lifeSpanInSeconds)
                {
                    lock (this)
                    {
                        // Checking again inside the lock stops threads that were waiting from
                        // calling the factory a second time.
                        if (Math.Abs((DateTime.UtcNow - this._lastGetValueTime).TotalSeconds) > this._lifeSpanInSeconds)
                        {
                            try
                            {
                                // A throwing factory leaves the previous value in place, which is
                                // default(T) on the first read. The timer is still reset, so the
                                // retry waits a full life span.
                                this._value = this._valueFactory();
                            }
                            catch
                            {
                            }
                            finally
                            {
                                this._lastGetValueTime = DateTime.UtcNow;
                            }
                        }
                    }
                }

                return this._value;
            }
        }
    }
}
