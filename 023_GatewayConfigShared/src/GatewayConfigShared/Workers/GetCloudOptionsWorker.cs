/*
 * Reads the gateway's cloud options through an encrypted session and returns them as a task.
 * GetCloudOptions creates the completion source and starts the base handshake. transact then finds
 * the cloud characteristic, writes the get-options request, reads the reply and decodes it with
 * the session keys. A reply of the expected type becomes a CloudOptions holding the HTTP and MQTT
 * flags; any other reply or failure faults the task.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Plugin.BluetoothLE;
using Melsarel;
using Cloud;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
    public class GetCloudOptionsWorker : BaseWorker
    {
        IGattCharacteristic cloud_characteristic;
        /// <summary>
        /// Replaced on each GetCloudOptions call; every later callback completes whichever source
        /// is current.
        /// </summary>
        TaskCompletionSource<CloudOptions> tcs;

        public Task<CloudOptions> GetCloudOptions(IDevice device)
        {
            tcs = new TaskCompletionSource<CloudOptions>();
            startSession(device);
            return tcs.Task;
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid[] { new Guid(VALLEVIK_CHARACTERISTIC_CLOUD) })
                  .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(sendGetCloudOptionsCommand, handleException);
        }
        
        private void sendGetCloudOptionsCommand(IGattCharacteristic gattCharacteristic)
        {
            cloud_characteristic = gattCharacteristic;
        
            // The request is built from security_key_holder, which the handshake filled in before
            // transact ran.
            Observable.Timeout(cloud_characteristic.Write(MessageHelper.prepareGetCloudOptionsMsg(security_key_holder)), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(readGetCloudOptionsResult, handleException);
        }

        private void readGetCloudOptionsResult(CharacteristicGattResult result)
        {
            Observable.Timeout(cloud_characteristic.Read(), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(parseGetCloudOptionsResult, handleException);
        }

        private void parseGetCloudOptionsResult(CharacteristicGattResult result)
        {
            // The reply is decoded with the session state before protobuf parsing; a reply of any
            // other message type goes to abandonTransaction and faults the task with "Transaction
            // abandoned".
            CloudConfigPayload response = CloudConfigPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            if (response.Msg == CloudConfigMsgType.TypeRespGetCloudOptions)
            {
                // The disconnect is requested before SetResult, so code awaiting the task resumes
                // with the link already being closed.
                device.CancelConnection();

                CloudOptions cloudOptions = new CloudOptions();
                cloudOptions.httpEnabled = response.RespGetCloudOptions.HttpEnabled;
                cloudOptions.mqttEnabled = response.RespGetCloudOptions.MqttEnabled;

                tcs.SetResult(cloudOptions);
            }
            else
            {
		        abandonTransaction();
            }
        }

        /// <summary>
        /// Reached from handleException after the connection is cancelled, or from
        /// abandonTransaction; faults the task returned by GetCloudOptions.
        /// </summary>
        public override void reportException(Exception ex)
        {
            tcs.SetException(ex);
        }
    }
}
