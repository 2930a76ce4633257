/*
 * Offers scanner choices that depend on the device maker. The constructor reads the manufacturer
 * and fills Scanners, and SelectedScanner starts from the value stored in Settings.
 */
using System;
using System.Collections.Generic;
using TellaVio.Handheld.Libs;
using Xamarin.Essentials;

namespace TellaVio.Handheld.ViewModels
{
    public class ConfigureScannerDeviceViewModel : BaseViewModel
    {

        string selectedScanner = Settings.ScannerDevice;
        public string SelectedScanner
        {
            get { return selectedScanner; }
            set { SetProperty(ref selectedScanner, value); }
        }

        public List<string> Scanners { get; }

        public ConfigureScannerDeviceViewModel()
        {
            var manufacture = DeviceMaker.Manufacturer();
            Scanners = new List<string>();

            // Checks run in order and use case-sensitive substring matches, so a maker string
            // containing both names gets the Zebra option. Any other maker gets two options.
            if (manufacture.Contains("Zebra Technologies"))
            {
                Scanners.Add("MC330R");
            }
            else if (manufacture.Contains("Nordic"))
            {
                Scanners.Add("Nordic");
            }
            else
            {
                Scanners.Add("CS108");
                Scanners.Add("Native Barcode");
            }
        }

    }
}
