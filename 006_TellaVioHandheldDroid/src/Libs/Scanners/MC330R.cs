/*
 * Adapts a handheld that has both an RFID reader and a barcode scanner to IScanner, and runs one
 * or the other depending on scanMode. The constructor starts a 500 ms timer, registers for reader
 * appear and disappear callbacks, and asks EMDK for a manager, which later arrives in OnOpened and
 * sets up the barcode scanner. Connect calls ConfigureDevice; in RFID mode, a pool thread lists
 * the readers, connects to the first one and registers this object for its events. Trigger presses
 * reach EventStatusNotify, which starts or stops inventory or locating. EventReadNotify buffers
 * tags under lockObj, and each timer tick ProcessTags drains that buffer and raises RfidScanned.
 */
using TellaVio.Client;
using TellaVio.Handheld.Scanners;
using Com.Zebra.Rfid.Api3;
using Java.Lang;
using PubSub;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.Handheld.Droid.Libs.Scanners
{
    /// <summary>
    /// Besides IScanner, this object is the SDK listener for reader appearance, RFID read and
    /// status events, and EMDK open and close, so the SDK calls straight into its methods on its
    /// own threads.
    /// </summary>
    public class MC330R :  Java.Lang.Object, IScanner,Readers.IRFIDReaderEventHandler,IRfidEventsListener, EMDKManager.IEMDKListener
    {
        
     

        public string ScannerInitErrors { get; set; } = "";
        public RFIDReader rfidReader;
        Readers readers;
        public IList<ReaderDevice> ReadersList = new List<ReaderDevice>();
        ReaderDevice readerDevice;
        EMDKManager emdkManager;
        BarcodeManager barcodeManager;
        Scanner scanner;
        bool scanning = false;
        internal delegate void ReaderAppearanceHandler(bool appeared);
        internal delegate void StatusHandler(Events.StatusEventData statusEvent);
        internal delegate void TriggerHandler(bool pressed);
        internal delegate void TagReadHandler(TagData[] tags);
        internal delegate void ConnectionHandler(bool connected);
        
        System.Threading.Timer timer;
        /// <summary>
        /// Tag buffer filled by EventReadNotify on SDK threads and drained by ProcessTags on timer
        /// threads; every access must hold lockObj.
        /// </summary>
        private List<TagData> tagDatas = new List<TagData>();
        private object lockObj = new object();
        /// <summary>
        /// Read once from settings at construction and replaced by SetMode; only "RFID" and
        /// "Barcode" are acted on anywhere in this class.
        /// </summary>
        string scanMode = TellaVio.Handheld.Libs.Settings.ScanMode;
        /// <summary>
        /// Stored as the setting times three, e.g. a setting of 10 gives 30, which the
        /// configuration code turns into TransmitPowerIndex 29.
        /// </summary>
        int powerLevel = TellaVio.Handheld.Libs.Settings.InventoryPowerLevel * 3;
        string tagFilter;

        public MC330R()
        {
            try
            {
                // First tick after 500 ms, then every 500 ms, so RfidScanned fires at most about
                // twice a second with all tags gathered since the previous tick.
                timer = new System.Threading.Timer(ProcessTags, null, 500, 500);
                // Registers this instance so the SDK calls RFIDReaderAppeared and
                // RFIDReaderDisappeared; Dispose undoes it with Readers.Deattach.
                Readers.Attach(this);
                // The manager is not returned here; EMDK hands it over later through OnOpened, and
                // the status code only reports whether the request was accepted.
                var result = EMDKManager.GetEMDKManager(Android.App.Application.Context, this);
                if (result.StatusCode != EMDKResults.STATUS_CODE.Success)
                {
                    var msg = "Got error initializing barcode scanner:" + result.ExtendedStatusMessage;
                    // Errors accumulate as newline-separated lines, and any exception in the
                    // constructor is swallowed, so callers must check ScannerHasInitErrors instead
                    // of relying on a throw.
                    ScannerHasInitErrors = true;
                    ScannerInitErrors += msg + System.Environment.NewLine;
                }

            }
            catch (System.Exception ex) { }
        }
        /// <summary>
        /// When non-null, a trigger press runs tag locating with this value as the pattern instead
        /// of a plain inventory; set it back to null to return to inventory.
        /// </summary>
        public string TagFilter
        {
            get
            {
                return tagFilter;
            }
            set
            {
                tagFilter = value;
            }
        }

        public int PowerLevel
        {
            get
            {
                return powerLevel;
            }
            set
            {
                // While no reader is connected the new value is dropped and the previous
                // powerLevel stays.
                if (!IsConnected)
                {
                    return;
                }
                // Same times-three scaling as the field initializer; the reader only picks it up
                // on the next SetRfidPowerLevel, which runs on each trigger press.
                powerLevel = value * 3;
            }
        }

        public bool IsConnected
        {
            get
            {
                // Any exception from the SDK while querying the connection is treated as not
                // connected.
                bool result = false;
                try
                {
                    result = rfidReader != null && rfidReader.IsConnected;
                }
                catch (System.Exception ex) { }
                return result;
            }
        }

        public bool SupportsRfid => true;
        public bool HasPhysicalTrigger => true;
        /// <summary>
        /// Always reads 0 and its setter discards the value, so InitRfidReader always connects to
        /// the first reader in ReadersList.
        /// </summary>
        private int LastConnectedReaderIndex
        {
            get
            {
                var index = 0;
                return index;
            }
            set
            {
            }
        }

        /// <summary>
        /// The beeper is reported only in barcode mode.
        /// </summary>
        public bool HasBeeper => scanMode == "Barcode";

        public bool ScannerHasInitErrors { get; set; }

        public string DeviceID
        {
            get
            {
                var intfcs = NetworkInterface.GetAllNetworkInterfaces().OrderBy(intf => intf.NetworkInterfaceType)
                              .Where(intf =>intf.NetworkInterfaceType== NetworkInterfaceType.Wireless80211).ToList();
                List<string> macs = new List<string>();
                for (int i = 0; i < intfcs.Count; i++)
                {
                    var intf = intfcs[i];
                    var physicalAddress = intf.GetPhysicalAddress();
                    string macaddr = string.Join("", physicalAddress.GetAddressBytes()
                          .Select(b => b.ToString("X2")).ToArray());
                    macs.Add(macaddr);
                }
                macs = macs.OrderBy(p => p).ToList();
                var mac0 = macs.Count == 0 ? null : macs[0];

                // The returned ID comes from the first Wireless80211 interface after ordering by
                // type, so at least one wireless interface must exist for this to yield a value.
                var selectedintf = NetworkInterface.GetAllNetworkInterfaces().OrderBy(intf => intf.NetworkInterfaceType)
                           .FirstOrDefault(intf => intf.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);

                var addr = selectedintf.GetPhysicalAddress();
                // Each address byte becomes two uppercase hex digits with no separator, e.g. bytes
                // 0x0A, 0x1B, 0xFF give "0A1BFF".
                var physicalAddress2 = string.Join("", addr.GetAddressBytes()
                      .Select(b => b.ToString("X2")).ToArray());

                return physicalAddress2;
            }
        }

        public event BarcodeScannedHandler BarcodeScanned;
        public event RfidScannedHandler RfidScanned;
        public event ReaderConnectedHandler ReaderConnected;
        internal event StatusHandler StatusEvent;
        internal event ConnectionHandler ReaderConnectionEvent;

        public void RFIDReaderAppeared(ReaderDevice readerDevice)
        {
            // Keeps ReadersList in step as the SDK reports readers; GetAvailableReaders replaces
            // the whole list, so these incremental changes last only until the next call.
            ReadersList.Add(readerDevice);

        }

        public void RFIDReaderDisappeared(ReaderDevice readerDevice)
        {
            ReadersList.Remove(readerDevice);
        }
        /// <summary>
        /// Runs on each timer tick and turns buffered TagData into ScannerTagRead values for
        /// subscribers.
        /// </summary>
        private void ProcessTags(object state)
        {
            List<TagData> _tagDatas = new List<TagData>();
            // Copies and clears under the lock so SDK read callbacks are blocked only for the
            // swap, not while events are built and raised.
            lock (lockObj)
            {
                _tagDatas.AddRange(this.tagDatas);
                tagDatas.Clear();
            }
            if (_tagDatas==null||_tagDatas.Count==0)
            {
                return;
            }
            var tags = new ScannerTagRead[_tagDatas.Count];
            for (int i = 0; i < _tagDatas.Count; i++)
            {
                // Inventory reads carry the tag ID and peak RSSI; reads with location info report
                // TagFilter as the ID and the relative distance in place of RSSI.
                if(_tagDatas[i].LocationInfo==null)
                {
                    tags[i] = new ScannerTagRead(_tagDatas[i].TagID, _tagDatas[i].PeakRSSI, false);
                }
                else
                {
                    var rel = _tagDatas[i].LocationInfo.RelativeDistance;
                    tags[i] = new ScannerTagRead(TagFilter, rel, false);

                }
            }
            // Subscribers run on a pool thread, so a slow handler does not hold up the timer
            // callback, and the array they get is never touched again here.
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                    {
                        RfidScanned?.Invoke(tags);
                    });


        }
        public void EventReadNotify(RfidReadEvents readEvent)
        {
            lock (lockObj)
            {
                // Read events arrive without tag data (SetAttachTagDataWithReadEvent(false) in
                // ConfigureRfidReader), so tags are pulled from the reader in batches of up to
                // 250.
                var tags = rfidReader.Actions.GetReadTags(250);
                // A null result means nothing new was queued, and the buffer is left unchanged.
                if (tags == null)
                {
                    return;
                }
                tagDatas.AddRange(tags);
            }
        }

      
        /// <summary>
        /// Receives every status event enabled in ConfigureRfidReader and routes it by type:
        /// trigger events drive scanning, inventory and summary events are forwarded, and
        /// disconnection is announced.
        /// </summary>
        public void EventStatusNotify(RfidStatusEvents rfidStatusEvents)
        {
            Console.WriteLine("Status Notification: " + rfidStatusEvents.StatusEventData.StatusEventType);
            if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.HandheldTriggerEvent)
            {
                if (rfidStatusEvents.StatusEventData.HandheldTriggerEventData.HandheldEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed)
                {
                    // In barcode mode RFID trigger events are ignored, because the barcode scanner
                    // arms its own reads through BarcodeScanner_Status.
                    if (scanMode == "Barcode")
                    {
                        return;
                    }
                    // The scanning flag drops repeated press events until a release arrives, so
                    // one operation at a time is started.
                    if (scanning)
                    {
                        return;
                    }
                    scanning = true;
                    // Power and antenna settings are reapplied on every press, so PowerLevel
                    // changes made since the last press take effect now.
                    SetRfidPowerLevel();
                    if (TagFilter != null)
                    {
                        Locate(true, TagFilter, null);
                        return;
                    }
                    PerformInventory();
                }
                if (rfidStatusEvents.StatusEventData.HandheldTriggerEventData.HandheldEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerReleased)
                {
                    // Cleared before the mode checks, so a release always re-arms the next press,
                    // even in barcode mode.
                    scanning = false;
                    if (scanMode == "Barcode")
                    {
                        return;
                    }
                    if (TagFilter != null)
                    {
                        Locate(false, TagFilter, null);
                        return;
                    }
                    StopInventory();
                }
            }
            if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.InventoryStartEvent)
            {
                // Status subscribers are invoked on a pool thread, away from the SDK callback
                // thread.
                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    StatusEvent?.Invoke(rfidStatusEvents.StatusEventData);
                });
                return;
            }
            if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.InventoryStopEvent)
            {
                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    StatusEvent?.Invoke(rfidStatusEvents.StatusEventData);
                });
                return;
            }
            if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.OperationEndSummaryEvent)
            {
                int rounds = rfidStatusEvents.StatusEventData.OperationEndSummaryData.TotalRounds;
                int totalTags = rfidStatusEvents.StatusEventData.OperationEndSummaryData.TotalTags;
                // The summary reports microseconds; dividing by 1000 gives milliseconds, e.g.
                // 2,500,000 µs logs as 2500.
                long totalTime = rfidStatusEvents.StatusEventData.OperationEndSummaryData.TotalTimeuS / 1000;
                Console.WriteLine("Summary: Rounds: " + rounds + " Tags: " + totalTags + " Time: " + totalTime);
                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                {
                    StatusEvent?.Invoke(rfidStatusEvents.StatusEventData);
                });

                return;
            }
            if (rfidStatusEvents.StatusEventData.StatusEventType == STATUS_EVENT_TYPE.DisconnectionEvent)
            {
                // This event is raised synchronously on the SDK thread, and the user also gets a
                // hub notification.
                ReaderConnectionEvent?.Invoke(false);
                Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got MC330R Reader Disconnected", true, null, 7000));
            }

        }

        /// <summary>
        /// Starts or stops locating for one tag; tagMask is passed straight to the SDK, and the
        /// trigger handler always passes null.
        /// </summary>
        internal void Locate(bool start, string tagPattern, string tagMask)
        {
            try
            {

                if (start)
                {

                    // Starts locating with given tag pattern and mask.
                    rfidReader.Actions.TagLocationing.Perform(tagPattern, tagMask, null);
                }
                else
                {
                    rfidReader.Actions.TagLocationing.Stop();
                }

            }
            catch (InvalidUsageException e)
            {
                // Usage errors are only printed; operation failures are also shown to the user
                // through the hub.
                e.PrintStackTrace();
            }
            catch (OperationFailureException e)
            {
                e.PrintStackTrace();
                Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Locate Exception:" + e.Message, true, null, 7000));
            }

        }
       
        /// <summary>
        /// Returns true once the reader accepts the start request; returns false after either SDK
        /// exception, and only operation failures reach the user with the vendor message.
        /// </summary>
        internal bool PerformInventory()
        {       try
            {
                rfidReader.Actions.Inventory.Perform();

                return true;
            }
            catch (InvalidUsageException e)
            {
                e.PrintStackTrace();
            }
            catch (OperationFailureException e)
            {
                e.PrintStackTrace();
                var vendmsg = e.VendorMessage;
                Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("PerformInventory Exception:" + vendmsg + System.Environment.NewLine + e.Message, true, null, 7000));

            }
            return false;
        }
        internal void StopInventory()
        {
            try
            {
                // Stops the inventory started by PerformInventory; errors are handled the same way
                // as in PerformInventory.
                rfidReader.Actions.Inventory.Stop();
            }
            catch (InvalidUsageException e)
            {
                e.PrintStackTrace();
            }
            catch (OperationFailureException e)
            {
                e.PrintStackTrace();
                Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("PerformInventory Exception:" + e.Message, true, null, 7000));
            }

        }
       

        /// <summary>
        /// Has no awaits, so it runs synchronously, and ReaderConnected fires right after
        /// ConfigureDevice even though in RFID mode the reader connection is still only queued on a
        /// pool thread.
        /// </summary>
        public async Task Connect()
        {
            ConfigureDevice();
            ReaderConnected?.Invoke(DeviceID);
        }
        /// <summary>
        /// Tears down the other device before initialising the chosen one; a mode other than "RFID"
        /// or "Barcode" leaves both untouched.
        /// </summary>
        private void ConfigureDevice()
        {
            if (scanMode == "RFID")
            {
                DeinitBarcodeScanner();
                InitRfidReader();
                return;
            }
            if (scanMode == "Barcode")
            {
                DeInitRfidReader();
                InitBarcodeScanner();
                return;
            }
        }
        private void InitRfidReader()
        {
            // Listing and connecting run off the caller's thread; ConnectRfidReader then queues a
            // second pool item for the actual connect.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                GetAvailableReaders();
                ConnectRfidReader(LastConnectedReaderIndex);
            });
           
        }
        /// <summary>
        /// Disconnects and drops the reader so IsConnected reports false; the Readers transport
        /// object stays alive for reuse.
        /// </summary>
        private void DeInitRfidReader()
        {
            if (rfidReader != null)
            {
                rfidReader.Disconnect();
                rfidReader = null;
            }

        }

        /// <summary>
        /// Rebuilds ReadersList from the SDK, trying the serial service transport first and
        /// switching to Bluetooth when that fails, then patches in the connected reader.
        /// </summary>
        public IList<ReaderDevice> GetAvailableReaders()
        {
            var retry = false;
            // The old list is cleared first, so if this call fails, callers see an empty list and
            // not stale entries.
            ReadersList.Clear();
            try
            {
                if (readers == null)
                {
                    readers = new Readers(Android.App.Application.Context, ENUM_TRANSPORT.ServiceSerial);
                }
                ReadersList = readers.AvailableRFIDReaderList;
            }
            catch (System.Exception ex)
            {
                // Any failure with the serial transport disposes it, so the Bluetooth transport
                // below is created fresh; an exception from that constructor is not caught here.
                retry = true;
                readers?.Dispose();
                readers = null;
            }
            if (retry)
            {
                if (readers == null)
                {
                    readers = new Readers(Android.App.Application.Context, ENUM_TRANSPORT.Bluetooth);
                }
            }
            ReadersList = readers.AvailableRFIDReaderList;

            //cannot get boarding reader device when connected						
            if (IsConnected)
            {
                //find connected reader in list, get the updated one
                var index = 0;
                // The connected reader is not listed by the SDK, so its slot is overwritten with
                // the cached readerDevice. If no host name matches, the list is left as it is.
                for (; index < ReadersList.Count; index++)
                {
                    // Matches by host name, the only identity compared between the fresh list and
                    // the live reader.
                    if (ReadersList[index].RFIDReader.HostName.Equals(rfidReader.HostName))
                        break;
                }
                if (index < ReadersList.Count)
                    ReadersList[index] = readerDevice;
            }
            return ReadersList;
        }

        

        public void ConnectRfidReader(int index)
        {
            Console.WriteLine("ConnectReader" + index);
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {
                ConnectRfidReaderSync(index);
            });
        }
        /// <summary>
        /// Synchronized locks on this instance, so connecting, ConfigureRfidReader and
        /// SetRfidPowerLevel never run at the same time, even from several pool threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ConnectRfidReaderSync(int index)
        {
            try
            {
                // An already connected reader returns early, so events and antenna settings are
                // not registered a second time.
                if (rfidReader != null && rfidReader.IsConnected)
                {
                    return;
                }
                Console.WriteLine("Available readers " + ReadersList.Count);
                // With no readers listed nothing is connected, and ConfigureRfidReader below does
                // nothing because rfidReader is still null or disconnected; index must lie within
                // ReadersList.
                if (ReadersList.Count > 0)
                {
                    if (rfidReader == null || !rfidReader.IsConnected)
                    {
                        // readerDevice is cached so GetAvailableReaders can put it back into the
                        // list while it is connected.
                        readerDevice = ReadersList[index];
                        rfidReader = readerDevice.RFIDReader;
                        rfidReader.Connect();
                        Console.WriteLine("Connected " + rfidReader.HostName);
                        LastConnectedReaderIndex = index;
                    }
                }
                ConfigureRfidReader();
            }
            catch (InvalidUsageException ex)
            {
                Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got MC330R Connect Exception " + ex.Message, true, null, 7000));
            }
            catch (OperationFailureException ex)
            {
                Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got MC330R Connect Exception " + ex.Message, true, null, 7000));
            }
        }
        /// <summary>
        /// Registers this object as the event listener, enables trigger, read, inventory, summary
        /// and disconnect events, and pushes antenna, singulation and tag storage settings in one
        /// SetDefaultConfigurations call.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ConfigureRfidReader()
        {
            if (rfidReader != null && rfidReader.IsConnected)
            {
                try
                {
                    rfidReader.Events.AddEventsListener(this);
                    // HHT trigger events
                    rfidReader.Events.SetHandheldEvent(true);
                    // tag event with tag data
                    rfidReader.Events.SetTagReadEvent(true);
                    // Read events carry no tag data; EventReadNotify fetches tags itself with
                    // GetReadTags.
                    rfidReader.Events.SetAttachTagDataWithReadEvent(false);
                    // inventory start & stop events
                    rfidReader.Events.SetInventoryStartEvent(true);
                    rfidReader.Events.SetInventoryStopEvent(true);
                    // Inventory end summary events
                    rfidReader.Events.SetOperationEndSummaryEvent(true);
                    rfidReader.Events.SetReaderDisconnectEvent(true);
                    /// Set trigger mode as rfid so scanner beam will not come
                    rfidReader.Config.SetTriggerMode(ENUM_TRIGGER_MODE.RfidMode, false);
                    // Set Rapid Reads
                    var antennaRfConfig = rfidReader.Config.Antennas.GetAntennaRfConfig(1);
                    // Antenna 1 uses RF mode table entry 0, and power index is the scaled
                    // PowerLevel minus one, e.g. 30 gives 29.
                    antennaRfConfig.SetrfModeTableIndex(0);
                    antennaRfConfig.TransmitPowerIndex = PowerLevel - 1;

                    Antennas.SingulationControl s1_singulationControl = rfidReader.Config.Antennas.GetSingulationControl(1);
                    // Session S0 with state A and no state-aware action, so tags keep answering in
                    // every round rather than going quiet after one read.
                    s1_singulationControl.Session = SESSION.SessionS0;
                    s1_singulationControl.Action.InventoryState = INVENTORY_STATE.InventoryStateA;
                    s1_singulationControl.Action.SetPerformStateAwareSingulationAction(false);

                    TagStorageSettings tagStorageSettings = rfidReader.Config.TagStorageSettings;
                    // Each stored read carries peak RSSI, which ProcessTags forwards, and the seen
                    // count.
                    TAG_FIELD[] tagFields = { TAG_FIELD.PeakRssi, TAG_FIELD.TagSeenCount };

                    tagStorageSettings.SetTagFields(tagFields);

                    rfidReader.Config.SetDefaultConfigurations(antennaRfConfig, s1_singulationControl, tagStorageSettings, true, true, null);
                    // Batch mode and dynamic power optimisation are turned off only when the model
                    // name contains RFD8500; other models keep their defaults.
                    if (rfidReader.ReaderCapabilities.ModelName.Contains("RFD8500"))
                    {
                        // Disable Batch mode - reads all tags in single API call
                        // in batch mode no tag data provided by api, so app perform getReadtags 
                        rfidReader.Config.SetBatchMode(BATCH_MODE.Disable);
                        // added to enable rapid read
                        rfidReader.Config.DPOState = DYNAMIC_POWER_OPTIMIZATION.Disable;
                    }
                }
                catch (InvalidUsageException e)
                {
                    e.PrintStackTrace();
                    Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got MC330R Configure Reader Exception 1:" + e.Message, true, null, 7000));
                }
                catch (OperationFailureException e)
                {
                    e.PrintStackTrace();
                    Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got MC330R Configure Reader Exception 2:" + e.Message, true, null, 7000));
                }
            }
        }
        /// <summary>
        /// Reapplies the antenna, singulation and tag storage part of ConfigureRfidReader without
        /// touching event registration; it runs under the same instance lock and only while a
        /// reader is connected.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]

        public void SetRfidPowerLevel()
        {
            if (rfidReader != null && rfidReader.IsConnected)
            {
                try
                {
                    rfidReader.Config.SetTriggerMode(ENUM_TRIGGER_MODE.RfidMode, false);
                    // Set Rapid Reads
                    var antennaRfConfig = rfidReader.Config.Antennas.GetAntennaRfConfig(1);
                    antennaRfConfig.SetrfModeTableIndex(0);
                    antennaRfConfig.TransmitPowerIndex = PowerLevel - 1;

                    Antennas.SingulationControl s1_singulationControl = rfidReader.Config.Antennas.GetSingulationControl(1);
                    s1_singulationControl.Session = SESSION.SessionS0;
                    s1_singulationControl.Action.InventoryState = INVENTORY_STATE.InventoryStateA;
                    s1_singulationControl.Action.SetPerformStateAwareSingulationAction(false);

                    TagStorageSettings tagStorageSettings = rfidReader.Config.TagStorageSettings;
                    TAG_FIELD[] tagFields = { TAG_FIELD.PeakRssi, TAG_FIELD.TagSeenCount };

                    tagStorageSettings.SetTagFields(tagFields);

                    rfidReader.Config.SetDefaultConfigurations(antennaRfConfig, s1_singulationControl, tagStorageSettings, true, true, null);

                }
                catch (InvalidUsageException e)
                {
                    e.PrintStackTrace();
                    Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got MC330R Configure Reader Exception 1:" + e.Message, true, null, 7000));
                }
                catch (OperationFailureException e)
                {
                    e.PrintStackTrace();
                    Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got MC330R Configure Reader Exception 2:" + e.Message, true, null, 7000));
                }
            }
        }
        /// <summary>
        /// Disconnects and announces the disconnection, then detaches from reader notifications and
        /// disposes the transport; only usage errors from Disconnect are caught, and the EMDK
        /// barcode resources are left for OnClosed.
        /// </summary>
        public async Task Dispose()
        {
            try
            {
                if (rfidReader != null)
                {
                    rfidReader.Disconnect();
                    ReaderConnectionEvent?.Invoke(false);
                }
            }
            catch (InvalidUsageException ex)
            {
                ex.PrintStackTrace();
                Console.WriteLine(ex.Info);
            }
            Readers.Deattach(this);
            if (readers != null)
            {
                readers.Dispose();
                readers = null;
            }


        }

       

        public Task<string> Scan()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Switching modes at runtime reruns ConfigureDevice, which tears down the other device
        /// first.
        /// </summary>
        public void SetMode(string mode)
        {
            scanMode = mode;
            ConfigureDevice();
        }

        /// <summary>
        /// EMDK callback when the manager closes: releases it and drops the barcode references so
        /// InitBarcodeScanner cannot use stale objects.
        /// </summary>
        public void OnClosed()
        {
            if (emdkManager != null)
            {
                emdkManager.Release();
                emdkManager = null;
                barcodeManager = null;
                scanner = null;
            }
        }

        /// <summary>
        /// Stores the manager EMDK delivers asynchronously and brings up the barcode scanner
        /// whatever the current scan mode is.
        /// </summary>
        public void OnOpened(EMDKManager emdkManager)
        {
            this.emdkManager = emdkManager;
            InitBarcodeScanner();
        }
        /// <summary>
        /// Unsubscribes before disabling so no read arrives during teardown; ScannerException is
        /// ignored, and the barcode feature is released only if a BarcodeManager was obtained.
        /// </summary>
        private void DeinitBarcodeScanner()
        {
            if (emdkManager != null)
            {
                if (scanner != null)
                {
                    try
                    {
                        scanner.Data -= BarcodeScanner_Data;
                        scanner.Status -= BarcodeScanner_Status;
                        scanner.Disable();
                    }
                    catch (ScannerException ex)
                    {
                    }
                }
                if (barcodeManager != null)
                {
                    this.emdkManager.Release(EMDKManager.FEATURE_TYPE.Barcode);
                }
                // Clearing both references lets a later InitBarcodeScanner pass its barcodeManager
                // == null guard and set everything up again.
                barcodeManager = null;
                scanner = null;
            }
        }
        private void InitBarcodeScanner()
        {
            if (emdkManager != null)
            {
                // An existing BarcodeManager makes the call a no-op, so repeated ConfigureDevice
                // calls do not subscribe the handlers twice.
                if (barcodeManager == null)
                {
                    try
                    {
                        barcodeManager = (BarcodeManager)emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);

                        scanner = barcodeManager.GetDevice(BarcodeManager.DeviceIdentifier.Default);
                        if (scanner != null)
                        {
                             scanner.Data += BarcodeScanner_Data;

                            scanner.Status += BarcodeScanner_Status;
                            // Handlers are attached before Enable so no data or status event is
                            // missed.
                            scanner.Enable();

                                if (scanner.IsReadPending)
                                {
                                    // Any read left pending is cancelled right after enabling.
                                    scanner.CancelRead();
                                }
                        }
                        else
                        {
                            Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Failed to enable scanner.\n", true, null, 7000));
                        }
                    }
                    catch (ScannerException e)
                    {
                        Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got Scanner Exception:" + e.Message, true, null, 7000));
                    }
                    catch (System.Exception e)
                    {
                        Hub.Default.Publish(new TellaVio.Handheld.Libs.Messages.NotifyMessage("Got Scanner Exception:" + e.Message, true, null, 7000));
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the scanner armed: each time it reports Idle, a new read is submitted if it is
        /// enabled and none is pending, so the hardware trigger works again after every scan.
        /// </summary>
        void BarcodeScanner_Status(object sender, Scanner.StatusEventArgs e)
        {
            var statusString = "";
            StatusData statusData = e.P0;
            StatusData.ScannerStates state = statusData.State;
            if (state == StatusData.ScannerStates.Idle)
            {
                statusString = "Scanner is idle and ready to submit read.";
                try
                {
                    if (scanner.IsEnabled && !scanner.IsReadPending)
                    {
                        scanner.Read();
                    }
                }
                catch (ScannerException exception)
                {
                    statusString = exception.Message;
                }
            }
            if (state == StatusData.ScannerStates.Waiting)
            {
                statusString = "Waiting for Trigger Press to scan";
            }
            if (state == StatusData.ScannerStates.Scanning)
            {
                statusString = "Scanning in progress...";
            }
            if (state == StatusData.ScannerStates.Disabled)
            {
                statusString = "Scanner disabled";
            }
            if (state == StatusData.ScannerStates.Error)
            {
                statusString = "Error occurred during scanning";
            }
        }
        /// <summary>
        /// Each decoded item in a successful result raises BarcodeScanned with its text; null or
        /// failed collections are dropped silently.
        /// </summary>
        void BarcodeScanner_Data(object sender, Scanner.DataEventArgs e)
        {
            ScanDataCollection scanDataCollection = e.P0;
            if ((scanDataCollection != null) && (scanDataCollection.Result == ScannerResults.Success))
            {
                IList<ScanDataCollection.ScanData> scanData = scanDataCollection.GetScanData();
                foreach (ScanDataCollection.ScanData data in scanData)
                {
                    BarcodeScanned?.Invoke(data.Data);
                }
            }

        }
    }
}
