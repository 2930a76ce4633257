/*
 * Tenant-scoped record describing a print template: its name, type, print method and file, and the
 * print client, referred to by name and optional ID.
 */
namespace TellaVio.Entities
{
    public class Template : TenantBusEntity
    {
        public string Name { get; set; }
        public bool AssetTemplate { get; set; }
        public string TemplateType { get; set; }
        public string PrintMethod { get; set; }
        public string FileName { get; set; }
        public string UseWithService { get; set; } //RADS, AMS, BECON
        public string PrintClientName { get; set; }
        /// <summary>
        /// Nullable, so a template need not be tied to a print client by ID.
        /// </summary>
        public long? PrintClientID { get; set; }
    }
}
