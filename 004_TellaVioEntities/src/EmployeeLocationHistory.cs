using System;

namespace TellaVio.Entities
{
    /// <summary>
    /// A null TimeLeft means the employee is still at the location.
    /// </summary>
    public class EmployeeLocationHistory : TenantBusEntity
    {
        public DateTimeOffset? TimeSeen { get; set; }
        public DateTimeOffset? TimeLeft { get; set; }
        public long EmployeeID { get; set; }
        public long LocationID { get; set; }
    }
}
