using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace TellaVio.Entities.Libs
{
    /// <summary>
    /// Collects batched reads of beacon tags from several readers and decides, per tag, which read
    /// wins: the strongest one, unless the reader that won last time is still within
    /// pushModeThreshold (RSSI) of it, so a tag does not flip between two readers at the same
    /// strength. Reads older than windowSeconds are dropped; a winner unheard for lostSeconds is lost.
    /// Used by the web server's batch beacon worker and the alarm monitoring service.
    /// </summary>
    public class TagObservationHandler<T> where T : TagObservation
    {
        private readonly ILogger logger;
        private readonly int pushModeThreshold;
        private readonly int windowSeconds;
        private readonly int lostSeconds;
        private readonly object sync = new object();
        private readonly Dictionary<string, List<T>> pending = new Dictionary<string, List<T>>();
        private readonly Dictionary<string, T> winners = new Dictionary<string, T>();

        public TagObservationHandler(ILogger logger, int pushModeThreshold, int windowSeconds, int lostSeconds)
        {
            this.logger = logger;
            this.pushModeThreshold = pushModeThreshold;
            this.windowSeconds = windowSeconds;
            this.lostSeconds = lostSeconds;
        }

        /// <summary>Adds one read of a tag.</summary>
        public void AddTagRead(T read)
        {
            lock (sync)
            {
                if (!pending.TryGetValue(read.TagID, out var reads))
                {
                    pending[read.TagID] = reads = new List<T>();
                }
                reads.Add(read);
            }
        }

        /// <summary>
        /// The winning read of every tag read since the last call (within the window), and makes it
        /// the tag's current winner.
        /// </summary>
        public List<T> GetTagReads()
        {
            var result = new List<T>();
            var oldest = DateTimeOffset.Now.AddSeconds(-windowSeconds);
            lock (sync)
            {
                foreach (var entry in pending)
                {
                    var reads = entry.Value.Where(r => r.Received >= oldest).ToList();
                    if (reads.Count == 0)
                    {
                        continue;
                    }
                    // The strongest read of each reader, then the strongest of those.
                    var best = reads.GroupBy(r => r.ReaderID).Select(g => g.OrderByDescending(r => r.RSSI).First()).ToList();
                    var winner = best.OrderByDescending(r => r.RSSI).First();
                    if (winners.TryGetValue(entry.Key, out var last) && last.ReaderID != winner.ReaderID)
                    {
                        var sameReader = best.FirstOrDefault(r => r.ReaderID == last.ReaderID);
                        if (sameReader != null && winner.RSSI - sameReader.RSSI < pushModeThreshold)
                        {
                            winner = sameReader;
                        }
                    }
                    winners[entry.Key] = winner;
                    result.Add(winner);
                }
                pending.Clear();
            }
            logger?.LogDebug("TagObservationHandler.GetTagReads {0} winners", result.Count);
            return result;
        }

        /// <summary>
        /// The winners not heard for more than lostSeconds; they are forgotten.
        /// </summary>
        public List<T> GetLostWinners()
        {
            var oldest = DateTimeOffset.Now.AddSeconds(-lostSeconds);
            lock (sync)
            {
                var lost = winners.Values.Where(w => w.Received < oldest).ToList();
                foreach (var w in lost)
                {
                    winners.Remove(w.TagID);
                }
                return lost;
            }
        }
    }
}
