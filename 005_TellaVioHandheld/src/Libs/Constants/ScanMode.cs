/*
 * String values for the two scan modes: Barcode and RFID.
 */
namespace TellaVio.Handheld.Libs.Constants
{
    public class ScanMode
    {
        public const string Barcode = "Barcode";
        public const string RFID = "RFID";
    }
}
