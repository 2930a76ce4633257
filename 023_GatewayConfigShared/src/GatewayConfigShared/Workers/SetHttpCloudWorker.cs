/*
 * Sends the HTTP form of the cloud connection settings to a gateway over the cloud characteristic
 * and reports whether the gateway accepted them. SetHttpCloud stores the options and credentials
 * in fields and starts a session. transact finds the characteristic, and then a write of the
 * encoded settings, a read of the reply and a parse follow in turn. Each step starts the next one
 * and is bounded by MAX_TRANSACTION_TIME_SECONDS.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Cloud;
using Plugin.BluetoothLE;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
    public class SetHttpCloudWorker : BaseWorker
    {
        private IGattCharacteristic cloud_characteristic;
        private TaskCompletionSource<bool> tcs;
        private bool enabled;
        private bool usingTellaVio;
        private bool usingClientCertificates;
        private string url;
        private string username;
        private string password;
        /// <summary>
        /// Returns a task that completes with true on success; url, username and password go into
        /// the message as given.
        /// </summary>
        public Task<bool> SetHttpCloud(IDevice device, bool enabled, bool usingTellaVio, bool usingClientCertificates, string url, string username, string password)
        {
            tcs = new TaskCompletionSource<bool>();
            this.enabled = enabled;
            this.usingTellaVio = usingTellaVio;
            this.usingClientCertificates = usingClientCertificates;
            this.url = url;
            this.username = username;
            this.password = password;

            startSession(device);

            return tcs.Task;
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid(VALLEVIK_CHARACTERISTIC_CLOUD))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(sendCloudConfigCommand, handleException);
        }

        private void sendCloudConfigCommand(IGattCharacteristic gattCharacteristic)
        {
            cloud_characteristic = gattCharacteristic;

            // The second argument is false here; SetMqttCloudWorker sends the same message with
            // true, and that is the only difference between the two workers.
            cloud_characteristic.Write(MessageHelper.prepareCloudConfigMsg(security_key_holder, false, enabled, usingTellaVio, usingClientCertificates, url, username, password))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(readCloudConfigResult, handleException);
        }

        private void readCloudConfigResult(CharacteristicGattResult result)
        {
            cloud_characteristic.Read()
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(parseCloudConfigResult, handleException);
        }

        private void parseCloudConfigResult(CharacteristicGattResult result)
        {
            CloudConfigPayload response = CloudConfigPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            // Only a set-options reply with Status 0 counts as success. Any other status or
            // message type abandons the transaction, and there is no retry branch.
            if (response.Msg == CloudConfigMsgType.TypeRespSetCloudOptions && response.RespSetCloudOptions.Status == 0)
            {
                device.CancelConnection();
                // indicate success
                tcs.SetResult(true);
            }
            else
                abandonTransaction();
        }

        /// <summary>
        /// Faults the task returned by SetHttpCloud with the given exception.
        /// </summary>
        public override void reportException(Exception ex)
        {
            tcs.SetException(ex);
        }
    }
}
