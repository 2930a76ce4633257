/*
 * Describes a scanner device that reports barcode reads, RFID tag reads and connection through
 * events, alongside async scan, connect and dispose calls. Capability flags tell callers whether
 * RFID, a physical trigger or a beeper exist, and settable error fields carry any initialization
 * failure.
 */
using System.Threading.Tasks;

namespace TellaVio.Handheld.Scanners
{
    public delegate void ReaderConnectedHandler(string deviceId);

    public delegate void BarcodeScannedHandler(string barcode);

    public delegate void RfidScannedHandler(ScannerTagRead[] tagReads);

    public interface IScanner
    {
        Task<string> Scan();

        Task Connect();

        Task Dispose();

        void SetMode(string mode);

        event BarcodeScannedHandler BarcodeScanned;

        event RfidScannedHandler RfidScanned;

        event ReaderConnectedHandler ReaderConnected;

        string DeviceID { get; }

        string TagFilter { get; set; }

        int PowerLevel { get; set; }

        bool IsConnected { get; }

        bool SupportsRfid { get; }

        bool HasPhysicalTrigger { get; }

        bool HasBeeper { get; }

        bool ScannerHasInitErrors { get; set; }

        string ScannerInitErrors { get; set; }
    }
}
