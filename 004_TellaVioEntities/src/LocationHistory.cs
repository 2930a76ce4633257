using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// A null TimeLeft means the asset is still at the location.
    /// </summary>
    public class LocationHistory : TenantBusEntity
    {
        public DateTimeOffset? TimeSeen { get; set; }
        public DateTimeOffset? TimeLeft { get; set; }
        public long AssetID { get; set; }
        public long? LocationID { get; set; }
    }
}
