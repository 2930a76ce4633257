/*
 * Drives an RFID reader through the nsAlienRFID2 library and exposes it as an IReader. Connect,
 * Disconnect, StartAutoMode and StopAutoMode queue their work on the thread pool and report back
 * through events. The tag list, attenuation and antenna count calls run on the caller's thread.
 * The reader-facing work runs under the shared operation lock. A successful connect logs in,
 * resets the reader and starts a health timer whose failed probe runs the disconnect path. In auto
 * mode, tag notifications arrive over the serial link or through a local CAlienServer, become
 * TagObservation arrays with recently seen tags dropped, and are raised through NewTags.
 */
using TellaVio.Entities;
using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Timers;

using nsAlienRFID2;
using TellaVio.Entities.Libs;
using TellaVio.Devices.Libs;

namespace TellaVio.Devices
{
    public class Alien : Interfaces.IReader
    {
        /// <summary>
        /// Raw attenuation treated as 100 percent: GetAttenuationPercent divides by it and
        /// SetAttenuationPercent multiplies by it, so a raw 40 maps to 25 percent and back.
        /// </summary>
        public const int MAX_ATTENUATION_SETTING = 160;

        /// <summary>
        /// Base added to the last octet of the reader's configured IP address in getReaderPort to
        /// pick the local port the notification server listens on.
        /// </summary>
        const int DEFAULT_NETWORK_LISTEN_PORT = 7797;

        /// <summary>
        /// Gates every Trace line in this class; the errors caught in the operations below are
        /// visible only through it.
        /// </summary>
        static BooleanSwitch driver_trace = new BooleanSwitch("DRIVER_TRACE", "Driver trace switch");

        private bool _connected;
        /// <summary>
        /// Records whether the last ReaderConnect acquired the device lock, so ReaderDisconnect
        /// releases only a lock this instance took.
        /// </summary>
        private bool _device_lock_obtained;
        /// <summary>
        /// Cleared at each connect attempt and passed as the reason argument of the Connected
        /// event; it stays null when no branch sets it.
        /// </summary>
        private string _failure_reason;

        private Reader _reader_record;
        /// <summary>
        /// Created anew on each connect attempt and set to null by ReaderDisconnect; most members
        /// guard their use of it only through _connected.
        /// </summary>
        private clsReader _alien_reader;
        /// <summary>
        /// Local notification listener for network mode, created by the first StartAutoMode and
        /// kept afterwards; disconnecting only unhooks its message handler.
        /// </summary>
        private CAlienServer _alien_server;

        /// <summary>
        /// Static, so all instances share one discovery monitor; StartDeviceDiscovery creates it on
        /// first use.
        /// </summary>
        private static clsReaderMonitor _alien_monitor;

        /// <summary>
        /// Health probe timer; started only after a successful connect and stopped in
        /// ReaderDisconnect.
        /// </summary>
        private System.Timers.Timer _timeoutTimer;

        /// <summary>
        /// Timeout for tags, default set to 60 seconds
        /// </summary>
        private long timeoutInSeconds = 60;

        //We are providing methods in IDevice that are not thread safe, that can only operate on one device at
        //a time and that need to complete before other device methods are called.  These methods use this object
        //to make sure there are no simultaneous calls.  
        OperationLock _operation_lock;

        /// <summary>
        /// Builds the health timer and reads the tag timeout from the record's settings; no
        /// connection is made until Connect is called.
        /// </summary>
        public Alien(Reader reader_record)
        {
            //monitor health of connection every 3 minutes
            _connected = false;
            _timeoutTimer = new System.Timers.Timer(180000); 
            // The Elapsed handler runs on a thread pool thread and, with the timer's default
            // AutoReset, fires repeatedly until ReaderDisconnect stops it.
            _timeoutTimer.Elapsed += new ElapsedEventHandler((s, e)=>
            {
                if (_alien_reader != null)
                {
                    try
                    {
                        // Reading MaxAntenna serves only as a probe: if the library throws while
                        // fetching it, the link is treated as lost, and the value itself is
                        // discarded.
                        int MaxAntenna = _alien_reader.MaxAntenna;
                    }
                    catch
                    {
                        //do a disconnect to notify higher layers that the device is down
                        _connected = false;
                        // Because _connected is already false, ReaderDisconnect skips the reset
                        // and disconnect commands. It only releases the device lock, unhooks
                        // handlers, drops the reader object and raises Disconnected, all
                        // synchronously on this timer thread.
                        ReaderDisconnect(this);
                    }
                }
            });

            // Must be set before retrieveProperty below, which reads DeviceSettings from this
            // record.
            _reader_record = reader_record;

            //tag timeouts
            string timeout_setting = retrieveProperty("Tag Timeout(s)");
            // A missing or empty setting keeps the 60 second default.
            if (timeout_setting == null || timeout_setting == string.Empty)
            {
                timeoutInSeconds = 60;
            }
            else if (!long.TryParse(timeout_setting, out timeoutInSeconds))
            {
                // long.TryParse writes 0 to timeoutInSeconds when it fails, so the default has to
                // be restored: "abc" ends as 60, "30" as 30, and "-5" is accepted as -5.
                timeoutInSeconds = 60;
            }

            _operation_lock = new OperationLock();
        }

