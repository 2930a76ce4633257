/*
 * Message payload pairing a company and tag ID with a last location ID.
 */
namespace TellaVio.Entities.Libs
{
    public class BatchTimeLeftMessage
    {
        public long CompanyID { get; set; }
        public string TagID { get; set; }
        public long LastLocationID { get; set; }
    }
}
