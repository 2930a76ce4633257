/*
 * Base entity that adds an optional company ID, scoping derived records to a tenant.
 */
namespace TellaVio.Entities
{
    public class TenantBusEntity : BusEntity
    {
        public long? CompanyID { get; set; }
    }
}
