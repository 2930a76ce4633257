/*
 * Holds one V-Tag sensor report: temperature range, battery, grid and GPS position, and its links
 * to gateway, parent and nearest fixed tag. IsFixedTag and IsAssetTag split readings into two
 * complementary kinds using only the LocationConfidence text.
 */
using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// A V-Tag's sensor report. LocationConfidence "Fixed" marks a fixed tag.
    /// </summary>
    public class SensorReading : TenantBusEntity
    {
        public string ValleVikID { get; set; }
        public string Name { get; set; }
        public string SourceDistanceHops { get; set; }
        /// <summary>
        /// Unlike most fields here, TTL is not nullable, so an unset value reads as 0.
        /// </summary>
        public int TTL { get; set; }
        public double? MinimumTemperatureDegC { get; set; }
        public double? MaximumTemperatureDegC { get; set; }
        public double? BatteryVolts { get; set; }
        public double? X { get; set; }
        public double? Y { get; set; }
        public int? Z { get; set; }
        public string LocationConfidence { get; set; }
        public double? MaximumAccelerationG { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Altitude { get; set; }
        public int? NumberOfSatellites { get; set; }
        public DateTimeOffset? LastGpsFix { get; set; }
        public double? GpsAccuracy { get; set; }
        public string ValleVikType { get; set; }
        public string ParentValleVik { get; set; }
        public string GatewayID { get; set; }
        public string NearestFixed { get; set; }
        public string PositionReportingMode { get; set; }
        public long? ReaderID { get; set; }

        /// <summary>
        /// Defaults to local time at construction, like SensorStat.Created.
        /// </summary>
        public DateTimeOffset Created { get; set; } = DateTimeOffset.Now;

        public bool IsFixedTag()
        {
            // This is an exact, case-sensitive match, so null, "fixed" or any other text gives
            // false.
            return LocationConfidence == "Fixed";
        }

        public bool IsAssetTag()
        {
            // Because this is defined as the negation, a reading with a null or unrecognised
            // LocationConfidence counts as an asset tag.
            return !IsFixedTag();
        }
    }
}
