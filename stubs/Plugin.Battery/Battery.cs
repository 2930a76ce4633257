// Stand-in for Xam.Plugin.Battery (not served here): a device service. The host reports the
// battery's state (Report), and a change of status or level raises BatteryChanged.
using System;
using Plugin.Battery.Abstractions;

namespace Plugin.Battery
{
    public static class CrossBattery
    {
        /// <summary>
        /// Unlike the plugin, whose Current is read-only and reads the device, this one can be
        /// replaced and starts at 100 percent with Unknown status until Report is called.
        /// </summary>
        public static IBattery Current { get; set; } = new Battery();
    }

    public class Battery : IBattery
    {
        public int RemainingChargePercent { get; private set; } = 100;
        public BatteryStatus Status { get; private set; } = BatteryStatus.Unknown;
        public event BatteryChangedEventHandler BatteryChanged;

        public void Report(BatteryStatus status, int remainingChargePercent)
        {
            if (status == Status && remainingChargePercent == RemainingChargePercent) return;
            Status = status;
            RemainingChargePercent = remainingChargePercent;
            BatteryChanged?.Invoke(this, new BatteryChangedEventArgs { Status = status, RemainingChargePercent = remainingChargePercent });
        }
    }
}

namespace Plugin.Battery.Abstractions
{
    public enum BatteryStatus { Charging, Discharging, Full, NotCharging, Unknown }

    public delegate void BatteryChangedEventHandler(object sender, BatteryChangedEventArgs e);

    public class BatteryChangedEventArgs : EventArgs
    {
        public BatteryStatus Status { get; set; }
        public int RemainingChargePercent { get; set; }
    }

    public interface IBattery
    {
        int RemainingChargePercent { get; }
        BatteryStatus Status { get; }
        event BatteryChangedEventHandler BatteryChanged;
    }
}
