// Stand-in for Plugin.BluetoothLE (not served): the adapter and the central side of a link. There
// is no radio here; a device is a peripheral object of this process (IPeripheral, e.g. the gateway
// stand-in in stubs/BleGatewayStandIn) put in range with Adapter.InRange.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Plugin.BluetoothLE
{
    /// <summary>The far side of a link: what a BLE peripheral does with connections and GATT requests.</summary>
    public interface IPeripheral
    {
        string Name { get; }
        int Rssi { get; }
        /// <summary>False refuses the connection.</summary>
        bool Accept();
        void Disconnected();
        bool HasCharacteristic(Guid serviceUuid, Guid characteristicUuid);
        /// <summary>A GATT write; throwing BleException is a GATT error.</summary>
        void Write(Guid characteristicUuid, byte[] value);
        byte[] Read(Guid characteristicUuid);
    }

    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; set; } = new Adapter();
    }

    public class Adapter : IAdapter
    {
        readonly List<IPeripheral> inRange = new List<IPeripheral>();
        readonly Dictionary<IPeripheral, Device> devices = new Dictionary<IPeripheral, Device>();

        public TimeSpan AdvertisingInterval { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>The in-process "radio" is always on.</summary>
        public AdapterStatus Status { get; set; } = AdapterStatus.PoweredOn;

        public void PutInRange(IPeripheral peripheral) { lock (inRange) inRange.Add(peripheral); }
        public void TakeOutOfRange(IPeripheral peripheral) { lock (inRange) inRange.Remove(peripheral); }

        public IObservable<IScanResult> Scan()
        {
            // Unlike a radio scan, nothing is received: every tick, the first at once through
            // StartWith, lists each peripheral in range with its current Rssi, on a task-pool
            // thread.
            return Observable.Interval(AdvertisingInterval, TaskPoolScheduler.Default)
                .StartWith(-1)
                .SelectMany(_ =>
                {
                    lock (inRange)
                        return inRange.Select(p => (IScanResult)new ScanResult(DeviceOf(p), p.Rssi)).ToList();
                });
        }

        /// <summary>
        /// One Device per peripheral for the adapter's life, so every scan result of a peripheral
        /// carries the same handle and its When* subscriptions; this runs only under the inRange
        /// lock.
        /// </summary>
        Device DeviceOf(IPeripheral peripheral)
        {
            if (!devices.TryGetValue(peripheral, out var device))
                devices[peripheral] = device = new Device(peripheral);
            return device;
        }

        class ScanResult : IScanResult
        {
            public ScanResult(IDevice device, int rssi) { Device = device; Rssi = rssi; }
            public IDevice Device { get; }
            public int Rssi { get; }
        }
    }

    /// <summary>The central's handle on one peripheral.</summary>
    public class Device : IDevice
    {
        readonly IPeripheral peripheral;
        readonly Subject<IDevice> connected = new Subject<IDevice>();
        readonly Subject<IDevice> disconnected = new Subject<IDevice>();
        readonly Subject<BleException> connectionFailed = new Subject<BleException>();
        volatile bool isConnected;

        public Device(IPeripheral peripheral) { this.peripheral = peripheral; }

        public string Name => peripheral.Name;
        public bool IsConnected => isConnected;

        public IObservable<IDevice> WhenConnected() => connected;
        public IObservable<IDevice> WhenDisconnected() => disconnected;
        public IObservable<BleException> WhenConnectionFailed() => connectionFailed;

        /// <summary>Connects in the background, as a radio does; the outcome comes through the When* streams.</summary>
        public void Connect()
        {
            Task.Run(() =>
            {
                if (peripheral.Accept())
                {
                    isConnected = true;
                    connected.OnNext(this);
                }
                else
                    connectionFailed.OnNext(new BleException("Connection refused by " + Name));
            });
        }

        public void CancelConnection()
        {
            if (!isConnected) return;
            isConnected = false;
            peripheral.Disconnected();
            disconnected.OnNext(this);
        }

        public IObservable<IGattCharacteristic> GetKnownCharacteristics(Guid serviceUuid, params Guid[] characteristicIds)
        {
            return Observable.Create<IGattCharacteristic>(observer =>
            {
                if (!isConnected)
                {
                    observer.OnError(new BleException("Device is not connected"));
                    return Disposable.Empty;
                }
                foreach (var id in characteristicIds.Where(id => peripheral.HasCharacteristic(serviceUuid, id)))
                    observer.OnNext(new Characteristic(this, id));
                observer.OnCompleted();
                return Disposable.Empty;
            });
        }

        class Characteristic : IGattCharacteristic
        {
            readonly Device device;

            public Characteristic(Device device, Guid uuid) { this.device = device; Uuid = uuid; }

            public Guid Uuid { get; }

            public IObservable<CharacteristicGattResult> Write(byte[] value) => Request(() => { device.peripheral.Write(Uuid, value); return value; });

            public IObservable<CharacteristicGattResult> Read() => Request(() => device.peripheral.Read(Uuid));

            /// <summary>Each request runs when subscribed to and gives one result, or a BleException.</summary>
            IObservable<CharacteristicGattResult> Request(Func<byte[]> request)
            {
                // Instead of going over the air, the peripheral's Write or Read runs synchronously
                // inside Subscribe; only a BleException reaches OnError, and any other exception
                // is thrown from Subscribe.
                return Observable.Create<CharacteristicGattResult>(observer =>
                {
                    byte[] data;
                    try
                    {
                        if (!device.isConnected) throw new BleException("Device is not connected");
                        data = request();
                    }
                    catch (BleException ex)
                    {
                        observer.OnError(ex);
                        return Disposable.Empty;
                    }
                    observer.OnNext(new CharacteristicGattResult(this, data));
                    observer.OnCompleted();
                    return Disposable.Empty;
                });
            }
        }
    }
}
