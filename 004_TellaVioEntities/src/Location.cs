/*
 * A named place split into site, building, floor and room, with an RFID tag string and a nullable
 * time of last inventory.
 */
using System;

namespace TellaVio.Entities
{
    public class Location : TenantBusEntity
    {
        public string Name { get; set; }
        public string Site { get; set; }
        public string Building { get; set; }
        public string Floor { get; set; }
        public string Room { get; set; }
        public string Description { get; set; }
        public string RfidTag { get; set; }
        public DateTimeOffset? LastInventoried { get; set; }
    }
}
