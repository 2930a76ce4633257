/*
 * Fetches the gateway's Ethernet settings over an encrypted session and returns them as text
 * fields. After the base handshake, transact looks up the Ethernet characteristic, writes the
 * get-config request, reads the reply and decodes it with the session keys. A reply of the
 * expected type becomes an EthernetConfiguration, with each address converted from an integer to
 * dotted form. Any other reply, timeout or failure faults the task.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Plugin.BluetoothLE;
using Melsarel;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;
using System.Net;

namespace GatewayConfigShared.Workers
{
    /// <summary>
    /// No access modifier, so the class is internal to its assembly.
    /// </summary>
    class GetEthernetConfigWorker : BaseWorker
    {
        IGattCharacteristic ethernet_characteristic;
        /// <summary>
        /// Replaced on each GetEthernetConfig call; every later callback completes whichever source
        /// is current.
        /// </summary>
        TaskCompletionSource<EthernetConfiguration> tcs;

        public Task<EthernetConfiguration> GetEthernetConfig(IDevice device)
        {
            tcs = new TaskCompletionSource<EthernetConfiguration>();
            startSession(device);
            return tcs.Task;
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid[] { new Guid(VALLEVIK_CHARACTERISTIC_ETHERNET) })
                  .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(sendGetEthernetConfigCommand, handleException);
        }

        private void sendGetEthernetConfigCommand(IGattCharacteristic gattCharacteristic)
        {
            ethernet_characteristic = gattCharacteristic;

            // The request is built from the session state the handshake left in
            // security_key_holder.
            Observable.Timeout(ethernet_characteristic.Write(MessageHelper.prepareGetEthernetConfigMsg(security_key_holder)), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(readGetEthernetConfigResult, handleException);
        }

        private void readGetEthernetConfigResult(CharacteristicGattResult result)
        {
            Observable.Timeout(ethernet_characteristic.Read(), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(parseGetEthernetConfigResult, handleException);
        }

        private void parseGetEthernetConfigResult(CharacteristicGattResult result)
        {
            // Decoded with the session keys before protobuf parsing; any message type other than
            // the get-config response abandons the transaction, which cancels the connection and
            // faults the task.
            EthConfigPayload response = EthConfigPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            if (response.Msg == EthConfigMsgType.TypeRespGetEthConfig)
            {
                device.CancelConnection();

                EthernetConfiguration ethConfig = new EthernetConfiguration();
                ethConfig.dhcpEnabled = response.RespGetConfig.DhcpEnabled;
                ethConfig.ipAddress = new IPAddress(response.RespGetConfig.Ip).ToString();
                ethConfig.mask = new IPAddress(response.RespGetConfig.Mask).ToString();
                ethConfig.ipGateway = new IPAddress(response.RespGetConfig.Gateway).ToString();
                ethConfig.primaryDns = new IPAddress(response.RespGetConfig.PrimaryDns).ToString();
                ethConfig.secondaryDns = new IPAddress(response.RespGetConfig.SecondaryDns).ToString();

                tcs.SetResult(ethConfig);
            }
            else
            {
		        abandonTransaction();
            }
        }

        public override void reportException(Exception ex)
        {
            tcs.SetException(ex);
        }
    }
}
