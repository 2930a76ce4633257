using System;

namespace TellaVio.Handheld.Libs
{
    /// <summary>
    /// The device's manufacturer: Xamarin.Essentials' DeviceInfo on a device (it throws elsewhere); a
    /// host without it hands in its own.
    /// </summary>
    public static class DeviceMaker
    {
        public static Func<string> Manufacturer { get; set; } = () => Xamarin.Essentials.DeviceInfo.Manufacturer;
    }
}
