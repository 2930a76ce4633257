/*
 * Runs a board test on a device over its test characteristic. It writes a start-test command and
 * reads the reply, waits one second, then writes an end-test command carrying the serial number
 * and reads that reply. TestBoardHardware returns a task that completes with the success flag from
 * the end-test reply. Every write and read is limited to MAX_TRANSACTION_TIME_SECONDS, and errors
 * go to handleException.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Boardtest;
using Plugin.BluetoothLE;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;
using System.Threading;

namespace GatewayConfigShared.Workers
{
    /**
     * NB: This worker does not support reconnects.
     */
    class TestBoardHardwareWorker : BaseWorker
    {
        IGattCharacteristic test_characteristic;
        TaskCompletionSource<bool> tcs;

        /// <summary>
        /// Kept until the end-test message is built, because it is sent only in the second
        /// exchange.
        /// </summary>
        string serialNumber;

        public Task<bool> TestBoardHardware(IDevice device, string serialNumber)
        {
            tcs = new TaskCompletionSource<bool>();
            this.serialNumber = serialNumber;

            startSession(device);
            return tcs.Task;
        }

        public override void transact()
        {
            this.device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid(VALLEVIK_CHARACTERISTIC_TEST))
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(sendTestStartCommand, handleException);
        }

        void sendTestStartCommand(IGattCharacteristic gattCharacteristic)
        {
            test_characteristic = gattCharacteristic;
            test_characteristic.Write(MessageHelper.prepareStartTestMsg(security_key_holder))
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(readTestStartResult, handleException);
        }

        void readTestStartResult(CharacteristicGattResult result)
        {
            test_characteristic.Read()
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(parseTestStartResult, handleException);
        }

        void parseTestStartResult(CharacteristicGattResult result)
        {
            byte[] data = MessageHelper.decode(security_key_holder, result.Data);
            BoardTestPayload readPayload = BoardTestPayload.Parser.ParseFrom(data); 
            // A reply of any type other than the start-test response abandons the transaction, and
            // the end-test command is never sent.
            if (readPayload.Msg == BoardTestMsgType.TypeRespStartTest)
            {
                // Thread.Sleep blocks whichever thread runs this callback for the full second
                // before the end command is written.
                Thread.Sleep(1000);
                test_characteristic.Write(MessageHelper.prepareEndTestMsg(security_key_holder, serialNumber))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(readTestEndResult, handleException);
            }
            else
            {
                abandonTransaction();
            }
        }

        void readTestEndResult(CharacteristicGattResult result)
        {
            test_characteristic.Read()
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(parseTestEndResult, handleException);
        }

        void parseTestEndResult(CharacteristicGattResult result)
        {
            byte[] data = MessageHelper.decode(security_key_holder, result.Data);
            BoardTestPayload readPayload = BoardTestPayload.Parser.ParseFrom(data); 
            if (readPayload.Msg == BoardTestMsgType.TypeRespEndTest)
            {
                this.device.CancelConnection();
                // A false success flag from the device still completes the task normally with
                // false; only a wrong message type goes to abandonTransaction instead.
                this.tcs.SetResult(readPayload.RespEndTest.Success);
            }
            else
            {
                abandonTransaction();
            }
        }

        /// <summary>
        /// Faults the task returned by TestBoardHardware with the given exception.
        /// </summary>
        public override void reportException(Exception ex)
        {
            this.tcs.SetException(ex);
        }

    }
}
