/*
 * Records one check-in or check-out of an asset. AssetID is a plain long, while LocationID may be
 * null.
 */
using System;

namespace TellaVio.Entities
{
    public class CheckoutHistory : TenantBusEntity
    {
        public string CheckinStatus { get; set; }
        public string Individual { get; set; }
        public DateTimeOffset? TransactionTime { get; set; }
        public long AssetID { get; set; }
        public long? LocationID { get; set; }
    }
}
