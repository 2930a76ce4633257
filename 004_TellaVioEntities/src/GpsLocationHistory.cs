/*
 * One GPS position of an asset at TimeSeen. Movement is a plain bool, so it defaults to false when
 * it is not set.
 */
using System;

namespace TellaVio.Entities
{
    public class GpsLocationHistory : TenantBusEntity
    {
        public DateTimeOffset? TimeSeen { get; set; }
        public long AssetID { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public bool Movement { get; set; }
    }
}
