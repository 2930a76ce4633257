/*
 * A print client's login, machine name and last-seen time, together with a list of companies.
 */
using System;
using System.Collections.Generic;

namespace TellaVio.Entities
{
    public class PrintClient : TenantBusEntity
    {
        public string Name { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string MachineName { get; set; }
        /// <summary>
        /// Nullable, so a client with no recorded sighting keeps null here.
        /// </summary>
        public DateTimeOffset? LastSeen { get; set; }

        /// <summary>
        /// The companies this print client prints for.
        /// </summary>
        public List<Company> Companies { get; set; } = new List<Company>();
    }
}
