/*
 * Tenant-scoped device record keyed by a device ID; Inactive and LastSeen are nullable, so an
 * unset value stays distinct from false or a default time.
 */
using TellaVio.Entities.Libs;
using System;

namespace TellaVio.Entities
{
    public class Scanner : TenantBusEntity
    {
        public string DeviceID { get; set; }
        public bool? Inactive { get; set; }
        public string CompanyName { get; set; }
        public string Description { get; set; }
        public DateTimeOffset? LastSeen { get; set; }
    }
}
