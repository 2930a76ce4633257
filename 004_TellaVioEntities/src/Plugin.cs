/*
 * A named plugin with a description and a nullable file key.
 */
namespace TellaVio.Entities
{
    public class Plugin : TenantBusEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public long? FileDataID { get; set; }
    }
}
