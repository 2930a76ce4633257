/*
 * A signed-in session: its ticket ID, name and stay-signed-in flag.
 */
namespace TellaVio.Entities
{
    public class Session : BusEntity
    {
        public string TicketID { get; set; }
        public string Name { get; set; }
        public bool StaySignedIn { get; set; }
    }
}
