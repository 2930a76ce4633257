using TellaVio.Entities.Libs;

namespace TellaVio.Entities
{
    /// <summary>
    /// A V-Tag that moved to a new nearest fixed tag, as reported by the gateway GatewayID.
    /// </summary>
    public class TagMovement : TagObservation
    {
        public string GatewayID { get; set; }
    }
}
