/*
 * Sends an encoded system-reset command to a device's system characteristic and reads the reply
 * back to check it. SystemReset returns a task that completes with true once the reply has the
 * reset-response type and the connection is cancelled. A timeout or error goes to handleException,
 * and an unexpected reply goes to abandonTransaction.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;
using Plugin.BluetoothLE;
using Melsarel;

namespace GatewayConfigShared.Workers
{
    /**
     * NB: This worker does not support reconnects.
     */
    public class SystemResetWorker : BaseWorker
    {
        IGattCharacteristic system_characteristic;
        TaskCompletionSource<bool> tcs;

        /// <summary>
        /// Each call replaces the task source, so only the latest call's task is completed.
        /// </summary>
        public Task<bool> SystemReset(IDevice device)
        {
            tcs = new TaskCompletionSource<bool>();
            startSession(device);
            return tcs.Task;
        }

        public override void transact()
        {
            this.device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid(VALLEVIK_CHARACTERISTIC_SYSTEM))
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(sendSystemResetCommand, handleException);
        }

        void sendSystemResetCommand(IGattCharacteristic gattCharacteristic)
        {
            system_characteristic = gattCharacteristic;
            system_characteristic.Write(MessageHelper.prepareSystemResetMsg(security_key_holder))
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(readSystemResetResult, handleException);
        }

        void readSystemResetResult(CharacteristicGattResult result)
        {
            system_characteristic.Read()
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(parseResetSystemResult, handleException);
        }

        void parseResetSystemResult(CharacteristicGattResult result)
        {
            byte[] data = MessageHelper.decode(security_key_holder, result.Data);
            SystemConfigPayload readPayload = SystemConfigPayload.Parser.ParseFrom(data);
            // Only the message type is checked. No status in the reply is inspected, so the result
            // is always true when the type matches.
            if (readPayload.Msg == SystemConfigMsgType.TypeRespSystemReset)
            {
                this.device.CancelConnection();
                this.tcs.SetResult(true);
            }
            else
            {
                abandonTransaction();
            }
        }

        /// <summary>
        /// Faults the task returned by SystemReset with the given exception.
        /// </summary>
        public override void reportException(Exception ex)
        {
            this.tcs.SetException(ex);
        }
    }
}
