/*
 * Keeps one process-wide registry of CounterDataSet objects keyed by counter name, guarded by a
 * reader-writer lock. Creating a name that already exists returns the existing set. Getting a name
 * that was never created throws. Removing a name disposes its set before dropping it, so a name
 * must be created before it is fetched.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Seagull.Framework.Threading;

namespace Seagull.Performance.CounterDataSets
{
    public static class CounterDataSetManager
    {
        /// <summary>
        /// Uses the dictionary's default ordinal, case-sensitive key comparison; every read and
        /// write goes through _readWriterLock.
        /// </summary>
        private static Dictionary<string, CounterDataSet> _counters;
        static ReaderWriterLockSlim _readWriterLock;

        static CounterDataSetManager()
        {
            _counters = new Dictionary<string, CounterDataSet>();
            _readWriterLock = new ReaderWriterLockSlim();
        }

        public static CounterDataSet CreateNewCounterDataSet(string counterName)
        {
            using (var wlock = _readWriterLock.ObtainWriteLock())
            {
                CounterDataSet counterData = null;
                // Lookup and insert share one write lock, so two threads creating the same name
                // get the same instance instead of one hitting a duplicate-key exception from Add.
                if (!_counters.TryGetValue(counterName, out counterData))
                {
                    counterData = new CounterDataSet(counterName);
                    _counters.Add(counterName, counterData);
                }
                return counterData;
            }
        }

        public static CounterDataSet GetCounterDataSet(string counterName)
        {
            using (var rlock = _readWriterLock.ObtainReadLock())
            {
                if (_counters.ContainsKey(counterName))
                {
                    return _counters[counterName];
                }
                string msg = string.Format("Performance counter {0} has not been created.", counterName);
                throw new Exception(msg);
            }
        }

        public static void RemoveCounterDataSet(string counterName)
        {
            // The upgradeable read lock allows the check and upgrades to a write lock only when
            // there is something to remove; an unknown name returns quietly.
            using (var rlock = _readWriterLock.ObtainUpgradeableReadLock())
            {
                if (_counters.ContainsKey(counterName))
                {
                    using (var wlock = _readWriterLock.ObtainWriteLock())
                    {
                        _counters[counterName].Dispose();
                        _counters.Remove(counterName);
                        return;
                    }
                }

            }

        }

    }
}
