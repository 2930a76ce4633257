using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// A V-Tag fixed at a known position; assets near it take its location.
    /// </summary>
    public class FixedValleVik : TenantBusEntity
    {
        public string Name { get; set; }
        public string ValleVikID { get; set; }
        public double? ValleVikX { get; set; }
        public double? ValleVikY { get; set; }
        public int? ValleVikZ { get; set; }
        public string ValleVikType { get; set; }
        public string ValleVikPositionType { get; set; }
        public DateTimeOffset? ValleVikLastSeen { get; set; }
        public double? BatteryLevel { get; set; }
        public long? ReaderID { get; set; }
        public long? LocationID { get; set; }
        /// <summary>From the fixedvtag view; the handheld lists and searches fixed tags by it.</summary>
        public string LocationName { get; set; }
    }
}
