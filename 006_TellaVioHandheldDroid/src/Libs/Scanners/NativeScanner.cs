/*
 * Provides a camera-based barcode scanner behind the IScanner interface, using ZXing's
 * MobileBarcodeScanner with a custom overlay and no RFID support. Scan builds the scanner and
 * overlay on its first call and reuses them on later calls. Each scan runs a background autofocus
 * loop until the camera scan returns. It then yields the decoded text, or the text typed into the
 * overlay when the scan gives no result. Connect and Dispose only publish connection messages on
 * the PubSub hub.
 */
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Scanners;
using Android.Views;
using PubSub;
using System;
using System.Threading;
using System.Threading.Tasks;
using ZXing;
using ZXing.Mobile;
using Application = Android.App.Application;
using Button = Android.Widget.Button;
using EditText = Android.Widget.EditText;

namespace TellaVio.Handheld.Droid.Libs.Scanners
{
    public class NativeScanner : IScanner
    {
        public string ScannerInitErrors { get; set; } = "";
        private EditText txtBarcode;
        private Button doneButton;
        private MobileBarcodeScanner _scanner;
        private bool _scanning;

        public NativeScanner()
        {

        }

        public string TagFilter { get; set; }

        public int PowerLevel { get; set; }

        public bool SupportsRfid => false;

        public bool HasPhysicalTrigger => false;

        public event BarcodeScannedHandler BarcodeScanned;

        public event RfidScannedHandler RfidScanned;

        public event ReaderConnectedHandler ReaderConnected;

        public bool ScannerHasInitErrors { get; set; }

        public bool IsConnected => true;

        public string DeviceID => string.Empty;

        public bool HasBeeper => false;

        public async Task Connect() => Hub.Default.Publish(new ScannerConnectedMessage());

        public async Task Dispose() => Hub.Default.Publish(new ScannerDisconnectedMessage());

        public async Task<string> Scan()
        {
            _scanning = true;
            // Built only once, so later calls reuse the same views and do not attach the click and
            // text handlers a second time.
            if (_scanner == null)
            {
                View view = LayoutInflater.FromContext(Application.Context).Inflate(Resource.Layout.BarcodeScannerOverlay, null);

                this._scanner = new MobileBarcodeScanner()
                {
                    UseCustomOverlay = true,
                    CustomOverlay = view,
                };

                Button torch = view.FindViewById<Button>(Resource.Id.flashButton);

                torch.Click += (object sender, EventArgs e) =>
                {
                    _scanner.ToggleTorch();
                };

                this.doneButton = view.FindViewById<Button>(Resource.Id.scanDone);
                doneButton.Click += DoneButton_Click;

                this.txtBarcode = view.FindViewById<EditText>(Resource.Id.txtBarcode);
                txtBarcode.TextChanged += TxtBarcode_TextChanged;
            }
            // Cleared on each call so text typed during an earlier scan cannot be returned as this
            // scan's fallback.
            txtBarcode.Text = string.Empty;
            // Runs AutoFocus every 2 seconds while _scanning is true, so it can keep running up to
            // one sleep after Scan has returned.
            var autoFocus = new Thread(new ThreadStart(() =>
            {
                while (_scanning)
                {
                    _scanner.AutoFocus();
                    Thread.Sleep(2000);
                }
            }));
            autoFocus.Start();
            var result = await _scanner.Scan();
            _scanning = false;
            // A null result, such as after the done button cancels, falls back to the manually
            // typed barcode.
            return result != null ? result.Text : txtBarcode.Text;
        }

        private void DoneButton_Click(object sender, EventArgs e)
        {
            // Ends the pending Scan call, which then returns the text typed in the overlay.
            _scanner.Cancel();
        }

        /// <summary>
        /// The mode is ignored.
        /// </summary>
        public void SetMode(string mode)
        {
            return;
        }

        private void TxtBarcode_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {

        }
    }
}
