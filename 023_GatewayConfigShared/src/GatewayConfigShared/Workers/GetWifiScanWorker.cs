/*
 * Runs a Wi-Fi network scan on a gateway over one Bluetooth LE characteristic and returns the
 * networks found, strongest signal first. Every step is a write followed by a read of the scan
 * characteristic, each bounded by MAX_TRANSACTION_TIME_SECONDS, and each read handler starts the
 * next step. The steps are: start the scan, poll its status on a thread-pool loop until the
 * gateway says it has finished, fetch results in batches of up to three, then merge and sort them.
 * The callbacks and the poll loop share operationState, which tells the loop when to stop. The
 * task from GetWifiScan completes in handleSsidQueryFinish on success or faults in
 * reportException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melsarel;
using Plugin.BluetoothLE;
using GatewayConfigShared.Entities;
using GatewayConfigShared.Lib;

namespace GatewayConfigShared.Workers
{
    public class GetWifiScanWorker : BaseWorker
    {
        /// <summary>
        /// Upper bound on how many results are fetched, whatever count the gateway reports.
        /// </summary>
        public const int MAX_NUM_SSIDS = 60;
        /// <summary>
        /// Set when the characteristic lookup succeeds, and used by every later write and read.
        /// </summary>
        private IGattCharacteristic scan_characteristic;
        private TaskCompletionSource<List<WifiNetwork>> tcs;
        /// <summary>
        /// Results gathered across batches; created anew when the scan finishes and replaced by the
        /// merged list at the end.
        /// </summary>
        List<WifiNetwork> ssids;
        /// <summary>
        /// Index of the next result to request; together with nSsidsSeen it decides when fetching
        /// is done.
        /// </summary>
        int resultIndex;
        int nSsidsSeen;
        /// <summary>
        /// True while a status write and read pair is outstanding, so the poll loop does not send a
        /// new query while the previous one is still waiting for its reply.
        /// </summary>
        bool bPollTransactionInProgress;
        /// <summary>
        /// Phases of a scan; the poll loop keeps running only while the state is SSID_POLLING.
        /// </summary>
        public enum OperationState
        {
            IDLE,
            SSID_QUERYING,
            SSID_POLLING,
            SSID_TIDYUP
        } 
        OperationState operationState;

        /// <summary>
        /// Starts a scan session on the device and returns a task that completes with the merged,
        /// sorted network list or faults with the reported error.
        /// </summary>
        public Task<List<WifiNetwork>> GetWifiScan(IDevice device)
        {
            tcs = new TaskCompletionSource<List<WifiNetwork>>();
            operationState = OperationState.SSID_QUERYING;

            startSession(device);

            return tcs.Task;
        }


        public void CancelWifiScan()
        {
            handleException(new Exception("User requested cancellation"));
        }

        public override void transact()
        {
            device.GetKnownCharacteristics(new Guid(VALLEVIK_SERVICE), new Guid(VALLEVIK_CHARACTERISTIC_SCAN))
            .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
            .Subscribe(sendSsidQueryStart, handleException);
        }

        private void sendSsidQueryStart(IGattCharacteristic gattCharacteristic)
        {
            scan_characteristic = gattCharacteristic;

            scan_characteristic.Write(MessageHelper.prepareWifiScanMsg(security_key_holder))
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(handleSsidQueryStartWriteComplete, handleException);
        }

        private void handleSsidQueryStartWriteComplete(CharacteristicGattResult result)
        {
            scan_characteristic.Read()
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(handleSsidQueryStartWriteVerifyComplete, handleException);
        }

        private void handleSsidQueryStartWriteVerifyComplete(CharacteristicGattResult result)
        {
            // The reply is decoded with the session key and then parsed as a scan payload.
            WiFiScanPayload response = WiFiScanPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            // Only a scan-start reply with success status begins polling. A failure flagged as
            // retryable drops the connection and reports "Please retry", and any other reply
            // abandons the transaction.
            if (response.Msg == WiFiScanMsgType.TypeRespScanStart && response.Status == WifiStatus.WifiSuccess)
            {
                // spin off polling thread
                ThreadPool.QueueUserWorkItem(new WaitCallback(doSsidPoll), null);
            }
            else if (response.Msg == WiFiScanMsgType.TypeRespScanStart && response.Status == WifiStatus.WifiFailure && response.RespScanStart.PleaseRetry)
            {
                // The connection is dropped before the task is faulted.
                device.CancelConnection();
                reportException(new Exception("Please retry"));
            }
            else
                abandonTransaction();
        }

        /// <summary>
        /// Polls once a second for up to 30 ticks, about 30 seconds in all. A tick sends a status
        /// query only if the previous query has finished. The read handler moves the state to
        /// SSID_TIDYUP when the scan is done, and reportException moves it to IDLE; either change
        /// ends the loop at the next tick.
        /// </summary>
        private async void doSsidPoll(Object state)
        {
            bPollTransactionInProgress = false;
            operationState = OperationState.SSID_POLLING;
            for (int i = 0; i < 30; i++)
            {
                await Task.Delay(1000);
                if (operationState != OperationState.SSID_POLLING)
                    break;
                if (!bPollTransactionInProgress)
                {
                    bPollTransactionInProgress = true;
                    scan_characteristic.Write(MessageHelper.prepareWifiStatusMsg(security_key_holder))
                        .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                        .Subscribe(handleGetSsidQueryStatusWriteComplete, handleException);
                }
            }
            // polling operation timed out
            if (operationState == OperationState.SSID_POLLING)
                abandonTransaction();
        }

        private void handleGetSsidQueryStatusWriteComplete(CharacteristicGattResult result)
        {
            scan_characteristic.Read()
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(handleGetSsidQueryStatusReadComplete, handleException);
        }

        private void handleGetSsidQueryStatusReadComplete(CharacteristicGattResult result)
        {
            try
            {
                // Read and interpret response
                WiFiScanPayload response = WiFiScanPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
                // Only a successful status reply saying the scan has finished moves on; any other
                // reply leaves the state at SSID_POLLING, so the next tick asks again.
                if (response.Msg == WiFiScanMsgType.TypeRespScanStatus && response.Status == WifiStatus.WifiSuccess && response.RespScanStatus.ScanFinished)
                {
                    operationState = OperationState.SSID_TIDYUP;
                    ssids = new List<WifiNetwork>();
                    nSsidsSeen = (int)response.RespScanStatus.ResultCount;
                    // For example, a reported count of 75 is cut to 60, and only the first 60
                    // results are requested.
                    if (nSsidsSeen > MAX_NUM_SSIDS)
                        nSsidsSeen = MAX_NUM_SSIDS;
                    resultIndex = 0;
                    handleTidyup();
                }
            }

            finally
            {
                // Cleared even when parsing throws, so the poll loop can send the next query.
                bPollTransactionInProgress = false;
            }
        }

        /// <summary>
        /// Requests the next batch of at most three results starting at resultIndex, or finishes
        /// when none are left. With 7 results it asks for (0,3), (3,3) and (6,1), and the reply to
        /// the last request brings unfetched to 0.
        /// </summary>
        private void handleTidyup()
        {
            int unfetched = nSsidsSeen - resultIndex;
            if (unfetched == 0)
            {
                handleSsidQueryFinish();
            }
            else
            {
                int max = (unfetched > 3) ? 3 : unfetched;

                scan_characteristic.Write(MessageHelper.prepareWifiResultMsg(security_key_holder, resultIndex, max))
                    .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                    .Subscribe(handleSsidQueryGetResultsWriteComplete, handleException);
            }
        }

        private void handleSsidQueryGetResultsWriteComplete(CharacteristicGattResult result)
        {
            scan_characteristic.Read()
                .Timeout(TimeSpan.FromSeconds(MAX_TRANSACTION_TIME_SECONDS))
                .Subscribe(handleSsidQueryGetResultsWriteVerifyComplete, handleException);
        }

        private void handleSsidQueryGetResultsWriteVerifyComplete(CharacteristicGattResult result)
        {
            // Read and interpret response
            WiFiScanPayload response = WiFiScanPayload.Parser.ParseFrom(MessageHelper.decode(security_key_holder, result.Data));
            if (response.Msg == WiFiScanMsgType.TypeRespScanResult && response.Status == WifiStatus.WifiSuccess)
            {
                for (int i = 0; i < response.RespScanResult.Entries.Count; i++)
                {
                    WiFiScanResult entry = response.RespScanResult.Entries[i];
                    // Only WifiAuthMode.Open counts as open, and the SSID bytes are read as UTF-8.
                    WifiNetwork info = new WifiNetwork
                    {
                        Name = entry.Ssid.ToStringUtf8(),
                        IsOpen = entry.Auth == WifiAuthMode.Open,
                        Rssi = (int)entry.Rssi
                    };
                    ssids.Add(info);
                }
                // Advances by the number of entries the gateway actually sent, which may be fewer
                // than requested.
                resultIndex += response.RespScanResult.Entries.Count;
                // No entries means the gateway has no more, whatever count it reported: finish.
                if (response.RespScanResult.Entries.Count == 0) nSsidsSeen = resultIndex;
                handleTidyup();
            }
            else
                abandonTransaction();
        }

        /// <summary>
        /// Merges results that share a Name into the first one seen and keeps the strongest Rssi.
        /// For example, A at -70 followed later by A at -55 becomes one A at -55, which keeps the
        /// first entry's IsOpen. The list is then sorted strongest first, so -40 comes before -80.
        /// </summary>
        private void handleSsidQueryFinish()
        {
            // merge 
            List<WifiNetwork> merged = new List<WifiNetwork>();
            foreach (WifiNetwork ssid in ssids) {
                WifiNetwork match = merged.Where(s => s.Name == ssid.Name).FirstOrDefault();
                if (match == null)
                    merged.Add(ssid);
                else {
                    match.Rssi = Math.Max(match.Rssi, ssid.Rssi);
                }
            }
            ssids = merged;

            ssids.Sort((WifiNetwork a, WifiNetwork b) =>
            {
                return b.Rssi - a.Rssi;
            });
            operationState = OperationState.IDLE;
            device.CancelConnection();

            // indicate success
            tcs.SetResult(ssids);
        }

        /// <summary>
        /// Setting IDLE makes a running poll loop exit at its next tick without calling
        /// abandonTransaction, because that call happens only while the state is still
        /// SSID_POLLING.
        /// </summary>
        public override void reportException(Exception ex)
        {
            operationState = OperationState.IDLE;
            tcs.SetException(ex);
        }
    }
}
