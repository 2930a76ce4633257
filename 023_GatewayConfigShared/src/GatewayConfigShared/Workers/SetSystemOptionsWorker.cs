/*
 * Writes gateway system options over the system characteristic and reports when the gateway has
 * answered. SetSystemOptions stores the four options and starts a session. transact finds the
 * characteristic, and then the encoded options are written, the reply is read and the reply is
 * parsed. Each step starts the next one, is bounded by MAX_TRANSACTION_TIME_SECONDS and sends
 * errors to handleException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Plugin.BluetoothLE;
using GatewayConfigShared.Lib;

// Define the Gateway Set System Options function worker task
namespace GatewayConfigShared.Workers
{
    public class SetSystemOptionsWorker : BaseWorker
    {
        private IGattCharacteristic system_characteristic;
        private TaskCompletionSource<bool> tcs;
        private bool hideWebServer;
        private bool enableSecurityMode;
        /// <summary>
        /// Passed unchanged, along with the three flags, to MessageHelper.prepareSetOptionsMsg,
        /// which decides how it is encoded.
        /// </summary>
        private int securityThreshDbm;
        private bool automaticUpdates;
        /// <summary>
        /// Returns a task that completes with true once the gateway answers with the expected reply
        /// type, or faults through reportException.
        /// </summary>
        public Task<bool> SetSystemOptions(IDevice device, bool hideWebServer, bool enableSecurityMode, int securityThreshDbm, bool automaticUpdates)
        {
            tcs = new TaskCompletionSource<bool>();
            this.hideWebServer = hideWebServer;
            this.enableSecurityMode = enableSecurityMode;
            this.securityThreshDbm = securityThreshDbm;
            this.automaticUpdates = automaticUpdates;

            startSession(device);

            return tcs.Task;
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid(VALLEVIK_CHARACTERISTIC_SYSTEM))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(sendSetSystemOptionsCommand, handleException);
        }

        private void sendSetSystemOptionsCommand(IGattCharacteristic gattCharacteristic)
        {
            system_characteristic = gattCharacteristic;

            system_characteristic.Write(MessageHelper.prepareSetOptionsMsg(security_key_holder, hideWebServer, enableSecurityMode, securityThreshDbm, automaticUpdates))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(readSetSystemOptionsResult, handleException);
        }

        private void readSetSystemOptionsResult(CharacteristicGattResult result)
        {
            system_characteristic.Read()
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(parseSetSystemOptionsResult, handleException);
        }

        private void parseSetSystemOptionsResult(CharacteristicGattResult result)
        {
            SystemConfigPayload response = SystemConfigPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            // Any reply of the set-options type counts as success because no status field is
            // checked; any other message type abandons the transaction.
            if (response.Msg == SystemConfigMsgType.TypeRespSetSystemOptions)
            {
                device.CancelConnection();
                // indicate success
                tcs.SetResult(true);
            }
            else
                abandonTransaction();
        }

        /// <summary>
        /// Faults the task returned by SetSystemOptions with the given exception.
        /// </summary>
        public override void reportException(Exception ex)
        {
            tcs.SetException(ex);
        }
    }
}
