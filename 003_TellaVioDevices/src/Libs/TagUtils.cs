/*
 * Suppresses repeated tag reads for each reader antenna. For every (reader, antenna) pair and tag,
 * TagRecentlySeen stores when it last reported the tag as new and answers whether the tag came
 * back within a timeout. All state is static and guarded by one lock. An hourly purge, run from
 * inside that lock, drops stamps older than a day.
 */
using System;
using System.Collections.Generic;

namespace TellaVio.Devices.Libs
{
    public static class TagUtils
    {
        //Just a utility class to prevent piling up of objects
        private class ReaderAntenna
        {
            public ReaderAntenna(long readerId, int antennaNumber)
            {
                this.ReaderId = readerId;
                this.AntennaNumber = antennaNumber;
            }

            public int AntennaNumber { get; set; }
            public long ReaderId { get; set; }

            /// <summary>
            /// Hash and equality both use reader and antenna, so a fresh key built on each call
            /// finds the same dictionary entry as earlier keys with equal values.
            /// </summary>
            public override int GetHashCode()
            {
                return ((unchecked(13 * 7) + ReaderId.GetHashCode()) * 7) + AntennaNumber.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                ReaderAntenna compared = obj as ReaderAntenna;

                if (compared == null)
                {
                    return false;
                }

                return compared.ReaderId.Equals(ReaderId) && compared.AntennaNumber == AntennaNumber;
            }
        }

        private static long _lastPurge = DateTime.Now.Ticks;
        private static readonly object _object = new object();
        private static Dictionary<ReaderAntenna, Dictionary<string, long>> _readerTagSeenList = new Dictionary<ReaderAntenna, Dictionary<string, long>>();

        /// <summary>
        /// Creates the inner tag table the first time a pair is used; callers must already hold
        /// _object, because Dictionary is not thread-safe.
        /// </summary>
        private static Dictionary<string, long> GetTagSeenList(ReaderAntenna readerAntenna)
        {
            if (!_readerTagSeenList.ContainsKey(readerAntenna))
            {
                _readerTagSeenList.Add(readerAntenna, new Dictionary<string, long>());
            }

            return _readerTagSeenList[readerAntenna];
        }

        public static bool TagRecentlySeen(long readerID, int antenna, string tag, long tagTimeoutSeconds = 60)
        {
            // A timeout below one second turns suppression off: the method returns false and
            // records nothing.
            if (tagTimeoutSeconds < 1) return false;

            lock (_object)
            {
                long now = DateTime.Now.Ticks;
                bool ret = false;

                var readerTagSeenList = GetTagSeenList(new ReaderAntenna(readerID, antenna));
                if (!readerTagSeenList.ContainsKey(tag))
                {
                    readerTagSeenList.Add(tag, now);
                    ret = false;
                }
                else
                {

                    // The stored stamp is only refreshed when a read counts as new. With the
                    // default 60 s, a tag seen at 0 s and again at 30 s returns true and keeps the
                    // 0 s stamp. A read at 65 s then returns false and moves the stamp to 65 s, so
                    // steady reads are reported once per window.
                    long dif = now - readerTagSeenList[tag];
                    long timeout = tagTimeoutSeconds * TimeSpan.TicksPerSecond;
                    ret = (dif < timeout);

                    if (!ret)
                    {
                        readerTagSeenList[tag] = now;
                    }
                }

                PurgeVeryOldValues();

                return ret;
            }
        }

        /// <summary>
        /// Ten million ticks make one second, so MAX_TICKS is one day and PURGE_EVERY_TICKS is one
        /// hour.
        /// </summary>
        const long TICKS_PER_SECOND = 10000000;
        const long MAX_TICKS = TICKS_PER_SECOND * 60 * 60 * 24;
        const long PURGE_EVERY_TICKS = TICKS_PER_SECOND * 60 * 60;

        private static void PurgeVeryOldValues()
        {
            // Runs at most once per hour, and only when some call comes in. Emptied inner tables
            // and pair keys stay in place.
            if (DateTime.Now.Ticks - _lastPurge < PURGE_EVERY_TICKS) return;

            _lastPurge = DateTime.Now.Ticks;

            // Removals are collected first because a Dictionary cannot be changed while its keys
            // are being enumerated.
            List<Tuple<ReaderAntenna, string>> toRemove = new List<Tuple<ReaderAntenna, string>>();

            foreach (var readerAntenna in _readerTagSeenList.Keys)
            {
                foreach (var tag in _readerTagSeenList[readerAntenna].Keys)
                {
                    long value = _readerTagSeenList[readerAntenna][tag];

                    if (DateTime.Now.Ticks - value > MAX_TICKS)
                    {
                        toRemove.Add(new Tuple<ReaderAntenna, string>(readerAntenna, tag));
                    }
                }
            }

            foreach (var tuple in toRemove)
            {
                _readerTagSeenList[tuple.Item1].Remove(tuple.Item2);
            }
        }
    }
}
