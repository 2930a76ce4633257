/*
 * A named site whose OriginX and OriginY may each be null.
 */
namespace TellaVio.Entities
{
    public class MapSite : TenantBusEntity
    {
        public string Name { get; set; }
        public double? OriginX { get; set; }
        public double? OriginY { get; set; }
    }
}
