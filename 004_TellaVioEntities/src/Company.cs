/*
 * A company with only a name, deriving from BusEntity rather than from TenantBusEntity.
 */
namespace TellaVio.Entities
{
    public class Company : BusEntity
    {
        public string Name { get; set; }
    }
}
