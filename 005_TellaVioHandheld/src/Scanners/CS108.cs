/*
 * Drives a CS108 Bluetooth handheld through CSLibrary as an IScanner, handling both RFID tag reads
 * and barcode scans. The constructor subscribes to hub messages. When a BLE device connects, it
 * opens the reader, attaches reader and adapter event handlers, and starts a half-second timer.
 * RFID callbacks append reads to a locked buffer, which the timer drains and raises as one
 * RfidScanned batch. The trigger key starts and stops RFID inventory, RFID seek or the barcode
 * engine according to the current scan mode, and disconnects publish a request to reconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using CSLibrary;
using CSLibrary.Barcode;
using CSLibrary.Constants;
using CSLibrary.Events;
using CSLibrary.Notification;
using Plugin.BLE.Abstractions.Contracts;
using PubSub;

namespace TellaVio.Handheld.Scanners
{
    public class CS108 : IScanner
    {
        private const string advRecordHex = "9800";

        /// <summary>
        /// Holds the inventory settings that SetRfidInventory reads; it is created once per scanner
        /// instance.
        /// </summary>
        CONFIG config = new CONFIG();
        HighLevelInterface reader = new HighLevelInterface();
        /// <summary>
        /// Selects how the trigger behaves; only "RFID" and "Barcode" are handled, and any other
        /// value makes the trigger do nothing.
        /// </summary>
        string scanMode = Settings.ScanMode;
        bool barcodeScanning;
        bool connected;
        Timer timer;
        /// <summary>
        /// Buffer shared by the RFID callback and the timer; it is always accessed under lockObj.
        /// </summary>
        readonly List<ScannerTagRead> tagDatas = new List<ScannerTagRead>();
        readonly object lockObj = new object();
        /// <summary>
        /// Null means every tag is accepted; see Rfid_OnAsyncCallback.
        /// </summary>
        string tagfilter = null;
        string deviceID;

        public string ScannerInitErrors { get; set; } = "";

        public CS108()
        {
            // Runs for every BLE connect message; a null device is ignored. Any exception during
            // connection publishes ScannerDisconnectedMessage instead of being rethrown.
            Hub.Default.Subscribe<BleDeviceConnectedMessage>(async msg =>
            {
                try
                {
                    if (msg.Device == null)
                        return;

                    Hub.Default.Publish(new NotifyMessage("Connecting to CS108", false, null, 7000));

                    await reader.ConnectAsync(App.Adapter, msg.Device);

                    // Each handler is removed before it is added, so a repeated connect on the
                    // same instance attaches it only once.
                    reader.rfid.OnAsyncCallback -= Rfid_OnAsyncCallback;
                    reader.rfid.OnAsyncCallback += Rfid_OnAsyncCallback;
                    reader.rfid.OnStateChanged -= Rfid_OnStateChanged;
                    reader.rfid.OnStateChanged += Rfid_OnStateChanged;
                    App.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                    App.Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                    App.Adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
                    App.Adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;

                    reader.barcode.OnCapturedNotify -= Barcode_OnCapturedNotify;
                    reader.barcode.OnCapturedNotify += Barcode_OnCapturedNotify;
                    reader.notification.OnKeyEvent -= Notification_OnKeyEvent;
                    reader.notification.OnKeyEvent += Notification_OnKeyEvent;

                    connected = true;

                    Hub.Default.Publish(new ScannerConnectedMessage());
                    Hub.Default.Publish(new NotifyMessage("Connected to CS108", false, null, 7000));

                    // Drains buffered tag reads every 500 ms, starting 500 ms after connect.
                    timer = new Timer(ProcessTags, null, 500, 500);

                    SetMode(scanMode);

                    deviceID = msg.Device.Name;

                    ReaderConnected?.Invoke(msg.Device.Name);
                }
                catch (Exception)
                {
                    Hub.Default.Publish(new ScannerDisconnectedMessage());
                }
            });

            // On disconnect, marks the scanner offline and publishes a connect request with the
            // same name and advertisement record that Connect uses.
            Hub.Default.Subscribe<BleDeviceDisconnectedMessage>(async msg =>
            {
                connected = false;
                Hub.Default.Publish(new ConnectBleDeviceMessage("CS108", advRecordHex, false));
            });
        }

        public bool RequiresBleConnection { get { return true; } }
        /// <summary>
        /// Setting a non-null value configures the radio to select only tags whose EPC starts with
        /// the filter, then starts a continuous inventory. Setting null only clears the field; the
        /// radio's selection settings stay as they are until SetRfidInventory cancels them.
        /// </summary>
        public string TagFilter
        {
            get { return tagfilter; }
            set
            {
                tagfilter = value;

                if (tagfilter != null)
                {
                    reader.rfid.Options.TagSelected.flags = SelectMaskFlags.ENABLE;
                    reader.rfid.SetPowerSequencing(0, null, null);
                    // Goes through the PowerLevel setter, so the setting is capped and multiplied
                    // by three before it reaches the reader.
                    PowerLevel = Settings.InventoryPowerLevel;
                    reader.rfid.SetCurrentLinkProfile(1);
                    reader.rfid.Options.TagSelected.bank = MemoryBank.EPC;
                    reader.rfid.Options.TagSelected.epcMask = new CSLibrary.Structures.S_MASK(tagfilter);
                    reader.rfid.Options.TagSelected.epcMaskOffset = 0;
                    // The mask length counts four bits per filter character, so a 24-character
                    // filter selects on 96 bits from offset 0.
                    reader.rfid.Options.TagSelected.epcMaskLength = (uint)(tagfilter.Length * 4);
                    reader.rfid.StartOperation(Operation.TAG_SELECT_TEST);
                    reader.rfid.SetOperationMode(RadioOperationMode.CONTINUOUS);
                    reader.rfid.StartOperation(Operation.INVENTORY);
                }
            }
        }

        /// <summary>
        /// Holds the value already multiplied by three; for example, a setting of 80 stores 240,
        /// and a setting of 150 is capped to 100 and stores 300.
        /// </summary>
        int powerLevel = Math.Min(Settings.InventoryPowerLevel, 100) * 3;
        /// <summary>
        /// The getter returns the scaled value, not the value assigned, so assigning 50 and then
        /// reading gives 150. The setter caps only values above 100; lower values are scaled as
        /// they are.
        /// </summary>
        public int PowerLevel
        {
            get
            {
                return powerLevel;
            }
            set
            {
                if (value > 100)
                    value = 100;

                powerLevel = value * 3;
                reader.rfid.SetPowerLevel((uint)powerLevel);
            }
        }

        public bool SupportsRfid { get { return true; } }
        public bool HasPhysicalTrigger { get { return true; } }
        public bool IsConnected { get { return connected; } }
        public bool HasBeeper { get { return false; } }
        public bool ScannerHasInitErrors { get; set; }
        public string DeviceID => deviceID;

        public event BarcodeScannedHandler BarcodeScanned;
        public event RfidScannedHandler RfidScanned;
        public event ReaderConnectedHandler ReaderConnected;

        /// <summary>
        /// Does nothing once connected; otherwise it only publishes a connect request, and the
        /// actual connection happens in the BleDeviceConnectedMessage handler.
        /// </summary>
        public async Task Connect()
        {
            if (!connected)
                Hub.Default.Publish(new ConnectBleDeviceMessage("CS108", advRecordHex, false));
        }

        /// <summary>
        /// Swaps the buffer out under the lock so the RFID callback can keep adding while the batch
        /// is delivered; an interval with no reads raises nothing. RfidScanned is raised on a
        /// thread-pool thread, not on the timer's thread.
        /// </summary>
        private void ProcessTags(object state)
        {
            var tempTagDatas = new List<ScannerTagRead>();

            lock (lockObj)
            {
                tempTagDatas.AddRange(tagDatas);
                tagDatas.Clear();
            }

            if (tempTagDatas == null || tempTagDatas.Count == 0)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(o =>
            {
                RfidScanned?.Invoke(tempTagDatas.ToArray());
            });
        }

        /// <summary>
        /// Only the trigger key is handled, and in any mode other than "RFID" or "Barcode" nothing
        /// happens. Releasing the trigger stops the RFID operation or the barcode engine, depending
        /// on the mode.
        /// </summary>
        private void Notification_OnKeyEvent(object sender, HotKeyEventArgs e)
        {
            switch (scanMode)
            {
                case "RFID":
                    {
                        if (e.KeyCode == Key.KeyTriggerDown)
                        {
                            if (e.KeyDown)
                            {
                                // With a filter set, pressing the trigger runs a seek for that EPC
                                // mask with no delays and at the current scaled power, instead of
                                // a general inventory.
                                if (!string.IsNullOrWhiteSpace(TagFilter))
                                {
                                    reader.rfid.SetInventoryTimeDelay(0);
                                    reader.rfid.SetInventoryCycleDelay(0);
                                    reader.rfid.SetPowerSequencing(0, null, null);
                                    reader.rfid.SetPowerLevel((uint)PowerLevel);

                                    reader.rfid.Options.TagSelected.epcMask = new CSLibrary.Structures.S_MASK(TagFilter);
                                    reader.rfid.Options.TagSelected.epcMaskOffset = 0;
                                    reader.rfid.Options.TagSelected.epcMaskLength = (uint)(TagFilter.Length * 4);

                                    reader.rfid.StartOperation(Operation.TAG_SINGULATION);
                                    reader.rfid.StartOperation(Operation.TAG_SEEK);
                                    return;
                                }

                                // SetRfidInventory already starts TAG_RANGING after resetting the
                                // selection; TAG_INVENTORY is then started as well.
                                SetRfidInventory();
                                reader.rfid.StartOperation(Operation.TAG_INVENTORY);
                            }
                            else
                            {
                                reader.rfid.StopOperation();
                            }
                        }
                        break;
                    }
                case "Barcode":
                    {
                        if (e.KeyCode == Key.KeyTriggerDown)
                        {
                            if (e.KeyDown)
                            {
                                // Stops any running RFID operation before the barcode engine
                                // starts; if the barcode module reports NOT_INITIALIZE, the user
                                // is notified and scanning is not started.
                                reader.rfid.StopOperation();

                                if (reader.barcode.state == BarcodeReader.STATE.NOT_INITIALIZE)
                                {
                                    Hub.Default.Publish(new NotifyMessage("Barcode module not available.", false, null, 7000));
                                    return;
                                }
                                barcodeScanning = true;
                                reader.barcode.Start();
                            }
                            else
                            {
                                reader.barcode.Stop();
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Connection loss marks the scanner offline and publishes both a disconnected notice and a
        /// reconnect request; a plain adapter disconnect, below, only requests reconnection.
        /// </summary>
        private void Adapter_DeviceConnectionLost(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
        {
            connected = false;
            Hub.Default.Publish(new ScannerDisconnectedMessage());
            Hub.Default.Publish(new ConnectBleDeviceMessage("CS108", advRecordHex, true));
        }
        private void Adapter_DeviceDisconnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            Hub.Default.Publish(new ConnectBleDeviceMessage("CS108", advRecordHex, true));
        }

        /// <summary>
        /// Only decode messages raise BarcodeScanned; other barcode message types are ignored.
        /// </summary>
        private void Barcode_OnCapturedNotify(object sender, BarcodeEventArgs e)
        {
            if (e.MessageType == CSLibrary.Barcode.Constants.MessageType.DECODE_DATA)
            {
                var scanValue = ((CSLibrary.Barcode.Structures.DecodeMessage)e.Message).pchMessage;
                BarcodeScanned?.Invoke(scanValue);
            }
        }

        private void Rfid_OnStateChanged(object sender, OnStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// A null TagFilter passes every read; any other value, including an empty string, keeps
        /// only reads whose EPC text equals it exactly. RSSI is truncated to an integer.
        /// </summary>
        private void Rfid_OnAsyncCallback(object sender, OnAsyncCallbackEventArgs e)
        {
            string tagId = e.info.epc.ToString();
            int rssi = (int)e.info.rssi;

            if (TagFilter == null || TagFilter == tagId)
            {
                lock (lockObj)
                {
                    tagDatas.Add(new ScannerTagRead(tagId, rssi));
                }
            }
        }

        /// <summary>
        /// Publishes the disconnected notice first, then removes the hub subscriptions and the
        /// reader and adapter handlers before closing the reader connection.
        /// </summary>
        public async Task Dispose()
        {
            Hub.Default.Publish(new ScannerDisconnectedMessage());

            Hub.Default.Unsubscribe<BleDeviceConnectedMessage>();
            Hub.Default.Unsubscribe<BleDeviceDisconnectedMessage>();

            App.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
            reader.rfid.OnAsyncCallback -= Rfid_OnAsyncCallback;
            reader.rfid.OnStateChanged -= Rfid_OnStateChanged;

            reader.barcode.OnCapturedNotify -= Barcode_OnCapturedNotify;
            reader.notification.OnKeyEvent -= Notification_OnKeyEvent;

            await reader.DisconnectAsync();
        }

        /// <summary>
        /// Waits one second and returns the same constant value on every call; it does not touch
        /// the reader.
        /// </summary>
        public async Task<string> Scan()
        {
            await Task.Delay(1000);

            return "240141434D4545000000000C";
        }

        /// <summary>
        /// Only stores the mode; it takes effect on the next trigger key event.
        /// </summary>
        public void SetMode(string mode)
        {
            scanMode = mode;
        }

        void StartRfid8()
        {
            SetRfidInventory();
        }

        /// <summary>
        /// Clears any tag selection left by TagFilter and applies the CONFIG inventory timings, Q
        /// parameters, session and profile at the current scaled power. It then starts a
        /// compact-mode ranging operation without extra memory banks.
        /// </summary>
        private void SetRfidInventory()
        {
            reader.rfid.CancelAllSelectCriteria();

            reader.rfid.Options.TagRanging.flags =  SelectFlags.NONE;
            reader.rfid.SetInventoryTimeDelay((uint)config.RFID_InventoryDelayTime);
            reader.rfid.SetInventoryCycleDelay(config.RFID_InventoryCycleDelayTime);
            reader.rfid.SetInventoryDuration(config.RFID_DWellTime);

            reader.rfid.SetPowerLevel((uint)PowerLevel);
            reader.rfid.SetDynamicQParms(config.RFID_DynamicQParms);
            reader.rfid.SetFixedQParms(config.RFID_FixedQParms);
            reader.rfid.SetOperationMode(config.RFID_OperationMode);
            reader.rfid.SetTagGroup(config.RFID_TagGroup);
            reader.rfid.SetCurrentSingulationAlgorithm(config.RFID_Algorithm);
            reader.rfid.SetCurrentLinkProfile(config.RFID_Profile);

            reader.rfid.Options.TagRanging.multibanks = 0;
            reader.rfid.Options.TagRanging.compactmode = true;

            reader.rfid.StartOperation(Operation.TAG_RANGING);
        }

        /// <summary>
        /// Follows the same steps as the trigger's barcode branch: stop RFID, check the barcode
        /// module, then start it.
        /// </summary>
        void StartBarcode8()
        {
            reader.rfid.StopOperation();

            if (reader.barcode.state == BarcodeReader.STATE.NOT_INITIALIZE)
            {
                Hub.Default.Publish(new NotifyMessage("Barcode module not available.", false, null, 7000));
                return;
            }
            barcodeScanning = true;
            reader.barcode.Start();
        }

        /// <summary>
        /// Default reader settings; SetRfidInventory reads the timing, Q, operation mode, tag
        /// group, algorithm and profile fields.
        /// </summary>
        public class CONFIG
        {
            public int RFID_Power = Settings.InventoryPowerLevel;
            public int BatteryLevelIndicatorFormat = 0x01;
            public uint RFID_Profile = 1;
            public MAINMENUSHORTCUT[] RFID_Shortcut = new MAINMENUSHORTCUT[6];

            public int RFID_InventoryDelayTime = 0;
            public uint RFID_InventoryCycleDelayTime = 0;
            public RadioOperationMode RFID_OperationMode = RadioOperationMode.CONTINUOUS;
            public uint RFID_DWellTime = 0;
            public uint RFID_TagPopulation = 30;
            /// <summary>
            /// Inventories all tags in session S1, targeting the A flag.
            /// </summary>
            public CSLibrary.Structures.TagGroup RFID_TagGroup = new CSLibrary.Structures.TagGroup(Selected.ALL, Session.S1, SessionTarget.A);
            public SingulationAlgorithm RFID_Algorithm = SingulationAlgorithm.DYNAMICQ;
            public bool RFID_InventoryAlertSound = true;

            /// <summary>
            /// Dynamic Q starts at 6 and may range from 0 to 15.
            /// </summary>
            public CSLibrary.Structures.DynamicQParms RFID_DynamicQParms =
                new CSLibrary.Structures.DynamicQParms()
                {
                    minQValue = 0,
                    startQValue = 6,
                    maxQValue = 15,
                    toggleTarget = 0,
                    thresholdMultiplier = 4,
                    retryCount = 0,
                };
            public CSLibrary.Structures.FixedQParms RFID_FixedQParms =
                new CSLibrary.Structures.FixedQParms()
                {
                    qValue = 6,
                    retryCount = 0,          // re-try for continuous inventory
                    toggleTarget = 0,
                    repeatUntilNoTags = 0,
                };
            public CSLibrary.Constants.RegionCode RFID_Region;
            public int RFID_FrequenceSwitch;
            public uint RFID_FixedChannel;

            public bool RFID_MBI_MultiBank1Enable = false;
            public bool RFID_MBI_MultiBank2Enable = false;

            public CSLibrary.Constants.MemoryBank RFID_MBI_MultiBank1 = CSLibrary.Constants.MemoryBank.TID;
            public UInt16 RFID_MBI_MultiBank1Offset = 0;
            public UInt16 RFID_MBI_MultiBank1Count = 2;
            public CSLibrary.Constants.MemoryBank RFID_MBI_MultiBank2 = CSLibrary.Constants.MemoryBank.USER;
            public UInt16 RFID_MBI_MultiBank2Offset = 0;
            public UInt16 RFID_MBI_MultiBank2Count = 2;
            public bool RFID_QOverride = false;

            public bool RFID_DBm = true;
            public bool RFID_SavetoFile = false;

            public bool RFID_SavetoCloud = true;
            public int RFID_CloudProtocol = 0;
            public string RFID_IPAddress = "";  // IP address
            public string readerID = "";

            public class MAINMENUSHORTCUT
            {
                public enum FUNCTION
                {
                    NONE = 0,
                    INVENTORY,
                    BARCODE,
                }

                public FUNCTION Function;
                public uint DurationMin;
                public uint DurationMax;
            };

            /// <summary>
            /// Fills all six shortcut slots: slot 0 maps press durations 0 to 500 to inventory,
            /// slot 1 maps 500 to 10000 to barcode, and the other four keep the NONE function with
            /// zero durations.
            /// </summary>
            public CONFIG()
            {
                {
                    MAINMENUSHORTCUT m;
                    for (int i = 0; i < RFID_Shortcut.Length; i++)
                    {
                        m = new MAINMENUSHORTCUT();

                        switch (i)
                        {
                            case 0:     // Short Pressed
                                m.Function = MAINMENUSHORTCUT.FUNCTION.INVENTORY;
                                m.DurationMin = 0;
                                m.DurationMax = 500;
                                break;
                            case 1:     // Long Pressed
                                m.Function = MAINMENUSHORTCUT.FUNCTION.BARCODE;
                                m.DurationMin = 500;
                                m.DurationMax = 10000;
                                break;
                            default:    // None
                                break;
                        }
                        RFID_Shortcut[i] = m;
                    }
                }
            }
        }
    }
}
