/*
 * Reads the firmware version string without the encrypted handshake. GetFirmwareVersion calls
 * startUnencryptedSession, which connects the same way startSession does but routes the connection
 * to handleUnencryptedConnection. That handler finds the version characteristic, writes one zero
 * byte, reads the reply and decodes it as UTF-8 text. Timeouts and connection failures fault the
 * task through the base class's handleException, and transact is never reached.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Plugin.BluetoothLE;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
    class GetFirmwareVersionWorker : BaseWorker
    {
        IGattCharacteristic version_characteristic;
        /// <summary>
        /// Replaced on each GetFirmwareVersion call; every later callback completes whichever
        /// source is current.
        /// </summary>
        TaskCompletionSource<string> tcs;

        public Task<string> GetFirmwareVersion(IDevice device)
        {
            tcs = new TaskCompletionSource<string>();
            startUnencryptedSession(device);
            return tcs.Task;
        }

        /// <summary>
        /// Same order as startSession: store the device, check for null, replace the shared static
        /// connection subscription, subscribe, then connect.
        /// </summary>
        public void startUnencryptedSession(IDevice device)
        {
            this.device = device;

            if (device == null)
            {
                handleException(new Exception("Device not found"));
                return;
            }

            if (deviceConnected != null) deviceConnected.Dispose();
            deviceConnected = device.WhenConnected().Subscribe(handleUnencryptedConnection);
            device.WhenDisconnected().Subscribe(handleDisconnection);
            device.WhenConnectionFailed().Subscribe(handleConnectionFailure);
            device.Connect();
        }

        private void handleUnencryptedConnection(IDevice device)
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid[] { new Guid(VALLEVIK_CHARACTERISTIC_VERSION) })
                  .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(writeVersionRequest, handleException);
        }

        private void writeVersionRequest(IGattCharacteristic gattCharacteristic)
        {
            version_characteristic = gattCharacteristic;

            // new byte[1] is a single zero byte; the write result is not inspected, and its
            // completion only triggers the read.
            Observable.Timeout(version_characteristic.Write(new byte[1]), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(readVersionResult, handleException);
        }

        private void readVersionResult(CharacteristicGattResult result)
        {
            Observable.Timeout(version_characteristic.Read(), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(parseReadVersionResult, handleException);
        }

        private void parseReadVersionResult(CharacteristicGattResult result)
        {
            // No message-type check here: whatever bytes are read become the version, and empty
            // data gives an empty string.
            string version = System.Text.Encoding.UTF8.GetString(result.Data);
            device.CancelConnection();
            tcs.SetResult(version);
        }

        /// <summary>
        /// Left empty; transact is called only from the base handshake, and this worker's flow does
        /// not run it.
        /// </summary>
        public override void transact()
        {
        }

        public override void reportException(Exception ex)
        {
            tcs.SetException(ex);
        }
    }
}
