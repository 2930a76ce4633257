/*
 * Properties an entity exposes for a ValleVik tag: its ID, nullable X, Y and Z position, position
 * type, last-seen time and battery level.
 */
using System;

namespace TellaVio.Entities
{
    public interface IVTag
    {
        string ValleVikID { get; set; }
        double? ValleVikX { get; set; }
        double? ValleVikY { get; set; }
        int? ValleVikZ { get; set; }
        string ValleVikPositionType { get; set; }
        DateTimeOffset? ValleVikLastSeen { get; set; }
        double? BatteryLevel { get; set; }
    }
}
