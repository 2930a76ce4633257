/*
 * Immutable record of one tag read: its ID, its signal strength as an integer, and an IsStrength
 * flag that defaults to false.
 */
using TellaVio.Handheld.Libs;

namespace TellaVio.Handheld.Scanners
{
    public class ScannerTagRead
    {
        public ScannerTagRead(string tagID, int rssi, bool isStrength=false)
        {
            TagID = tagID;
            RSSI = rssi;
            IsStrength = isStrength;
        }

        public string TagID { get; }
        public int RSSI { get; }
        public bool IsStrength { get; }
    }
}
