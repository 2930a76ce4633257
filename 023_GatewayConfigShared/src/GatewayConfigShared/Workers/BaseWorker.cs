/*
 * Connects to a Bluetooth LE device and runs a two-round session exchange, which each encrypted
 * worker needs before its own request. startSession subscribes to the device's connection events
 * and connects. Once connected, the session characteristic is looked up, and two write-then-read
 * rounds fill a fresh SecurityKeyHolder from the device's replies. Only when the second reply
 * passes verification does the subclass's transact run, with device and security_key_holder ready
 * for it. Each step is an Rx chain with its own ten-second timeout, and every error, timeout or
 * rejected reply ends in handleException, which cancels the connection and passes the exception to
 * reportException.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Plugin.BluetoothLE;
using Melsarel;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
    public abstract class BaseWorker
    {
        /// <summary>
        /// GATT service and characteristic UUID strings; each lookup parses them with new Guid at
        /// the moment of the call.
        /// </summary>
        public const string VALLEVIK_SERVICE = "021a9004-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_VERSION = "021a0001-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_SESSION = "021a0002-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_CONFIG = "021a0003-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_CLOUD = "021a0004-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_SCAN = "021a0005-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_SYSTEM = "021a0006-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_ETHERNET = "021a0007-0382-4aea-bff4-6b3f1c5adfb4";
        public const string VALLEVIK_CHARACTERISTIC_TEST = "021a0008-0382-4aea-bff4-6b3f1c5adfb4";

        /// <summary>
        /// Static, so one connection subscription is shared by every worker instance; each start
        /// disposes whatever subscription the previous start left, so only the latest worker reacts
        /// to WhenConnected.
        /// </summary>
        public static IDisposable deviceConnected;
        private IDisposable deviceDisconnected;
        private IDisposable connectionFailed;

        /// <summary>
        /// Applied to each lookup, write and read separately, so a full exchange can run for
        /// several multiples of this before it fails.
        /// </summary>
        public const int MAX_TRANSACTION_TIME_SECONDS = 10;

        /// <summary>
        /// device is set by startSession and security_key_holder by createSession; subclasses use
        /// both in transact and in their reply handlers.
        /// </summary>
        protected IDevice device;
        protected IGattCharacteristic session_characteristic;
        protected SecurityKeyHolder security_key_holder;
        
        

        /// <summary>
        /// Called only after the second handshake reply has passed verifyMessage.
        /// </summary>
        public abstract void transact();
        /// <summary>
        /// Receives every failure after handleException has requested the disconnect; subclasses
        /// may also call it directly.
        /// </summary>
        public abstract void reportException(Exception ex);

        // Method called by subclass to kick off the session establishment process:
        // 1. Connect to the device
        // 2. Find the VALLEVIK session characteristic
        // 3. Perform the cryptographic handshake
        // 4. Call the transact method
        public void startSession(IDevice device)
        {
            // Stored before the null check, so handleException's device?.CancelConnection sees the
            // same value; on null the cancel is skipped and only reportException runs.
            this.device = device;

            if (device == null)
            {
                handleException(new Exception("Device not found"));
                return;
            }

            // Subscriptions are made before Connect, so events raised as soon as Connect runs
            // still reach the handlers.
            if (deviceConnected != null) deviceConnected.Dispose();
            deviceConnected = device.WhenConnected().Subscribe(handleConnection);
            device.WhenDisconnected().Subscribe(handleDisconnection);
            device.WhenConnectionFailed().Subscribe(handleConnectionFailure);
            device.Connect();
        }
        

        // The logic after connecting to the device includes performing the cryptographic
        // session handshake for the requested characteristic.  Only after the handshake
        // is complete do we call the actual transact() method of the subclassed worker.
        private void handleConnection(IDevice device)
        {
            // Asks only for the session characteristic of the service; with no result within ten
            // seconds, Timeout raises a TimeoutException that goes to handleException.
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid[] { new Guid(VALLEVIK_CHARACTERISTIC_SESSION) })
                  .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(createSession, handleException);
        }
        private void createSession(IGattCharacteristic gattCharacteristic)
        {
            // A new key holder for every session, so values from an earlier handshake never mix
            // with this one.
            security_key_holder = new SecurityKeyHolder();
            session_characteristic = gattCharacteristic;
            Observable.Timeout(session_characteristic.Write(MessageHelper.prepareSessionStartMsg1(security_key_holder)), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(handleSessionWrite1Complete, handleException);
        }
        private void handleSessionWrite1Complete(CharacteristicGattResult result)
        {
            // The write result is not inspected; its completion only triggers reading the device's
            // reply from the same characteristic.
            Observable.Timeout(session_characteristic.Read(), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(handleSessionRead1Complete, handleException);
        }
        private void handleSessionRead1Complete(CharacteristicGattResult result)
        {
            SessionData sessionData = SessionData.Parser.ParseFrom(result.Data);
            Sec1Payload sec1Payload = sessionData.Sec1;
            // Both the message type and the status must match; any other reply, such as a Success
            // status on a SessionResponse1, abandons the transaction.
            if (sec1Payload.Msg == Sec1MsgType.SessionResponse0 && sec1Payload.Sr0.Status == Status.Success)
            {
                // The device's public key and random are stored before message two is prepared,
                // since that message is built from the holder.
                security_key_holder.RemoteCurve25519public = sec1Payload.Sr0.DevicePubkey.ToByteArray();
                security_key_holder.RemoteRandom = sec1Payload.Sr0.DeviceRandom.ToByteArray();
                Observable.Timeout(session_characteristic.Write(MessageHelper.prepareSessionStartMsg2(security_key_holder)), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                      .Subscribe(handleSessionWrite2Complete, handleException);
            }
            else
            {
		        abandonTransaction();
            }
        }
        private void handleSessionWrite2Complete(CharacteristicGattResult result)
        {
            Observable.Timeout(session_characteristic.Read(), TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                  .Subscribe(handleSessionRead2Complete, handleException);
        }
        private void handleSessionRead2Complete(CharacteristicGattResult result)
        {
            SessionData sessionData = SessionData.Parser.ParseFrom(result.Data);
            Sec1Payload sec1Payload = sessionData.Sec1;
            if (sec1Payload.Msg == Sec1MsgType.SessionResponse1 && sec1Payload.Sr1.Status == Status.Success)
            {
                security_key_holder.Verify = sec1Payload.Sr1.DeviceVerifyData.ToByteArray();
                // A false result abandons the transaction without calling transact.
                if (MessageHelper.verifyMessage(security_key_holder))
                {
                    transact();
                }
                else
                {
		            abandonTransaction();
                }
            }
            else
            {
		        abandonTransaction();
            }
        }

	    protected void handleConnectionFailure(BleException exception)
	    {
		    // Wraps the library error so reportException receives a plain Exception with a
		    // prefixed message.
		    handleException(new Exception("Connection failed! - " + exception.Message));
	    }
	    protected void abandonTransaction()
	    {
		    handleException(new Exception("Transaction abandoned"));
	    }

        /// <summary>
        /// Shared exit for failures: cancel first, then report, so the caller's result is faulted
        /// after the disconnect has been requested.
        /// </summary>
        protected void handleException(Exception ex)
        {
            device?.CancelConnection();
            reportException(ex);
        }

        protected void handleDisconnection(IDevice device)
        {
        }
    }
}
