using System;

namespace Seagull.Framework.Threading {
    /// <summary>
    /// Simple countdown until an exact time in the near future for tracking timeouts
    /// </summary>
    public class CountdownInterval {
        /// <summary>
        /// Local wall-clock time, so a clock change or a daylight-saving shift moves the expiry
        /// relative to real elapsed time.
        /// </summary>
        private DateTime _expireTime;
        /// <summary>
        /// Latched: once set, it stays true until Reset, even if time moves backwards.
        /// </summary>
        private bool _expired;

        /// <summary>
        /// Returns true if the countdown is complete
        /// </summary>
        public bool Expired { get { return Test(); } }

        /// <summary>
        /// Length of the interval
        /// </summary>
        public TimeSpan Interval {get;set;}

        /// <summary>
        /// If set to false, the interval will restart when it is tested after being exceeded.
        /// </summary>
        public bool ManualReset { get; set; }

        /// <summary>
        /// Initialize a CountdownInterval that expires after the given duration.
        /// </summary>
        /// <param name="interval">Length of the countdown</param>
        /// <param name="manualReset">If false, the countdown restarts once it has been tested as expired</param>
        public CountdownInterval(TimeSpan interval,bool manualReset) {
            // Interval must be set before Reset, which reads it to compute the expiry.
            Interval = interval;
            ManualReset = manualReset;
            Reset();
        }

        /// <summary>
        /// <see cref="CountdownInterval.CountdownInterval(TimeSpan,bool)"/>
        /// </summary>
        /// <param name="hours">Number of hours to count down on this interval</param>
        /// <returns>A new interval of the given length in hours</returns>
        public static CountdownInterval FromHours(double hours) {
            // The factories all use auto-reset, so each expired Test restarts the countdown.
            return new CountdownInterval(TimeSpan.FromHours(hours),false);
        }

        /// <summary>
        /// <see cref="CountdownInterval.CountdownInterval(TimeSpan,bool)"/>
        /// </summary>
        /// <param name="minutes">Number of minutes to count down on this interval</param>
        /// <returns>A new interval of the given length in minutes</returns>
        public static CountdownInterval FromMinutes(double minutes) {
            return new CountdownInterval(TimeSpan.FromMinutes(minutes), false);
        }

        /// <summary>
        /// <see cref="CountdownInterval.CountdownInterval(TimeSpan,bool)"/>
        /// </summary>
        /// <param name="seconds">Number of seconds to count down on this interval</param>
        /// <returns>A new interval of the given length in seconds</returns>
        public static CountdownInterval FromSeconds(double seconds) {
            return new CountdownInterval(TimeSpan.FromSeconds(seconds), false);
        }

        /// <summary>
        /// <see cref="CountdownInterval.CountdownInterval(TimeSpan,bool)"/>
        /// </summary>
        /// <param name="millisecs">Number of milliseconds to count down on this interval</param>
        /// <returns>A new interval of the given length in milliseconds</returns>
        public static CountdownInterval FromMilliseconds(double millisecs) {
            return new CountdownInterval(TimeSpan.FromMilliseconds(millisecs), false);
        }

        /// <summary>
        /// Check if the countdown is complete
        /// </summary>
        /// <returns>true if the countdown is complete</returns>
        public bool Test() {
            // Strictly greater than, so at exactly the expiry instant the countdown is not yet
            // expired.
            if(!_expired) { _expired = DateTime.Now > _expireTime; }
            bool ret = _expired;
            // With auto-reset, an expired Test restarts the count from now, so a 5 second interval
            // tested 7 seconds in returns true and then expires 12 seconds after the start, not
            // 10.
            if(ret&&!ManualReset) { Reset(); }
            // Reading Expired calls Test, so the property also restarts an auto-reset countdown.
            return ret;
        }

        /// <summary>
        /// Restart the countdown
        /// </summary>
        public void Reset() {
            _expired = false;
            // A later change to Interval takes effect only at the next Reset.
            _expireTime = DateTime.Now + Interval;
        }

        /// <summary>
        /// Return the time remaining on the countdown
        /// </summary>
        /// <returns></returns>
        public TimeSpan Remaining() => _expired ? TimeSpan.Zero : _expireTime - DateTime.Now;

        /// <summary>
        /// Expire even if the interval was not exceeded. Only allowed in manualReset
        /// </summary>
        public void ForceExpire() { if(ManualReset) { _expired = true; } }
    }
}
