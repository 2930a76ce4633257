/*
 * Reads the gateway's Ethernet and Wi-Fi MAC addresses over an encrypted session. After the base
 * handshake, transact finds the system characteristic, writes the get-MAC request, reads the reply
 * and decodes it with the session keys. Both addresses arrive as raw bytes and are formatted as
 * colon-separated hex only when each is six bytes long. Otherwise, and on a wrong message type or
 * any failure, the task is faulted.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

using Plugin.BluetoothLE;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
    public class GetMacAddressesWorker : BaseWorker
    {
        /// <summary>
        /// The system characteristic also carries the system-options request; only the reply's
        /// message type tells the two apart.
        /// </summary>
        IGattCharacteristic system_characteristic;
        /// <summary>
        /// Replaced on each GetMacAddresses call; every later callback completes whichever source
        /// is current.
        /// </summary>
        TaskCompletionSource<MacAddresses> tcs;

        public Task<MacAddresses> GetMacAddresses(IDevice device)
        {
            tcs = new TaskCompletionSource<MacAddresses>();
            startSession(device);
            return tcs.Task;
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid[] { new Guid(VALLEVIK_CHARACTERISTIC_SYSTEM) })
                  .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(sendGetSystemMacAddressesCommand, handleException);
        }
        
        private void sendGetSystemMacAddressesCommand(IGattCharacteristic gattCharacteristic)
        {
            system_characteristic = gattCharacteristic;
        
            Observable.Timeout(system_characteristic.Write(MessageHelper.prepareGetMacAddressesMsg(security_key_holder)), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(readGetSystemMacAddressesResult, handleException);
        }

        private void readGetSystemMacAddressesResult(CharacteristicGattResult result)
        {
            Observable.Timeout(system_characteristic.Read(), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(parseGetSystemMacAddressesResult, handleException);
        }

        private void parseGetSystemMacAddressesResult(CharacteristicGattResult result)
        {
            SystemConfigPayload response = SystemConfigPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            // A reply of any other type abandons the transaction, which cancels the connection and
            // faults the task.
            if (response.Msg == SystemConfigMsgType.TypeRespGetSystemMacAddresses)
            {
                // Cancelled before the length check, so both the success path and the bad-length
                // path leave the connection closing.
                device.CancelConnection();

                byte[] eth = response.RespSystemMacAddresses.EthernetMac.ToByteArray();
                byte[] wifi = response.RespSystemMacAddresses.WiFiMac.ToByteArray();

                // Both arrays must be exactly six bytes; a wrong length in either one fails the
                // whole result.
                if (eth.Length == 6 && wifi.Length == 6)
                {
                    tcs.SetResult(new MacAddresses()
                    {
                        EthernetMac = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                                        eth[0], eth[1], eth[2], eth[3], eth[4], eth[5]),
                        
                        WiFiMac = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                                        wifi[0], wifi[1], wifi[2], wifi[3], wifi[4], wifi[5])
                    });
                }
                else
                {
                    // Calls reportException directly rather than handleException, since the
                    // connection was already cancelled above.
                    reportException(new Exception("Unexpected length for MAC address result"));
                }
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
