/*
 * Tenant-scoped snapshot of one device's network counters: sequence, hop and neighbor data, queue
 * depths, error and packet totals, and trigger counts.
 */
using System;

namespace TellaVio.Entities
{
    public class SensorStat : TenantBusEntity
    {
        public string ValleVikID { get; set; }

        /// <summary>
        /// Nullable, so a missing sequence number stays distinct from zero.
        /// </summary>
        public int? SequenceNumber { get; set; }

        /// <summary>
        /// Held as text, unlike most counters here; SuspectTriggers is also text.
        /// </summary>
        public string SourceDistanceHops { get; set; }

        public int TTL { get; set; }

        public int NumNeighbors { get; set; }

        public int NumActiveNeighbors { get; set; }

        public int TotalErrors { get; set; }

        public int LastError { get; set; }

        public string BestNeighbor { get; set; }

        public int BestNeighborRssiDbm { get; set; }

        public int MinQueue { get; set; }

        public int MaxQueue { get; set; }

        public int AvgQueue { get; set; }

        public int ProcessedPackets { get; set; }

        public int AlarmCount { get; set; }

        public int FirmwareVersion { get; set; }

        /// <summary>
        /// Maps to ACC_Counts_NormalMode
        /// </summary>
        public int MovementTriggers { get; set; }

        public string PositionReportingMode { get; set; }

        /// <summary>
        /// Maps to ACC_Counts_Suspect
        /// </summary>
        public string SuspectTriggers { get; set; }

        /// <summary>
        /// Set to the local clock, with its offset, when the object is built, unless assigned
        /// afterwards.
        /// </summary>
        public DateTimeOffset Created { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// A double, so partial days are kept, e.g. 1.5 for a day and a half.
        /// </summary>
        public double DaysSinceReset { get; set; }

        /// <summary>
        /// Dropped across all leaf nodes
        /// </summary>
        public int LeafDroppedPackets { get; set; }
    }
}
