/*
 * Writes an Ethernet configuration to a gateway over one Bluetooth LE characteristic and reports
 * whether the gateway accepted it. SetEthernetConfig stores the settings in fields and starts a
 * session. transact looks up the characteristic, and each callback then starts the next step:
 * write the encoded settings, read the reply, parse it. Every step is bounded by
 * MAX_TRANSACTION_TIME_SECONDS and routes errors to handleException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Melsarel;
using Plugin.BluetoothLE;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
    class SetEthernetConfigWorker : BaseWorker
    {
        private IGattCharacteristic ethernet_characteristic;
        private TaskCompletionSource<bool> tcs;

        // these are the data that we need to write down
        private bool dhcpEnabled;
        /// <summary>
        /// These address values are passed unchanged to MessageHelper.prepareSetEthernetConfigMsg,
        /// which decides how they are encoded.
        /// </summary>
        private UInt32 ipAddress;
        private UInt32 mask;
        private UInt32 ipGateway;
        private UInt32 primaryDns;
        private UInt32 secondaryDns;
        /// <summary>
        /// Returns a task that completes with true when the gateway reports success, or faults
        /// through reportException.
        /// </summary>
        public Task<bool> SetEthernetConfig(IDevice device, bool dhcpEnabled, UInt32 ipAddress, UInt32 mask, UInt32 ipGateway, UInt32 primaryDns, UInt32 secondaryDns)
        {
            tcs = new TaskCompletionSource<bool>();
            this.dhcpEnabled = dhcpEnabled;
            this.ipAddress = ipAddress;
            this.mask = mask;
            this.ipGateway = ipGateway;
            this.primaryDns = primaryDns;
            this.secondaryDns = secondaryDns;

            startSession(device);

            return tcs.Task;
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid(VALLEVIK_CHARACTERISTIC_ETHERNET))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(sendSetEthernetConfigCommand, handleException);
        }

        private void sendSetEthernetConfigCommand(IGattCharacteristic gattCharacteristic)
        {
            ethernet_characteristic = gattCharacteristic;

            ethernet_characteristic.Write(MessageHelper.prepareSetEthernetConfigMsg(security_key_holder, dhcpEnabled, ipAddress, mask, ipGateway, primaryDns, secondaryDns))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(readSetEthernetConfigResult, handleException);
        }

        private void readSetEthernetConfigResult(CharacteristicGattResult result)
        {
            ethernet_characteristic.Read()
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(parseSetEthernetConfigResult, handleException);
        }

        private void parseSetEthernetConfigResult(CharacteristicGattResult result)
        {
            EthConfigPayload response = EthConfigPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            // A successful set reply disconnects and completes the task with true. A failed reply
            // flagged PleaseRetry disconnects and faults the task with "Please retry". Any other
            // reply abandons the transaction.
            if (response.Msg == EthConfigMsgType.TypeRespSetEthConfig && response.RespSetConfig.Success)
            {
                device.CancelConnection();
                // indicate success
                tcs.SetResult(true);
            }
            else if (response.Msg == EthConfigMsgType.TypeRespSetEthConfig && !response.RespSetConfig.Success && response.RespSetConfig.PleaseRetry)
            {
                device.CancelConnection();
                reportException(new Exception("Please retry"));
            }
            else
                abandonTransaction();
        }

        /// <summary>
        /// Faults the task returned by SetEthernetConfig with the given exception.
        /// </summary>
        public override void reportException(Exception ex)
        {
            tcs.SetException(ex);
        }
    }
}
