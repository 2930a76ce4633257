/*
 * Drives a NUR RFID reader with a barcode accessory and reports its reads through IScanner events.
 * The constructor starts a 500 ms timer and device discovery; the first reader discovered is
 * connected, and its trigger, barcode, inventory-stream and locate events are hooked. Inventory
 * and locate events append EpcRssi entries to tagDatas under lockObj, and the timer drains that
 * list and raises RfidScanned on the thread pool. Unless TagFilter is set, trigger presses start
 * or stop an RFID or barcode scan according to scanMode, and setting TagFilter starts or stops
 * locating that tag. A dropped connection is retried after one second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.Handheld.Libs;
using NurApiDotNet;
using NordicID.NurApi.Support;
using Android.Content;

namespace TellaVio.Handheld.Scanners
{
    public class NordicScanner : IScanner
    {        
        private NurApiDotNet.NurApi.IrInformation inventorySettings = new NurApi.IrInformation();
        /// <summary>
        /// Guards tagDatas, which reader event threads fill and the timer callback empties.
        /// </summary>
        private object lockObj = new object();
        private bool scanning = false;
        private System.Threading.Timer timer;
        public int PowerLevel { get; set; } = 100;
        /// <summary>
        /// Copied from Settings when the scanner is built and changed later by SetMode. Only the
        /// exact value "Barcode" selects barcode scanning; any other value means RFID.
        /// </summary>
        private string scanMode = Settings.ScanMode;    // default
        /// <summary>
        /// Set by discovery and reused by every reconnect attempt.
        /// </summary>
        private Uri internalReaderUri;
        /// <summary>
        /// Reads collected since the last timer tick; each inventory or locate event appends, and
        /// ProcessTags takes everything out.
        /// </summary>
        private List<EpcRssi> tagDatas = new List<EpcRssi>();
        /// <summary>
        /// Null until OnDeviceDiscovered creates it; IsConnected checks for that.
        /// </summary>
        private NurApi Nur {get;set;}
        private readonly Context context;
        private LocateTag locateTag;
        /// <summary>
        /// Lets StopBarcodeScan cancel only a barcode read that StartBarcodeScan began.
        /// </summary>
        private bool isBarcoding;
        private string tagFilter;

        public string ScannerInitErrors { get; set; } = "";

        /// <summary>
        /// One read waiting to be delivered. RssiIsStrength marks entries from the locate event,
        /// whose number is that event's pros value rather than an inventory RSSI.
        /// </summary>
        private class EpcRssi
        {
            public EpcRssi(string epc, int rssi, bool rssiIsStrength = false)
            {
                Epc = epc;
                Rssi = rssi;
                RssiIsStrength = rssiIsStrength;
            }
            public string Epc { get; }
            public int Rssi{ get; }
            public bool RssiIsStrength {  get; }
        }
        /// <summary>
        /// Setup errors are appended to ScannerInitErrors, and ScannerHasInitErrors is set, instead
        /// of being thrown. Once created, the timer fires every 500 ms starting after 500 ms.
        /// </summary>
        public NordicScanner(Context context)
        {            
            try
            {
                NurApiDotNet.Android.Platform.Init(Nur, context);

                //tag processor that runs every so often
                timer = new System.Threading.Timer(ProcessTags, null, 500, 500);

                NurDeviceDiscovery.Start(OnDeviceDiscovered);
            }
            catch (Exception ex)
            {
                var scannerError = string.Format("Got exception on Nordic Init:{0}", ex.ToString());
                ScannerHasInitErrors = true;
                ScannerInitErrors = ScannerInitErrors + scannerError + Environment.NewLine;
            }

            this.context = context;
        }

        /// <summary>
        /// Discovery stops on the first callback, so only the first reader found is used. LocateTag
        /// is built on the same NurApi instance, so locate results come from this reader.
        /// </summary>
        private void OnDeviceDiscovered(object sender, NurDeviceDiscoveryEventArgs args)
        {
            try
            {
                NurDeviceDiscovery.Stop(OnDeviceDiscovered);
                internalReaderUri = args.Uri;
                Nur = new NurApiDotNet.NurApi();
                Nur.ConnectionStatusEvent += MNurApi_TransportStatusEvent;
                Nur.Connect(internalReaderUri);
                // subscribe to IOchange event to detect trigger button presses


                Nur.IOChangeEvent += Nur_IOChangeEvent;
                

                // Get notification when barcode scanning is complete
                Nur.OnAccBarcodeResult += Nur_OnAccBarcodeResult;

                Nur.InventoryStreamEvent += Nur_InventoryStreamEvent;

                locateTag = new LocateTag(Nur);
                locateTag.OnLocateTag += LocateTag_OnLocateTag;
            }
            catch (Exception ex)
            {
                var scannerError = string.Format("Got exception on Nordic Init[1]:{0}", ex.ToString());
                ScannerHasInitErrors = true;
                ScannerInitErrors = ScannerInitErrors + scannerError + Environment.NewLine;
            }
        }

        /// <summary>
        /// Locks the reader's tag storage while reading it. Updated and added tags each become
        /// separate EpcRssi entries, so one tag can appear several times in a delivered batch, once
        /// for each event that reports it.
        /// </summary>
        private void Nur_InventoryStreamEvent(object sender, NurApi.InventoryStreamEventArgs e)
        {
            NurApi.TagStorage storage = Nur.GetTagStorage();
            try
            {
                lock (storage)
                {
                    Dictionary<byte[], NurApi.Tag> added = storage.GetAddedTags();
                    Dictionary<byte[], NurApi.Tag> updated = storage.GetUpdatedTags();
                    

                    // iterate updated tags
                    foreach (var keyPair in updated)
                    {
                        string epc = keyPair.Value.GetEpcString();
                        var tagData = new EpcRssi(epc, keyPair.Value.rssi);
                        
                        lock (lockObj)
                        {
                            tagDatas.Add(tagData);
                        }
                    }

                    // add new tags
                    foreach (var keyPair in added)
                    {
                        string epc = keyPair.Value.GetEpcString();
                        var tagData = new EpcRssi(epc, keyPair.Value.rssi);
                        
                        lock (lockObj)
                        {
                            tagDatas.Add(tagData);
                        }

                    }

                    // clear tags
                    added.Clear();
                    updated.Clear();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// After ordering interfaces by type, picks the first one that is up and is Ethernet or
        /// Wi-Fi, and returns its MAC address as uppercase hex with no separators; bytes 10 and 27
        /// give "0A1B".
        /// </summary>
        public string DeviceID
        {
            get
            {                
                var cardInterface = NetworkInterface.GetAllNetworkInterfaces().OrderBy(intf => intf.NetworkInterfaceType).FirstOrDefault(intf => intf.OperationalStatus == OperationalStatus.Up && (intf.NetworkInterfaceType == NetworkInterfaceType.Ethernet || intf.NetworkInterfaceType == NetworkInterfaceType.Wireless80211));
                var physicalAddress = cardInterface.GetPhysicalAddress();

                var macAddress = String.Join("", physicalAddress.GetAddressBytes().Select(ma => ma.ToString("X2")).ToArray());

                return macAddress;                
            }
        }

        /// <summary>
        /// TagFilter is used as the EPC because locating follows only the filtered tag.
        /// </summary>
        void LocateTag_OnLocateTag(object sender, NordicID.NurApi.Support.LocateTagEventArgs e)
        {
            var tagData = new EpcRssi(TagFilter, e.pros, true);
            lock (lockObj)
            {
                tagDatas.Add(tagData);
            }
        }

        /// <summary>
        /// Only reads with status OK are passed on; other statuses raise nothing.
        /// </summary>
        private void Nur_OnAccBarcodeResult(object sender, AccBarcodeResult e)
        {
            if (e.status == NurApi.BarcodeReadStatus.BCSTATUS_OK)
            {
                
                try
                {
                    BarcodeScanned?.Invoke(e.Barcode);
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// A dir of 0 stops the current scan and any other value starts one. scanMode is read at
        /// each edge, so a SetMode call between press and release makes the release stop the other
        /// kind of scan.
        /// </summary>
        private void Nur_IOChangeEvent(object sender, NurApi.IOChangeEventArgs e)
        {
            // check if trig was pressed
            NurApi.AccessorySensorSource source = (NurApi.AccessorySensorSource)e.data.source;
            try
            {
                if (source == NurApi.AccessorySensorSource.TrigSensor)
                {
                    // Care about this trigger event only if its not set for a tag to find
                    if (string.IsNullOrWhiteSpace(TagFilter))
                    {
                        // check if direction true or false
                        if (e.data.dir == 0)
                        {
                            //scan mode is dynamic - the physical trigger determines the type of scan to be done - RFID or Barcode
                            if (scanMode == "Barcode")
                            {
                                StopBarcodeScan();
                            }
                            else
                            {
                                StopRfidScan();
                            }
                        }
                        else
                        {
                            if (scanMode == "Barcode")
                            {
                                StartBarcodeScan();
                            }
                            else
                            {
                                StartRfidScan();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
               

            }
          
          
        }

        /// <summary>
        /// PowerLevel is applied on every start, so a changed value takes effect at the next
        /// trigger press.
        /// </summary>
        private void StartRfidScan()
        {
            //Set power level 
            SetRfidPowerLevel(PowerLevel);                        
            Nur.StartInventoryStream();
        }
        public bool IsConnected
        {
            get
            {
                return Nur != null && Nur.IsConnected();

            }
        }
        /// <summary>
        /// On connect the reader beeps once; on disconnect the handler waits one second and
        /// reconnects to the URI found by discovery.
        /// </summary>
        private async void MNurApi_TransportStatusEvent(object sender, NurTransportStatus e)
        {
            if (e == NurTransportStatus.TRANSPORT_CONNECTED)
            {
                try
                {
                    Nur.AccBeep(5);
                }
                catch(Exception ex)
                {
                    
                }
            }
            else if (e == NurTransportStatus.TRANSPORT_DISCONNECTED)
            {             
                await Task.Delay(1000);
                try
                {
                    Nur.Connect(internalReaderUri);
                }
                catch (Exception ex)
                {

                }
            }
        }
        private void StopRfidScan()
        {                     
            Nur.StopInventoryStream();
        }

        private void StartBarcodeScan()
        {
            Nur.AccBarcodeStart((ushort)10000);
            isBarcoding = true;
        }

        private void StopBarcodeScan()
        {
            if (isBarcoding)
            {
                Nur.AccBarcodeCancel();
                isBarcoding = false;
            }
        }

        /// <summary>
        /// Timer callback. Copying and clearing inside the lock keeps reader events blocked only
        /// for the copy, and an empty buffer raises nothing. RfidScanned runs on a thread-pool
        /// thread, so a slow subscriber does not delay the next drain.
        /// </summary>
        private void ProcessTags(object state)
        {
            // Retrieve tag data and clear it
            List<EpcRssi> epcRssis = new List<EpcRssi>();
            lock (lockObj)
            {
                epcRssis.AddRange(tagDatas);
                tagDatas.Clear();
            }

            if (epcRssis == null || epcRssis.Count == 0)
                return;

            ScannerTagRead[] tagList = new ScannerTagRead[epcRssis.Count];
            for (int i = 0; i < epcRssis.Count; i++)
            {
                tagList[i] = new ScannerTagRead(epcRssis[i].Epc, epcRssis[i].Rssi, epcRssis[i].RssiIsStrength);
            }

         
                ThreadPool.QueueUserWorkItem(o =>
                { RfidScanned?.Invoke(tagList); });



        }

        /// <summary>
        /// Maps PowerLevel 0–100 to an index into the reader's TX level list, where a higher
        /// PowerLevel gives a lower index. With 8 levels: 100 gives 1−1.0=0, index 0; 50 gives
        /// 0.5×8=4, index 4; 0 gives 1.0×8=8, clamped to 7. Values above 100 are capped, and a
        /// negative value yields an index past the end that is clamped to the last level.
        /// </summary>
        private void SetRfidPowerLevel(int powerLevel)
        {
            if (powerLevel > 100)
            {
                powerLevel = 100;
            }

            var powerLevelPercent = (double)(powerLevel)/(double)100 ;

            List<double> txLevels = Nur.Capabilites.GetTxLevels();
            powerLevelPercent = 1.0 - powerLevelPercent;

            var txInt = Convert.ToInt32((double)(txLevels.Count) * powerLevelPercent);

            if (txInt >= txLevels.Count)
            {
                txInt = txLevels.Count - 1;
            }

            Nur.TxLevel = txInt;
        }

         
       

        /// <summary>
        /// A non-blank value starts locating that EPC; the trigger handler then ignores presses,
        /// and locate reads carry this value. A blank value stops locating. Before a reader is
        /// discovered, locateTag is null, so only the value is stored.
        /// </summary>
        public string TagFilter
        {
            get { return tagFilter; }
            set
            {
                tagFilter = value;
                if (string.IsNullOrWhiteSpace(value))
                {
                    locateTag?.Stop();
                    return;
                }

                locateTag?.Start(value);

               
            }
        }

        public event BarcodeScannedHandler BarcodeScanned;

        public event RfidScannedHandler RfidScanned;

        public event ReaderConnectedHandler ReaderConnected;

        /// <summary>
        /// Does not open the reader connection, which discovery handles; it only raises
        /// ReaderConnected with DeviceID.
        /// </summary>
        public async Task Connect()
        {
            ReaderConnected?.Invoke(DeviceID);
        }

 

        public async Task Dispose()
        {
        }

        public bool SupportsRfid => true;

        public bool HasPhysicalTrigger => true;


        /// <summary>
        /// Always returns null; reads arrive through BarcodeScanned and RfidScanned.
        /// </summary>
        public async Task<string> Scan()
        {
           
            return null;
        }

        /// <summary>
        /// Takes effect at the next trigger edge, where Nur_IOChangeEvent compares it with
        /// "Barcode".
        /// </summary>
        public void SetMode(string mode)
        {
            scanMode = mode;
        }

        public bool HasBeeper => true;

        /// <summary>
        /// Set by the constructor or OnDeviceDiscovered when their setup throws; ScannerInitErrors
        /// holds the messages.
        /// </summary>
        public bool ScannerHasInitErrors { get; set; }
    }
}
