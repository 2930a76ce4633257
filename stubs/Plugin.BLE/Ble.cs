// Stand-in for Plugin.BLE (not served here): a device and OS service. There is no radio; the host
// puts devices in range (Adapter.PutInRange) and sets the state, and scanning and connecting work on
// those devices.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; set; } = new BluetoothLE();
    }

    public class BluetoothLE : IBluetoothLE
    {
        /// <summary>
        /// Starts as Unavailable and changes only when the host sets State; Plugin.BLE reports the
        /// platform adapter's real state.
        /// </summary>
        BluetoothState state = BluetoothState.Unavailable;

        public BluetoothState State
        {
            get => state;
            set
            {
                var old = state;
                state = value;
                if (old != value)
                    StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, value));
            }
        }

        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter { get; } = new Adapter();
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public class Adapter : IAdapter
    {
        readonly List<IDevice> inRange = new List<IDevice>();
        readonly List<IDevice> connected = new List<IDevice>();

        public bool IsScanning { get; private set; }
        public IReadOnlyList<IDevice> ConnectedDevices { get { lock (connected) return connected.ToList(); } }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

        public void PutInRange(IDevice device) { lock (inRange) inRange.Add(device); }

        /// <summary>The device leaves range: a connected one is lost.</summary>
        public void TakeOutOfRange(IDevice device)
        {
            lock (inRange) inRange.Remove(device);
            bool wasConnected;
            lock (connected) wasConnected = connected.Remove(device);
            if (wasConnected)
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs(device, "Device out of range"));
        }

        /// <summary>Reports each device in range once.</summary>
        public Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The scan finishes before this method returns, so IsScanning is false again at once;
            // Plugin.BLE keeps scanning until ScanTimeout, cancellation or
            // StopScanningForDevicesAsync.
            IsScanning = true;
            try
            {
                List<IDevice> devices;
                lock (inRange) devices = inRange.ToList();
                foreach (var device in devices.TakeWhile(_ => !cancellationToken.IsCancellationRequested))
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs(device));
            }
            finally
            {
                IsScanning = false;
            }
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The cancellation token is ignored, and a device out of range gives
            // InvalidOperationException; Plugin.BLE honours cancellation and reports a failed
            // connection with DeviceConnectionException.
            bool reachable;
            lock (inRange) reachable = inRange.Contains(device);
            if (!reachable)
                throw new InvalidOperationException($"Device {device.Name} is not in range");
            lock (connected) if (!connected.Contains(device)) connected.Add(device);
            DeviceConnected?.Invoke(this, new DeviceEventArgs(device));
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            bool was;
            lock (connected) was = connected.Remove(device);
            if (was)
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs(device));
            return Task.CompletedTask;
        }
    }

    /// <summary>A device as its advertisements show it.</summary>
    public class SimulatedDevice : IDevice
    {
        public SimulatedDevice(Guid id, string name, int rssi, params AdvertisementRecord[] records)
        {
            Id = id;
            Name = name;
            Rssi = rssi;
            AdvertisementRecords = records;
        }

        public Guid Id { get; }
        public string Name { get; }
        public int Rssi { get; }
        public IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
    }
}

namespace Plugin.BLE.Abstractions
{
    public enum AdvertisementRecordType { Flags = 1, CompleteLocalName = 9, ManufacturerSpecificData = 255 }

    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data) { Type = type; Data = data; }
        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum BluetoothState { Unknown, Unavailable, Unauthorized, TurningOn, On, TurningOff, Off }

    public interface IBluetoothLE
    {
        BluetoothState State { get; }
        bool IsOn { get; }
        IAdapter Adapter { get; }
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
    }

    public interface IAdapter
    {
        bool IsScanning { get; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, CancellationToken cancellationToken = default(CancellationToken));
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    using Plugin.BLE.Abstractions.Contracts;

    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState oldState, BluetoothState newState) { OldState = oldState; NewState = newState; }
        public BluetoothState OldState { get; }
        public BluetoothState NewState { get; }
    }

    public class DeviceEventArgs : System.EventArgs
    {
        public DeviceEventArgs(IDevice device) { Device = device; }
        public IDevice Device { get; }
    }

    public class DeviceErrorEventArgs : DeviceEventArgs
    {
        public DeviceErrorEventArgs(IDevice device, string errorMessage) : base(device) { ErrorMessage = errorMessage; }
        public string ErrorMessage { get; }
    }
}
