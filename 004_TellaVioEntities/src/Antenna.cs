/*
 * Ties an antenna number on a reader to an alerting action and a location by key.
 */
namespace TellaVio.Entities
{
    public class Antenna : TenantBusEntity
    {
        public int? Number { get; set; }
        public long AlertingActionID { get; set; }
        public long LocationID { get; set; }
        public long? ReaderID { get; set; }
    }
}
