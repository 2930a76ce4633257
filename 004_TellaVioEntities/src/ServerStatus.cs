/*
 * Status record for a named, versioned server; Json.NET leaves CompanyID out of serialized output,
 * and LastSeen defaults to construction time.
 */
using Newtonsoft.Json;
using System;

namespace TellaVio.Entities
{
    public class ServerStatus
    {
        public string Name { get; set; }
        public string Version { get; set; }
        [JsonIgnore]
        public string CompanyID { get; set; }
        public DateTimeOffset LastSeen { get; set; } = DateTimeOffset.Now;
        public string ServerType { get; set; }
    }
}
