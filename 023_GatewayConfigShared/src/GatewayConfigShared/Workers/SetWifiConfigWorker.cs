/*
 * Pushes a WiFi configuration to a device over one BLE characteristic as a chain of encoded
 * write-then-read exchanges, where each step's callback starts the next. SetWifiConfig saves the
 * settings and returns a task. transact finds the characteristic; then an optional
 * enterprise-options exchange runs, then the credentials exchange, and, if WiFi is enabled, an
 * apply exchange. After a successful apply, doPoll asks for connection status once a second for up
 * to 30 seconds on a thread-pool thread. The task ends with an IpAddressResult, with an exception
 * through reportException, or through abandonTransaction, and the two poll flags are shared
 * between doPoll and the status callbacks.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;
using Plugin.BluetoothLE;
using Melsarel;
using System.Threading;

namespace GatewayConfigShared.Workers
{
    /**
     * NB: This worker does not support reconnects.
     */
    public class SetWifiConfigWorker : BaseWorker
    {
        /// <summary>
        /// Set when the characteristic is found, and reused by every later write and read,
        /// including the polling ones.
        /// </summary>
        IGattCharacteristic config_characteristic;
        /// <summary>
        /// Replaced on each SetWifiConfig call; it is completed by SetResult in a callback or by
        /// SetException in reportException.
        /// </summary>
        TaskCompletionSource<IpAddressResult> tcs;

        /// <summary>
        /// Copied from SetWifiConfig so the asynchronous callbacks can build the credentials
        /// message later; a second call overwrites these values and the task source.
        /// </summary>
        bool enabled;
        string ssid;
        string password;
        bool dhcpEnabled;
        uint ipAddress;
        uint mask;
        uint ipGateway;
        uint primaryDns;
        uint secondaryDns;
        EnterpriseOptions enterpriseOptions;

        /// <summary>
        /// True while a status write/read round trip is outstanding. doPoll sends nothing while it
        /// is set, and the finally in handleGetStatusReadComplete clears it.
        /// </summary>
        bool bPollTransactionInProgress = false;
        /// <summary>
        /// True while polling should go on. It is cleared by a final status result or by
        /// reportException, which makes doPoll stop early and skip its abandonTransaction.
        /// </summary>
        bool bPollOperation = false;

        /// <summary>
        /// Only stores the arguments and starts the session; the returned task finishes later in
        /// one of the callbacks, not in this method.
        /// </summary>
        public Task<IpAddressResult> SetWifiConfig(IDevice device,
                                                    bool enabled,
                                                    string ssid,
                                                    string password,
                                                    bool dhcpEnabled,
                                                    uint ipAddress,
                                                    uint mask,
                                                    uint ipGateway,
                                                    uint primaryDns,
                                                    uint secondaryDns,
                                                    EnterpriseOptions enterpriseOptions)
        {
            tcs = new TaskCompletionSource<IpAddressResult>();

            this.enabled = enabled;
            this.ssid = ssid;
            this.password = password;
            this.dhcpEnabled = dhcpEnabled;
            this.ipAddress = ipAddress;
            this.mask = mask;
            this.ipGateway = ipGateway;
            this.primaryDns = primaryDns;
            this.secondaryDns = secondaryDns;
            this.enterpriseOptions = enterpriseOptions;

            startSession(device);
            return tcs.Task;
        }

        /// <summary>
        /// Looks up the config characteristic of the service and gives up after
        /// MAX_TRANSACTION_TIME_SECONDS; a timeout or error goes to handleException.
        /// </summary>
        public override void transact() {
            this.device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid(VALLEVIK_CHARACTERISTIC_CONFIG))
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(sendConfiguration, handleException);
        }

        /// <summary>
        /// Enterprise options, when given, must be accepted before the credentials are sent, so the
        /// non-null case writes them first and leaves the credentials to
        /// handleEnterpriseOptionsVerifyComplete.
        /// </summary>
        void sendConfiguration(IGattCharacteristic gattCharacteristic) {
            if (this.enterpriseOptions != null) { // Step #1 User has requested Enterprise WiFi set up. Send Enterprise Options configuration packet
                config_characteristic = gattCharacteristic;
                config_characteristic.Write(MessageHelper.prepareEnterpriseOptionsMsg(security_key_holder, this.enterpriseOptions))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(handleEnterpriseOptionsWriteComplete, handleException);
            } else { // Step #1 User has requested Personal WiFi set up. By-pass enterprise configuration and send WiFi credentials packet
                config_characteristic = gattCharacteristic;
                config_characteristic.Write(MessageHelper.prepareWiFiConfigMsg(security_key_holder, this.enabled, this.ssid, this.password,
                                                                                this.dhcpEnabled, this.ipAddress, this.mask,
                                                                                this.ipGateway, this.primaryDns, this.secondaryDns))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(handleConfigWriteComplete, handleException);
            }
        }

        /// <summary>
        /// The device's answer to a write is fetched by reading the same characteristic back.
        /// </summary>
        void handleEnterpriseOptionsWriteComplete(CharacteristicGattResult result)
        {
            // Read enterprise options config response
            config_characteristic.Read()
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(handleEnterpriseOptionsVerifyComplete, handleException);
        }

        void handleEnterpriseOptionsVerifyComplete(CharacteristicGattResult result)
        {
            // Now parse the response
            byte[] data = MessageHelper.decode(security_key_holder, result.Data);
            WiFiConfigPayload readPayload = WiFiConfigPayload.Parser.ParseFrom(data);
            // Both the message type and the status must match; a reply of another type counts as a
            // failure even if its status is success.
            if (readPayload.Msg == WiFiConfigMsgType.TypeRespSetEnterpriseOptions && readPayload.RespSetEnterpriseOptions.Status == Status.Success) {
                // Configuration was accepted, so progress to the next step

                // Step #2 Send WiFi credentials packet
                config_characteristic.Write(MessageHelper.prepareWiFiConfigMsg(security_key_holder, this.enabled, this.ssid, this.password,
                                                                                this.dhcpEnabled, this.ipAddress, this.mask,
                                                                                this.ipGateway, this.primaryDns, this.secondaryDns))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(handleConfigWriteComplete, handleException);
            } else {
                // Enterprise Options not formatted or populated properly. Terminate Transfer and AuthRetry
                if (readPayload.Msg == WiFiConfigMsgType.TypeRespSetEnterpriseOptions && readPayload.RespSetEnterpriseOptions.Status == Status.InternalError && readPayload.RespSetEnterpriseOptions.PleaseRetry) {
                    // An internal error with PleaseRetry set drops the connection and faults the
                    // task with a retry message; any other failure goes through
                    // abandonTransaction.
                    device.CancelConnection();
                    reportException(new System.Exception("Please retry"));
                } else {
                    abandonTransaction();
                }
            }
        }

        void handleConfigWriteComplete(CharacteristicGattResult result)
        {
            // Read/verify
            config_characteristic.Read()
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(handleConfigWriteVerifyComplete, handleException);
        }

        void handleConfigWriteVerifyComplete(CharacteristicGattResult result)
        {
            // Now parse the response
            byte[] data = MessageHelper.decode(security_key_holder, result.Data);
            WiFiConfigPayload readPayload = WiFiConfigPayload.Parser.ParseFrom(data);
            if (readPayload.Msg == WiFiConfigMsgType.TypeRespSetConfig && readPayload.RespSetConfig.Status == Status.Success) {
                // With WiFi disabled there is nothing to apply or poll, so the session ends here
                // with InterfaceDisabled and no IP address.
                if (this.enabled) {
                    // Configuration was accepted, so progress to the next step
                    config_characteristic.Write(MessageHelper.prepareApplyWiFiConfigMsg(security_key_holder))
                    .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                    .Subscribe(handleApplyConfigWriteComplete, handleException);
                } else {
                    // User has requested WiFi be disabled, so break early
                    this.device.CancelConnection();

                    var ipResult = new IpAddressResult();
                    ipResult.operationResult = OperationResult.InterfaceDisabled;
                    this.tcs.SetResult(ipResult);
                }
            } else {
                // Credentials were not formatted or populated properly. Terminate Transfer and AuthRetry
                if (readPayload.Msg == WiFiConfigMsgType.TypeRespSetConfig && readPayload.RespSetConfig.Status == Status.InternalError && readPayload.RespSetConfig.PleaseRetry) {
                    device.CancelConnection();
                    reportException(new System.Exception("Please retry"));
                } else {
                    abandonTransaction();
                }
            }
        }

        void handleApplyConfigWriteComplete(CharacteristicGattResult result)
        {
            // Read/verify
            config_characteristic.Read()
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(handleApplyConfigWriteVerifyComplete, handleException);
        }

        void handleApplyConfigWriteVerifyComplete(CharacteristicGattResult result)
        {
            // Now parse the response
            byte[] data = MessageHelper.decode(security_key_holder, result.Data);
            WiFiConfigPayload readPayload = WiFiConfigPayload.Parser.ParseFrom(data);
            // Success only means the device took the apply command; whether it then connects is
            // learned by polling.
            if (readPayload.Msg == WiFiConfigMsgType.TypeRespApplyConfig && readPayload.RespApplyConfig.Status == Status.Success) {
                // Configuration was accepted. Begin polling
                ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(doPoll));
            } else {
                // Configuration was not applied, possibly due to inability to find the SSID. Terminate Transfer and AuthRetry
                abandonTransaction();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread: 30 passes of one second each, so polling lasts about 30
        /// seconds. A request is sent only when none is in flight, so slow round trips mean fewer
        /// than 30 requests. If the flag is still set after the loop, no final answer came and the
        /// transaction is abandoned.
        /// </summary>
        async void doPoll(object state)
        {
            bPollOperation = true;
            for (int i=0; i<30; i++)
            {
                await Task.Delay(1000); // Wait for connection "enough"

                // Checked after the delay, so a result that arrived during the wait stops the loop
                // before another request goes out.
                if (!bPollOperation) {  // Poll was cleared
                    break;
                }

                if (!bPollTransactionInProgress)
                {
                    bPollTransactionInProgress = true;
                    config_characteristic.Write(MessageHelper.prepareGetWiFiConfigStatusMsg(security_key_holder))
                        .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                        .Subscribe(handleGetStatusWriteComplete, handleException);
                }
            }

            if (bPollOperation) {
                abandonTransaction();
            }
        }

        void handleGetStatusWriteComplete(CharacteristicGattResult result)
        {
            config_characteristic.Read()
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(handleGetStatusReadComplete, handleException);
        }

        void handleGetStatusReadComplete(CharacteristicGattResult result)
        {
            // The finally clears the in-flight flag even when decoding or parsing throws, so the
            // next pass of doPoll can send a request; the exception itself is not caught here.
            try
            {
                // parse the response
                byte[] data = MessageHelper.decode(security_key_holder, result.Data);
                WiFiConfigPayload readPayload = WiFiConfigPayload.Parser.ParseFrom(data);
                // A reply that is not a successful status, or any station state other than
                // ConnectionFailed or Connected, changes nothing, and doPoll keeps polling.
                if (readPayload.Msg == WiFiConfigMsgType.TypeRespGetStatus && readPayload.RespGetStatus.Status == Status.Success) {
                    if (readPayload.RespGetStatus.StaState == WifiStationState.ConnectionFailed) {
                        if (readPayload.RespGetStatus.FailReason == WifiConnectFailedReason.AuthError) {
                            // Each final outcome clears bPollOperation first, so doPoll stops and
                            // does not also call abandonTransaction.
                            bPollOperation = false;
                            this.device.CancelConnection();
                            var ipResult = new IpAddressResult();
                            ipResult.operationResult = OperationResult.AuthenticationFailed;
                            this.tcs.SetResult(ipResult);
                        }
                        else if (readPayload.RespGetStatus.FailReason == WifiConnectFailedReason.NetworkNotFound)
                        {
                            bPollOperation = false;
                            this.device.CancelConnection();
                            var ipResult = new IpAddressResult();
                            ipResult.operationResult = OperationResult.AccessPointNotFound;
                            this.tcs.SetResult(ipResult);
                        }
                        else {
                            // Unknown error
                            abandonTransaction();
                        }
                    } 
                    else if (readPayload.RespGetStatus.StaState == WifiStationState.Connected)
                    {
                        bPollOperation = false;
                        this.device.CancelConnection();
                        var ipResult = new IpAddressResult();
                        ipResult.ipAddress = readPayload.RespGetStatus.Connected.Ip4Addr;
                        ipResult.operationResult = OperationResult.Success;
                        this.tcs.SetResult(ipResult);
                    }
                }
            }
            finally
            {
                bPollTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Clearing bPollOperation keeps doPoll from sending more requests or calling
        /// abandonTransaction after the task has been faulted.
        /// </summary>
        public override void reportException(Exception ex)
        {
            bPollOperation = false;
            this.tcs.SetException(ex);
        }
    }
}
