/*
 * Reads the gateway's system options over an encrypted session. After the base handshake, transact
 * finds the system characteristic, writes the get-options request, reads the reply and decodes it
 * with the session keys. A reply of the expected type is copied field by field into a
 * SystemOptions. Any other reply, timeout or failure faults the task.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Plugin.BluetoothLE;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
	public class GetSystemOptionsWorker : BaseWorker
    {
        /// <summary>
        /// Same characteristic as the MAC-address request; the reply's message type tells the two
        /// apart.
        /// </summary>
        IGattCharacteristic system_characteristic;
        /// <summary>
        /// Replaced on each GetSystemOptions call; every later callback completes whichever source
        /// is current.
        /// </summary>
        TaskCompletionSource<SystemOptions> tcs;

        public Task<SystemOptions> GetSystemOptions(IDevice device)
        {
            tcs = new TaskCompletionSource<SystemOptions>();
            startSession(device);
            return tcs.Task;
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid[] { new Guid(VALLEVIK_CHARACTERISTIC_SYSTEM) })
                  .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(sendGetSystemOptionsCommand, handleException);
        }
        
        private void sendGetSystemOptionsCommand(IGattCharacteristic gattCharacteristic)
        {
            system_characteristic = gattCharacteristic;
        
            Observable.Timeout(system_characteristic.Write(MessageHelper.prepareGetOptionsMsg(security_key_holder)), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(readGetSystemOptionsResult, handleException);
        }

        private void readGetSystemOptionsResult(CharacteristicGattResult result)
        {
            Observable.Timeout(system_characteristic.Read(), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(parseGetSystemOptionsResult, handleException);
        }

        private void parseGetSystemOptionsResult(CharacteristicGattResult result)
        {
            SystemConfigPayload response = SystemConfigPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            // Checked against TypeRespGetSystemOptions so that a MAC-address reply on the same
            // characteristic is not taken as options.
            if (response.Msg == SystemConfigMsgType.TypeRespGetSystemOptions)
            {
                device.CancelConnection();

                SystemOptions systemOptions = new SystemOptions();
                // Names differ between reply and result: SecurityModeEnabled fills
                // enableSecurityMode and AutoUpgrade fills automaticUpdates, while the dBm
                // threshold is copied unchanged.
                systemOptions.hideWebServer = response.RespGetSystemOptions.HideWebServer;
                systemOptions.enableSecurityMode = response.RespGetSystemOptions.SecurityModeEnabled;
                systemOptions.securityThresholdDbm = response.RespGetSystemOptions.SecurityThresholdDbm;
                systemOptions.automaticUpdates = response.RespGetSystemOptions.AutoUpgrade;

                tcs.SetResult(systemOptions);
            }
            else
            {
		        abandonTransaction();
            }
        }

        public override void reportException(Exception ex)
        {
            // Reached from handleException after the connection is cancelled, or from
            // abandonTransaction; faults the task returned by GetSystemOptions.
            tcs.SetException(ex);
        }
    }
}
