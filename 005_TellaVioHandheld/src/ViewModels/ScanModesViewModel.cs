using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using System.Collections.Generic;

namespace TellaVio.Handheld.ViewModels
{
    /// <summary>
    /// Shared scan-mode state. It offers RFID only when the attached scanner supports it, and
    /// stores the choice in Settings.
    /// </summary>
    public class ScanModesViewModel : ObservableObject
    {
        private string scanMode;

        public ScanModesViewModel()
        {
            // Re-checks the mode whenever the scanner changes, so a stored RFID choice does not
            // remain on a scanner without RFID.
            PubSub.Hub.Default.Subscribe<ScannerUpdatedMessage>(
                (ScannerUpdatedMessage msg) =>
                {
                    ScannerUpdated(msg);
                });

            // Writes the field directly, so startup neither saves the setting nor calls
            // App.Scanner.SetMode.
            scanMode = Settings.ScanMode ?? "RFID";
        }

        private void ScannerUpdated(ScannerUpdatedMessage message)
        {
            // Switches to Barcode through the property, so the fallback is saved and applied to
            // the scanner.
            if (!App.Scanner.SupportsRfid)
                ScanMode = "Barcode";
            // ScanModes is computed on each read, so the list has to be raised again after a
            // scanner change.
            RaisePropertyChanged(() => ScanModes);
        }

        public List<string> ScanModes
        {
            get
            {
                // Barcode is always offered. RFID is added only if the current scanner supports
                // it.
                var results = new List<string> { "Barcode" };
                if (App.Scanner.SupportsRfid)
                    results.Add("RFID");
                return results;
            }
        }

        public string ScanMode
        {
            get { return scanMode; }
            set
            {
                // An unchanged value returns early, which avoids writing the setting again and
                // re-sending the mode to the scanner. So does null: a picker bound to this view model
                // clears its selection while its list is reset (a page rebinding after a connection
                // mode change), which is no choice of mode.
                if (value == scanMode || value == null)
                    return;
                SetProperty(ref scanMode, value);
                Settings.ScanMode = scanMode;
                App.Scanner.SetMode(Settings.ScanMode);
            }
        }
    }
}
