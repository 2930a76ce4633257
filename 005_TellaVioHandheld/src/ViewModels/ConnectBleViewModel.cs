/*
 * Holds state for a Bluetooth LE connection screen: an advertisement record shown as hex text, a
 * device type string and a bindable list of discovered Plugin.BLE devices, all raising change
 * notifications.
 */
using System.Runtime.CompilerServices;
using TellaVio.Handheld.Libs;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;

namespace TellaVio.Handheld.ViewModels
{
    public class ConnectBleViewModel : BaseViewModel
    {
        public ConnectBleViewModel()
        {
        }


        string advRecordHex = "";
        public string AdvRecordHex
        {
            get => advRecordHex;
            set => SetProperty(ref advRecordHex, value);
        }


        string deviceType = "";
        public string DeviceType
        {
            get => deviceType;
            set => SetProperty(ref deviceType, value);
        }


        ObservableRangeCollection<IDevice> devices = new ObservableRangeCollection<IDevice>();
        public ObservableRangeCollection<IDevice> Devices
        {
            get => devices;
            set => SetProperty(ref devices, value);
        }

        /// <summary>
        /// Returns true for every device, so filtering with it keeps all devices.
        /// </summary>
        public bool CompatibleDevice(IDevice device)
        {
            return true;
        }


    }
}