        /// <summary>
        /// Raised at the end of every ReaderConnect attempt, success or not, together with the
        /// failure reason.
        /// </summary>
        public event Interfaces.ConnectedDelegate Connected;
        /// <summary>
        /// Raised by ReaderDisconnect, including after a failed health probe; it is not raised if
        /// one of the disconnect steps throws.
        /// </summary>
        public event Interfaces.DisconnectedDelegate Disconnected;

        public string Name
        {
            get {return _reader_record.Name;}
        }
        public long ID
        {
            // ID is nullable on the record; .Value throws InvalidOperationException when it is
            // unset, as do the observation builders below that read it.
            get {return _reader_record.ID.Value;}
        }
        public string Description
        {
            get {return _reader_record.ReaderModel;}
        }
        public bool ProcessBatchMode 
        {
            get { return false; }
        }

        /// <summary>
        /// Returns at once; the result arrives later through the Connected event, raised on a
        /// thread pool thread.
        /// </summary>
        public void Connect()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReaderConnect));
        }
        /// <summary>
        /// StateInfo is unused. The device lock is taken first and keyed by reader name; the
        /// operation lock is taken only once the device lock is held, and the finally block
        /// releases it even when connecting throws.
        /// </summary>
        private void ReaderConnect(object StateInfo)
        {
            _failure_reason = null;

            // When the lock is not granted, no connection is attempted, but Connected is still
            // raised below with the busy reason.
            if (!DeviceLock.getDeviceLock(this, "READER->" + _reader_record.Name))
            {
                //device was busy, cannot complete the operation
                _device_lock_obtained = false;
                _failure_reason = "Device busy; please try again later";
            }
            else
            {
                _device_lock_obtained = true;
                _operation_lock.getOperationLock("CONNECT");
                try
                {
                    // A new library reader object replaces any earlier one on every attempt that
                    // gets the device lock.
                    _alien_reader = new clsReader();

                    //TCP port connection
                    ConnectReaderOnNetworkPort();
                }
                catch (Exception e)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());

                    // Exceptions from creating the reader or opening the network link collapse
                    // into this generic reason; the details go only to the trace.
                    _failure_reason = "Alien Reader Error";
                }
                finally
                {
                    _operation_lock.releaseOperationLock("CONNECT");
                }
            }

            // The health timer is started only inside this subscriber check, so it runs only when
            // a Connected handler is attached and the connection succeeded.
            if (Connected != null)
            {
                //set timeout timer if we've connected
                try
                {
                    if (_connected)
                    {
                        _timeoutTimer.Start();
                    }

                }
                catch (Exception e)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Got Error when trying to start timeoutTimer" + e.ToString());
                }

                Connected(this, _connected, _failure_reason);
            }
        }
        private void ConnectReaderOnNetworkPort()
        {
            _alien_reader.ConnectionTime = 500;

            string ip_address = _reader_record.IpAddress;
            // Port holds a number, or the attachment ("Network") that StartAutoMode compares it
            // with; then the reader's command port, 23, is used.
            int port = int.TryParse(_reader_record.Port, out int recordPort) ? recordPort : 23;

            _alien_reader.InitOnNetwork(ip_address, port);
            // Connect reports its result as a string; only the exact text "Connected" counts, and
            // any other reply is reported as a timeout.
            string connect_result = _alien_reader.Connect();
            if (connect_result.Equals("Connected"))
            {
                //attempt login only if logging in
                try
                {
                    // Only a true Login leads to the reset and the connected flag; a false return
                    // leaves _connected false and _failure_reason null. resetToKnownState runs
                    // before the flag is set, so if it throws, the attempt is reported as a login
                    // failure and the reader is disconnected.
                    if (_alien_reader.Login(_reader_record.Username, _reader_record.Password))
                    {
                        resetToKnownState();
                        _connected = true;
                    }
                }
                catch
                {
                    _failure_reason = "Login Failure";
                    _alien_reader.Disconnect();
                }
            }
            else
            {
                _failure_reason = "Timeout";
            }
        }

        /// <summary>
        /// Returns at once; Disconnected is raised later on a thread pool thread.
        /// </summary>
        public void Disconnect()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReaderDisconnect));
        }
        /// <summary>
        /// Also called directly by the health timer with this instance as StateInfo, which is
        /// ignored.
        /// </summary>
        private void ReaderDisconnect(object StateInfo)
        {
            _operation_lock.getOperationLock("DISCONNECT");
            // Released only when this instance's last connect obtained it.
            if (_device_lock_obtained)
            {
                DeviceLock.releaseDeviceLock(this, "READER->" + _reader_record.Name);
            }
            try
            {
                //disable timeout timer
                _timeoutTimer.Stop();

                //disconnect operations both starting and ending a session
                if (_alien_server != null)
                {
                    // Unhooking both possible notification sources keeps NewTags from firing after
                    // a disconnect; the server object itself stays for reuse by a later
                    // StartAutoMode.
                    _alien_server.ServerMessageReceived -= Reader_MessageReceived;
                }
                if (_alien_reader != null)
                {
                    _alien_reader.MessageReceived -= new CBaseReader.MessageReceivedEventHandler(Reader_MessageReceived);
                }

                //only reset the reader when making this call
                if (_connected)
                {
                    // The flag is cleared before the reader commands, so if one of them throws,
                    // the instance still reads as disconnected, while the reader object is kept
                    // and Disconnected is not raised.
                    _connected = false;
                    _alien_reader.AutoModeReset();
                    _alien_reader.NotifyMode = "Off";
                    _alien_reader.Disconnect();
                }
                // Dropped whether or not the reader was connected; the next ReaderConnect creates
                // a new one.
                _alien_reader = null;

                Disconnected?.Invoke(this);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());
            }
            finally
            {
                _operation_lock.releaseOperationLock("DISCONNECT");
            }
        }

        /// <summary>
        /// Each call adds the handler to the shared monitor again and clears the monitor's reader
        /// list before listening starts.
        /// </summary>
        public void StartDeviceDiscovery()
        {
            if (_alien_monitor == null)
            {
                _alien_monitor = new clsReaderMonitor();
            }

            _alien_monitor.ReaderAddedOnNetwork += new nsAlienRFID2.clsReaderMonitor.ReaderAddedOnNetworkEventHandler(_alien_monitor_ReaderAddedOnNetwork);
            _alien_monitor.ClearAllReaders();
            _alien_monitor.StartListening();
        }
        /// <summary>
        /// Must follow StartDeviceDiscovery: _alien_monitor is null until the first start, and this
        /// call would then throw NullReferenceException.
        /// </summary>
        public void StopDeviceDiscovery()
        {
            _alien_monitor.StopListening();
            _alien_monitor.ReaderAddedOnNetwork -= new nsAlienRFID2.clsReaderMonitor.ReaderAddedOnNetworkEventHandler(_alien_monitor_ReaderAddedOnNetwork);
        }

        /// <summary>
        /// Maps the one supported public property name to its DeviceSettings key; any other name
        /// gives null.
        /// </summary>
        public string retrieveProperty(string name)
        {
            if (name == "Tag Timeout(s)")
            {
                return extractField("TagTimeout");
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// DeviceSettings is a '|'-separated list of key=value pairs, matched on the exact,
        /// case-sensitive key: for "TagTimeout=30|Mode=x" and key TagTimeout the result is "30". A
        /// pair with a second '=' splits into three parts and is skipped, and a missing key gives
        /// null.
        /// </summary>
        private string extractField(string name)
        {
            if (_reader_record.DeviceSettings == null)
            {
                // A null DeviceSettings is written back to the record as empty, which changes the
                // record itself; the empty string then yields no matching pair.
                _reader_record.DeviceSettings = string.Empty;
            }

            string[] parameters = _reader_record.DeviceSettings.Split(new char[] { '|' });
            foreach (string p in parameters)
            {
                string[] pair = p.Split(new char[] { '=' });
                if (pair.Length == 2 && pair[0].Equals(name))
                {
                    return pair[1];
                }
            }
            return null;
        }

        public event Interfaces.NewTagsDelegate NewTags;
        /// <summary>
        /// Returns at once; the configuration runs on the thread pool, and failures reach only the
        /// trace.
        /// </summary>
        public void StartAutoMode()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReaderStartAutoMode));
        }
        /// <summary>
        /// The early return for a disconnected reader still passes through finally, so the
        /// operation lock is released on that path too.
        /// </summary>
        public void ReaderStartAutoMode(object StateInfo)
        {
            _operation_lock.getOperationLock("START_AUTO_MODE");
            try
            {
                if (!_connected)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Alien Driver Error: StartAutoMode while not connected");
                    return;
                }
                
                //set up the reader to notify the server based on "port" setting
                _alien_reader.AntennaSequence = createAntennaSequence();
                _alien_reader.NotifyTrigger = "Add";
                // The Port value picks the notification route: "COM Port" uses the reader
                // connection's MessageReceived event, the network values use the local server, and
                // any other value, such as a numeric port, sets no notify address here.
                if (_reader_record.Port == "COM Port")
                {
                    addSerialEventHandler();
                }
                else if (_reader_record.Port == "Network" || _reader_record.Port == "Networx")
                {
                    // The listen port is the reader's last IP octet plus 7797, so readers whose
                    // addresses end in different octets get different ports.
                    int iReaderPort = getReaderPort();
                    // The server is created once and kept across stop and start; later starts
                    // register the message handler and the notify address again.
                    if (_alien_server == null)
                    {
                        _alien_server = new CAlienServer(iReaderPort);
                        _alien_server.ServerMessageReceived += new CAlienServer.ServerMessageReceivedEventHandler(Reader_MessageReceived);
                        _alien_server.ServerListeningStarted += _alien_server_ServerListeningStarted;
                        _alien_server.ServerConnectionEstablished += _alien_server_ServerConnectionEstablished;
                        _alien_server.ServerConnectionEnded += _alien_server_ServerConnectionEnded;
                        _alien_server.StartListening();
                    }
                    else
                    {
                        // Removing before adding keeps one subscription across repeated starts,
                        // since StopAutoMode unhooks this handler without stopping the server.
                        _alien_server.ServerMessageReceived -= Reader_MessageReceived;
                        _alien_server.ServerMessageReceived += new CAlienServer.ServerMessageReceivedEventHandler(Reader_MessageReceived);
                    }

                    //get the IP address of the interface necessary for the reader to reach us
                    string reader_ip = _alien_reader.IPAddress;
                    // The reader is told to send to the local interface address sharing the most
                    // leading octets with the address the reader reports, followed by the listen
                    // port, as in "a.b.c.d:7822".
                    string reply_ip = findCompatibleAddress(_alien_server.IPAddresses, reader_ip) + ":" + iReaderPort.ToString();

                    _alien_reader.NotifyAddress = reply_ip;
                    _alien_reader.NotifyTime = "2";
                }

                _alien_reader.RFLevel = 250;
                _alien_reader.RFAttenuation = 15;

                // Notification and auto mode are switched on last, once the antenna sequence and
                // the notify target are in place.
                _alien_reader.NotifyMode = "On";
                _alien_reader.AutoMode = "On";
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());
            }
            finally
            {
                _operation_lock.releaseOperationLock("START_AUTO_MODE");
            }
        }

        private void _alien_server_ServerConnectionEnded(string id)
        {
        }

        private void _alien_server_ServerConnectionEstablished(string id)
        {
        }

        private void _alien_server_ServerListeningStarted()
        {
        }

        /// <summary>
        /// Returns at once; the stop runs on the thread pool.
        /// </summary>
        public void StopAutoMode()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReaderStopAutoMode));
        }
        public void ReaderStopAutoMode(object StateInfo)
        {
            _operation_lock.getOperationLock("STOP_AUTO_MODE");
            try
            {
                if (!_connected)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Alien Driver Error: StopAutoMode while not connected");
                    return;
                }

                //tell the reader to cease notifications
                _alien_reader.AutoModeReset();
                _alien_reader.NotifyMode = "Off";

                //de-register event notification
                if (_reader_record.Port == "COM Port")
                {
                    removeSerialEventHandler();
                }
                else if (_reader_record.Port == "Network" || _reader_record.Port == "Networx")
                {
                    // The local server keeps listening; only the path into NewTags is unhooked,
                    // and a later StartAutoMode hooks it again.
                    removeNetworkEventHandler();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());
            }
            finally
            {
                _operation_lock.releaseOperationLock("STOP_AUTO_MODE");
            }
        }

        /// <summary>
        /// Runs synchronously on the caller's thread. It narrows AntennaSequence to the one
        /// antenna, replacing the sequence set by StartAutoMode until the next start. A
        /// disconnected reader or any error gives an empty array.
        /// </summary>
        public string[] GetTagList(int iAntenna)
        {
            _operation_lock.getOperationLock("GET_TAG_LIST");
            string[] tag_list = new string[] { };
            try
            {
                if (!_connected)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Alien Driver Error: GetTagList while not connected");
                    return tag_list;
                }

                _alien_reader.AntennaSequence = Convert.ToString(iAntenna);
                tag_list = readTagListToHex(_alien_reader.TagList);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());
            }
            finally
            {
                _operation_lock.releaseOperationLock("GET_TAG_LIST");
            }
            return tag_list;
        }

        /// <summary>
        /// Synchronous. The raw setting is scaled against MAX_ATTENUATION_SETTING, clamped to
        /// 0..100 and truncated to int. A disconnected reader or a failed read or parse gives 0,
        /// because attenuation is still 0 when the exception is caught.
        /// </summary>
        public int GetAttenuationPercent(int iAntenna)
        {
            _operation_lock.getOperationLock("GET_ATTENUATION_PERCENT");
            double attenuation = 0;
            try
            {
                if (!_connected)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Alien Driver Error: GetAttenuationPercent while not connected");
                    return (int)attenuation;
                }

                _alien_reader.AntennaSequence = Convert.ToString(iAntenna);
                string attenuation_raw = _alien_reader.SendReceive("get RFAttenuation", false);
                // When the reply holds an '=', only the text after the first one is parsed:
                // "RFAttenuation = 40" leaves " 40", which Convert.ToInt32 accepts with its
                // spaces, giving 100 * 40 / 160 = 25 percent.
                if (attenuation_raw.IndexOf("=") >= 0)
                {
                    attenuation_raw = attenuation_raw.Substring(attenuation_raw.IndexOf("=") + 1);
                }

                int iAttenuation = Convert.ToInt32(attenuation_raw);
                attenuation = (100.0 * iAttenuation) / MAX_ATTENUATION_SETTING;
                // Clamping covers raw values outside 0..160: a raw 200 gives 125 and is reported
                // as 100.
                if (attenuation < 0)
                {
                    attenuation = 0;
                }
                if (attenuation > 100)
                {
                    attenuation = 100;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());
            }
            finally
            {
                _operation_lock.releaseOperationLock("GET_ATTENUATION_PERCENT");
            }
            return (int)attenuation;
        }
        public void SetAttenuationPercent(int iAntenna, int iPercent)
        {
            _operation_lock.getOperationLock("SET_ATTENUATION_PERCENT");
            try
            {
                if (!_connected)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Alien Driver Error: SetAttenuationPercent while not connected");
                    return;
                }

                _alien_reader.AntennaSequence = Convert.ToString(iAntenna);
				// At 25 percent, 160 * 25 / 100.0 = 40 and the command becomes "set
				// RFAttenuation=40"; 33 percent gives 52.8, truncated to 52. The percent is not
				// clamped, so 150 sends 240.
				double raw_attenuation = MAX_ATTENUATION_SETTING * iPercent / 100.0;
                StringBuilder sbCommand = new StringBuilder("set RFAttenuation=");
                sbCommand.Append((int)raw_attenuation);
                _alien_reader.SendReceive(sbCommand.ToString(), false);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());
            }
            finally
            {
                _operation_lock.releaseOperationLock("SET_ATTENUATION_PERCENT");
            }
        }

        /// <summary>
        /// Synchronous; returns 0 when not connected or when reading MaxAntenna throws.
        /// </summary>
        public int GetNumAntennas()
        {
            _operation_lock.getOperationLock("GET_NUM_ANTENNAS");
            int num_antennas = 0;
            try
            {
                if (!_connected)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "Alien Driver Error: GetNumAntennas while not connected");
                    return num_antennas;
                }

                //max antenna attribute returns a number starting at 0
                num_antennas = _alien_reader.MaxAntenna + 1;
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "Alien Reader Error: " + e.ToString());
            }
            finally
            {
                _operation_lock.releaseOperationLock("GET_NUM_ANTENNAS");
            }
            return num_antennas;
        }

        /// <summary>
        /// Parses a text-format tag list and returns each tag ID with its spaces removed, so "E200
        /// 3412 0000" becomes "E20034120000". Entries with a null TagID are skipped, and a null
        /// result array gives an empty array.
        /// </summary>
        private string[] readTagListToHex(string data)
        {
            ArrayList hexTags = new ArrayList();

            //Out event parameter
            TagInfo[] alienTagInfoStructs = null;

            AlienUtils.ParseTextTagList(data, out alienTagInfoStructs);

            if (alienTagInfoStructs != null)
            { 
                foreach (TagInfo t in alienTagInfoStructs)
                {
                    if (t.TagID != null)
                    {
                        StringBuilder tagID = new StringBuilder();
                        string[] tagIDSubStrings = t.TagID.Split(' ');

                        foreach (string s in tagIDSubStrings)
                        {
                            tagID.Append(s);
                        }

                        hexTags.Add(tagID.ToString());
                    }
                }
            }

            return (string[])hexTags.ToArray(typeof(string));
        }

        /// <summary>
        /// IDs lose their spaces as in readTagListToHex, and the reader's 0-based antenna number is
        /// shifted by one, so antenna 0 becomes AntennaID 1. Entries for which
        /// TagUtils.TagRecentlySeen returns true for this reader, antenna, ID and timeoutInSeconds
        /// are dropped.
        /// </summary>
        private TagObservation[] notificationTagListToHex(string data)
        {
            ArrayList hexTagObservations = new ArrayList();

            //Out event parameter
            NotifyInfo notification = new NotifyInfo();

            AlienUtils.ParseTextNotification(data, out notification);

            if (notification.TagList != null)
            {
                foreach (ITagInfo itag in notification.TagList)
                {
                    TagInfo t = (TagInfo)itag;
                    if (t.TagID != null)
                    {
                        StringBuilder tagID = new StringBuilder();
                        string[] tagIDSubStrings = t.TagID.Split(' ');

                        foreach (string s in tagIDSubStrings)
                        {
                            tagID.Append(s);
                        }

                        string hexID = tagID.ToString();
                        TagObservation alienObservation = new TagObservation(hexID);
                        alienObservation.ReaderID = _reader_record.ID.Value;
                        alienObservation.AntennaID = t.Antenna + 1;

                        if (!TagUtils.TagRecentlySeen(_reader_record.ID.Value, alienObservation.AntennaID, hexID, timeoutInSeconds))
                        {
                            hexTagObservations.Add(alienObservation);
                        }
                    }
                }
            }

            return (TagObservation[])hexTagObservations.ToArray(typeof(TagObservation));
        }

        //notification method called when a notification event is fired from the reader
        private void Reader_MessageReceived(string data)
        {
            // Parsing happens only while NewTags has a subscriber. The array may be empty when
            // every tag was filtered out. This runs on whichever thread raises the reader or
            // server event, without taking the operation lock.
            if (NewTags != null)
            {
                TagObservation[] hexTagObservations = notificationTagListToHex(data);
                NewTags(this, hexTagObservations);
            }
        }

        /// <summary>
        /// Lists every antenna index from 0 through MaxAntenna, comma-separated: MaxAntenna 3 gives
        /// "0,1,2,3" and MaxAntenna 0 gives "0".
        /// </summary>
        private string createAntennaSequence()
        {
            StringBuilder antenna_sequence = new StringBuilder();
            int max_antenna = _alien_reader.MaxAntenna + 1;
            for (int i = 0; i < max_antenna; i++)
            {
                antenna_sequence.Append(i);
                if (i != max_antenna - 1)
                {
                    antenna_sequence.Append(",");
                }
            }
            return antenna_sequence.ToString();
        }

        /// <summary>
        /// Clears auto mode and the stored tag list, then selects the text formats that the
        /// ParseTextTagList and ParseTextNotification calls in the parsers above are given.
        /// </summary>
        private void resetToKnownState()
        {
            _alien_reader.AutoModeReset();
            _alien_reader.ClearTagList();            
            _alien_reader.AutoAction = "Acquire";
            _alien_reader.NotifyFormat = "Text";
            _alien_reader.TagListFormat = "Text";
            _alien_reader.NotifyHeader = "On";
            _alien_reader.AcquireMode = "Global Scroll";
            _alien_reader.NetworkTimeout = "60000";
        }

        private int getReaderPort()
        {
            string reader_ip_address = _reader_record.IpAddress;
            // An address ending in .25 gives 25 + 7797 = 7822. If the text after the final '.' is
            // not a number, Convert.ToInt32 throws, and StartAutoMode ends in its catch block.
            return Convert.ToInt32(reader_ip_address.Substring(reader_ip_address.LastIndexOf('.') + 1)) + DEFAULT_NETWORK_LISTEN_PORT;
        }

        private void removeNetworkEventHandler()
        {
            if (_alien_server != null)
            {
                _alien_server.ServerMessageReceived -= Reader_MessageReceived;
            }
        }

        /// <summary>
        /// The "serial" notify address and the MessageReceived hook are set together;
        /// removeSerialEventHandler undoes only the hook.
        /// </summary>
        private void addSerialEventHandler()
        {
            _alien_reader.NotifyAddress = "serial";
            _alien_reader.MessageReceived += new CBaseReader.MessageReceivedEventHandler(Reader_MessageReceived);
        }

        private void removeSerialEventHandler()
        {
            _alien_reader.MessageReceived -= new CBaseReader.MessageReceivedEventHandler(Reader_MessageReceived);
        }

        /// <summary>
        /// The reader is receiving tag messages on this machine's IP interface.  Given the selection
        /// of network interfaces on this machine, find the one with the address that is best suited to
        /// begin comunications with the reader.
        /// </summary>
        /// <param name="candidateHostAddresses"></param>
        /// <param name="readerAddress"></param>
        /// <returns></returns>      
        private string findCompatibleAddress(ArrayList candidateHostAddresses, string readerAddress)
        {
            int bestMatchGoodness = -1;
            int bestMatchingIndex = -1;

            for (int i = 0; i < candidateHostAddresses.Count; i++)
            {
                string hostAddress = ((System.Net.IPAddress)candidateHostAddresses[i]).ToString();

                int l = calcMatchGoodness(hostAddress, readerAddress);
                if (l > bestMatchGoodness)
                {
                    bestMatchGoodness = l;
                    bestMatchingIndex = i;
                }
            }

            if (bestMatchingIndex != -1)
            {
                return ((System.Net.IPAddress)candidateHostAddresses[bestMatchingIndex]).ToString();
            }
            return "0.0.0.0";
        }

        /// <summary>
        /// This method returns an integer in the range [0,4], loosely representing how 
        /// similar two IP addresses are by octets.  Returns -1 if either is not a four-octet address.
        /// </summary>
        /// <param name="ip_address_1"></param>
        /// <param name="ip_address_2"></param>
        /// <returns></returns>
        private int calcMatchGoodness(string ip_address_1, string ip_address_2)
        {
            // Counts matching leading octets compared as text: for reader a.b.c.d, host a.b.x.y
            // scores 2. Because the octets are compared as strings, "010" and "10" count as
            // different.
            string[] octets_1 = ip_address_1.Split('.');
            string[] octets_2 = ip_address_2.Split('.');

            if (octets_1.Length == 4 && octets_2.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (octets_1[i] != octets_2[i])
                    {
                        return i;
                    }
                }
                //full match
                return 4;
            }
            else
            {
                return -1;
            }
        }

        private void _alien_monitor_ReaderAddedOnNetwork(IReaderInfo data)
        {
        }

        /// <summary>
        /// Accepted for the interface; state and seconds are ignored.
        /// </summary>
        public void SetGPO1(bool state, int seconds)
        {
        }

        public void SetGPO2(bool state, int seconds)
        {
        }
    }    
}
