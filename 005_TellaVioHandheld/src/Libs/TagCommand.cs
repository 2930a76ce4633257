using System;

namespace TellaVio.Handheld.Libs
{
    /// <summary>A command sent to a tag through the gateways, known to them by ID.</summary>
    public class TagCommand
    {
        public string ID { get; set; } = Guid.NewGuid().ToString("N");
        public string TagID { get; set; }
        /// <summary>"Queued", "In Progress", "Success" or "Failed".</summary>
        public string Status { get; set; }
    }

    /// <summary>A Wi-Fi network a gateway sees.</summary>
    public class Wifi
    {
        public string Name { get; set; }
    }
}
