// Stand-in for Plugin.BluetoothLE (not served): the adapter, device and characteristic members that
// 023_GatewayConfigShared's Manager and workers call.
using System;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { Unknown, Resetting, Unsupported, Unauthorized, PoweredOff, PoweredOn }

    public interface IAdapter
    {
        /// <summary>The radio's state (005 App reads it at start).</summary>
        AdapterStatus Status { get; }
        /// <summary>Advertisements of the devices in range, again and again until unsubscribed.</summary>
        IObservable<IScanResult> Scan();
    }

    public interface IScanResult
    {
        IDevice Device { get; }
        int Rssi { get; }
    }

    public interface IDevice
    {
        string Name { get; }
        IObservable<IDevice> WhenConnected();
        IObservable<IDevice> WhenDisconnected();
        IObservable<BleException> WhenConnectionFailed();
        void Connect();
        void CancelConnection();
        /// <summary>The characteristics of the service that the device has, then completes.</summary>
        IObservable<IGattCharacteristic> GetKnownCharacteristics(Guid serviceUuid, params Guid[] characteristicIds);
    }

    public interface IGattCharacteristic
    {
        Guid Uuid { get; }
        IObservable<CharacteristicGattResult> Write(byte[] value);
        IObservable<CharacteristicGattResult> Read();
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(IGattCharacteristic characteristic, byte[] data)
        {
            Characteristic = characteristic;
            Data = data;
        }

        public IGattCharacteristic Characteristic { get; }
        public byte[] Data { get; }
    }

    public class BleException : Exception
    {
        public BleException(string message) : base(message) { }
    }
}
