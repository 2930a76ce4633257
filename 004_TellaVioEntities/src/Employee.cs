/*
 * A person with contact details and an RFID tag. LocationID and LastSeen are nullable, so both can
 * stay unset.
 */
using System;

namespace TellaVio.Entities
{
    public class Employee : TenantBusEntity
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string RfidTag { get; set; }
        public long? LocationID { get; set; }
        public DateTimeOffset? LastSeen { get; set; }
    }
}
