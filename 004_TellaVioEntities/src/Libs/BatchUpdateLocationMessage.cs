/*
 * Message payload tying a company's tag to a location, together with the reader and antenna IDs.
 */
namespace TellaVio.Entities.Libs
{
	public class BatchUpdateLocationMessage
	{
		public long CompanyID { get; set; }
		public string TagID { get; set; }
		public long LocationID { get; set; }
		public long ReaderID { get; set; }
		public int AntennaID { get; set; }
	}
}
