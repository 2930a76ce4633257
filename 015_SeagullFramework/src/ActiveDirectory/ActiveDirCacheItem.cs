/*
 * Caches one piece of data that a subclass fetches in GetDataNonCached, so callers can read it
 * without fetching it themselves. UpdateSynchronously refreshes the data under a lock that it only
 * tries to take, stamps the retrieval time, tracks failures and then signals a manual-reset event.
 * GetData waits on that event, on cancellation or on a timeout, and then returns whatever data was
 * stored last. The event starts unsignalled, so readers block until the first update finishes.
 * Once the data is older than 24 hours, the next update makes readers wait for fresh data again.
 * ActiveDirAllGroupsCacheItem fills the cache with group principal data and runs its first fetch
 * in its constructor.
 */
namespace Seagull.Framework.ActiveDirectory
{
    using System;
    using System.Collections.Generic;
    using System.Security.Principal;
    using System.Threading;

    using Seagull.Framework.Logging;
    
    internal abstract class ActiveDirCacheItem<TData>
    {
        /// <summary>
        /// Default wait for GetData; 60 becomes a timeoutMs of 60000.
        /// </summary>
        public const int UpdateTimeOutSeconds = 60;
        /// <summary>
        /// Age beyond which an update resets the event, so readers block until the refresh ends
        /// instead of getting the old data.
        /// </summary>
        public static readonly TimeSpan ForceWaitingUpdateDataAge = TimeSpan.FromHours(24);

        private string _name;
        private TData _data;
        protected abstract TData GetDataNonCached(out bool isComplete);
        private ManualResetEvent _updatedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Held for a whole update, so only one fetch runs at a time per item.
        /// </summary>
        private object _updateLock = new object();

        protected static Log _log = new Log();

        #region Constructor ---------------------------------------------------
        public ActiveDirCacheItem(string name)
        {
            this._name = name;
            // MinValue makes the first update count as older than ForceWaitingUpdateDataAge, and
            // makes IsUpdateCompletedWithin false until an update has run.
            this.DataRetrievedTime = DateTime.MinValue;
            this.LastAccessTime = DateTime.UtcNow;
        }
        #endregion ------------------------------------------------------------

        #region Operations ----------------------------------------------------

        public void UpdateSynchronously(WindowsIdentity windowsIdentity)
        {
            if( windowsIdentity != null )
            {
                // Disposing the impersonation context restores the caller's identity after the
                // fetch, even if it throws.
                using(windowsIdentity.Impersonate())
                {
                    this.UpdateSynchronously();
                }
            }
            else
            {
                this.UpdateSynchronously();
            }
        }

        public void UpdateSynchronously()
        {
            // TryEnter takes no timeout, so a second caller returns at once and does no fetch
            // while another update is running.
            if (Monitor.TryEnter(this._updateLock))
            {
                try
                {
                    // Data fetched 25 hours ago makes new readers block until Set runs below; with
                    // data 1 hour old, the event stays set and readers get the previous data
                    // during the refresh.
                    if (DateTime.UtcNow - this.DataRetrievedTime > ForceWaitingUpdateDataAge)
                    {
                        this._updatedEvent.Reset();
                    }

                    bool isComplete;
                    // Incomplete data still replaces the stored value; after an exception the
                    // previous value stays.
                    this._data = this.GetDataNonCached(out isComplete);
                    _log.Trace("Get data for {0}, isComplete: {1}.", this._name, isComplete);

                    if( isComplete )
                    {
                        this.UpdateFailureCount = 0;
                    }
                }
                catch (Exception ex)
                {
                    // Only a complete fetch resets the count, so incomplete successes leave it
                    // unchanged.
                    this.UpdateFailureCount++;

                    _log.Info("Failed to get data for {0}. Exception: {1}", this._name, ex.Message);
                }
                finally
                {
                    // The time is stamped even after a failure, so a failed attempt also restarts
                    // the age checks.
                    this.DataRetrievedTime = DateTime.UtcNow;
                    this._updatedEvent.Set();
                    Monitor.Exit(this._updateLock);
                }
            }
        }

        public TData GetData(CancellationToken cancelToken, double timeoutMs = UpdateTimeOutSeconds * 1000)
        {
            this.LastAccessTime = DateTime.UtcNow;
            // WaitAny returns 0 for the event, 1 for cancellation, or WaitTimeout; cancellation is
            // checked before the timeout.
            int index = WaitHandle.WaitAny(new WaitHandle[] { this._updatedEvent, cancelToken.WaitHandle }, TimeSpan.FromMilliseconds(timeoutMs));

            cancelToken.ThrowIfCancellationRequested();

            if (index == WaitHandle.WaitTimeout)
            {
                throw new TimeoutException(String.Format("time out waiting for retriving the data for {0}", this._name));
            }

            return this._data;
        }

        public DateTime DataRetrievedTime
        {
            get;
            private set;
        }

        public int UpdateFailureCount
        {
            get;
            private set;
        }

        public virtual bool IsValid
        {
            get { return true; }
        }

        public bool IsUpdateCompletedWithin(TimeSpan timeSpan)
        {
            // With a 60-second span, data retrieved 30 seconds ago gives true and data retrieved
            // 90 seconds ago gives false.
            return Math.Abs((DateTime.UtcNow - this.DataRetrievedTime).TotalSeconds) < timeSpan.TotalSeconds;
        }

        public DateTime LastAccessTime
        {
            get;
            private set;
        }
        #endregion ------------------------------------------------------------
    }

    internal class ActiveDirAllGroupsCacheItem : ActiveDirCacheItem<Dictionary<string, PrincipalData>>
    {
        public ActiveDirAllGroupsCacheItem()
            : base("AllGroups")
        {
            // The first fetch runs before the constructor returns, so the event is already set
            // when callers first read.
            this.UpdateSynchronously();
        }

        protected override Dictionary<string, PrincipalData> GetDataNonCached(out bool isComplete)
        {
            bool allGroups = true;
            return ActiveDirCache.GetAllPrincipalData(allGroups, out isComplete);
        }
    }
}
