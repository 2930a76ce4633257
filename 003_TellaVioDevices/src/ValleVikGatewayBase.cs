/*
 * Drives a line-oriented gateway over either a socket client or an SSH client, chosen from the
 * configured port, and turns each text line it reads into events or command replies. Every line
 * goes first through GetConfigFromLine, which runs a serial-number, model and position-mode
 * handshake until initialized is set, and then through handleLine, which dispatches on the line's
 * prefix. Public command methods build a command string and pass it to launch_command.
 * launch_command sends it, blocks until the gateway queues it under a numeric handle, records that
 * handle's command type and returns the handle. Later replies for that handle are decoded in
 * handleCommandResponse using that record, with helpers that convert between engineering units and
 * little-endian hex fields. Tag and sensor events are passed on only between StartAutoMode and
 * StopAutoMode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using System.IO;

using TellaVio.Entities;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities.Libs;
using TellaVio.Devices.Libs;

namespace TellaVio.Devices
{
    /// <summary>
    /// Subclasses supply the model check, the handlers for U, S, M and * lines, and the
    /// ValleVikType name. They may also override set_position, set_box, set_dwell_time and the
    /// virtual temperature and battery conversions.
    /// </summary>
    public abstract class ValleVikGatewayBase : IGateway
    {
        /// <summary>
        /// Every Trace.WriteLineIf in this class writes only when the DRIVER_TRACE switch is
        /// enabled in configuration.
        /// </summary>
        static BooleanSwitch driver_trace = new BooleanSwitch("DRIVER_TRACE", "Driver trace switch");

        /// <summary>
        /// These are raised from the client's read callback, or from worker threads in the case of
        /// Connected and DeviceDiscovered, so handlers run on those threads. Many raise sites
        /// swallow handler exceptions so that one bad subscriber cannot stop line processing.
        /// </summary>
        public event NewTagsDelegate                  NewTags;
        public event ConnectedDelegate                Connected;
        public event DisconnectedDelegate             Disconnected;
        public event DeviceDiscoveredDelegate         DeviceDiscovered;
        public event NewSensorReadingDelegate         NewSensorReading;          
        public event NewSecurityIndicationDelegate    NewSecurityIndication;     
        public event NewSensorStatisticsDelegate      NewSensorStatistics;       
        public event NewCommandResponseDelegate       NewCommandResponse;        
        public event NewAlarmIndicationDelegate       NewAlarmIndication;
        public event NewRssiMeasurementDelegate       NewRssiMeasurement;
        public event NewInfoMessageDelegate           NewInfoMessage;
        public event NewFirmwareUpgradeMessageDelegate NewFirmwareUpgradeMessage;

        // Private state variables
        private bool                            _bReporting                             = false;
        /// <summary>
        /// Source of the connection settings, the name and the pipe-delimited DeviceSettings
        /// string; extractField and setField read and rewrite that string in place.
        /// </summary>
        protected Reader                        _reader_record;
        private string                          _reader_model;
        /// <summary>
        /// Reason handed to Connected when an attempt fails. It is cleared at the start of each
        /// attempt and also set by GetConfigFromLine when the model does not match.
        /// </summary>
        private string                          _failure_reason;
        /// <summary>
        /// Set once the client connects and cleared on a model mismatch. launch_command and
        /// StartAutoMode refuse to run while it is false.
        /// </summary>
        private bool                            _connected;
        private IVTagClient                     _valleVikClient;
        /// <summary>
        /// Polled by the discovery loop on each pass; StopDeviceDiscovery sets it and RunDiscovery
        /// clears it when it starts.
        /// </summary>
        private bool                            _bDiscoveryStopRequested;
        /// <summary>
        /// Maps each handle returned by the gateway to the command type label passed to
        /// launch_command. handleCommandResponse uses it to pick the success, final and reformat
        /// rules for a reply.
        /// </summary>
        private Dictionary<int, string>         _current_commands                       = new Dictionary<int, string>();
        /// <summary>
        /// Serializes launch_command so that only one command at a time waits for its Queued reply
        /// and uses the shared _commandHandle slot.
        /// </summary>
        private Mutex                           _command_mutex                          = new Mutex();
        /// <summary>
        /// Signalled by handleCommandResponse when a Queued reply or an ERR line arrives.
        /// launch_command resets it before sending and waits on it.
        /// </summary>
        private ManualResetEvent                _commandHandleOK                        = new ManualResetEvent(false);
        /// <summary>
        /// Second half of the handshake with the read thread: launch_command sets it after
        /// recording the command type, and handleCommandResponse waits on it before reading further
        /// lines.
        /// </summary>
        private ManualResetEvent                _commandRecordsUpdatedOK                = new ManualResetEvent(false);
        /// <summary>
        /// Released by GetConfigFromLine when the connect handshake ends, whether it succeeds,
        /// falls back to OFFSET mode or finds a model mismatch; ReaderConnect waits on it.
        /// </summary>
        private ManualResetEvent                _attachedOK                             = new ManualResetEvent(false);
        protected string                        model;
        protected string                        firmware;
        protected string                        serialNumber;
        /// <summary>
        /// Once true, GetConfigFromLine ignores every further line, so handshake matching cannot
        /// fire again on ordinary traffic.
        /// </summary>
        protected bool                          initialized                             = false;
        /// <summary>
        /// Text of the last ERR line, which launch_command throws as its exception message.
        /// </summary>
        private string                          _cmd_syntax_error;
        /// <summary>
        /// Hand-off slot written by the read thread and read by launch_command. It holds either the
        /// handle from a Queued reply or SYNTAX_ERROR.
        /// </summary>
        private int                             _commandHandle;
        /// <summary>
        /// The constructor overwrites this with the DeviceSettings value, which is null when the
        /// field is absent.
        /// </summary>
        private string                          _tagProcessMode                         = TAGPROCESSMODE_SINGLE;
        public const string                     TAGPROCESSMODE_BATCH                    = "Batch";
        public const string                     TAGPROCESSMODE_SINGLE                   = "Single";
        /// <summary>
        /// Remembers which threshold type each Get Threshold handle asked for, so that reformat can
        /// decode the reply in the right units.
        /// </summary>
        private Dictionary<int, string>         _threshold_parms                        = new Dictionary<int, string>();
        private ManualResetEvent                _pollStartedOK                          = new ManualResetEvent(false);

        /// <summary>
        /// The display name is what callers pass to retrieveProperty; the field name is the key
        /// looked up inside DeviceSettings.
        /// </summary>
        public const string RATE_LIMIT_NAME                     = "Rate Limit";
        public const string RATE_LIMIT_FIELDNAME                = "RateLimit";

        public const string TAG_PROCESS_MODE_NAME               = "Tag Process Mode";
        public const string TAG_PROCESS_MODE_FIELDNAME          = "TagProcessMode";


        /// <summary>
        /// is_rate_limited compares the Rate Limit setting with these, and only an exact ENABLE
        /// counts as on.
        /// </summary>
        public const string RL_OPTION_DISABLE           = "DISABLE";
        public const string RL_OPTION_ENABLE            = "ENABLE";


        /// <summary>
        /// Also used as the OFF word when fixed_relay or accel_sensor is called with bEnabled
        /// false.
        /// </summary>
        protected const string                  SECURITY_MODE_DEFAULT                   = "OFF";
        protected const string                  TAG_DISTANCE_DEFAULT                    = "20";

        /// <summary>
        /// calc_rssi subtracts this from the signed raw RSSI byte.
        /// </summary>
        protected const int                     RSSI_OFFSET                             = 45;
        /// <summary>
        /// calc_battery treats battery counts at or above this value as the other encoding and
        /// subtracts it before scaling.
        /// </summary>
        protected const int                     JENNIC_OFFSET                           = 32000;
        /// <summary>
        /// Together with ADC_MAX_VALUE this maps a count to volts as count / 1024 * 1.2, so a count
        /// of 512 is 0.6 V.
        /// </summary>
        protected const double                  VOLTAGE_REF                             = 1.2;
        protected const double                  LUX_PER_MICROAMP                        = 2.0;
        protected const double                  MICROAMPS_PER_AMP                       = 1000000.0;
        protected const double                  MS_PER_SECOND                           = 1000.0;
        protected const double                  TEN_K_RESISTOR                          = 10000.0;
        /// <summary>
        /// Acceleration counts hold g squared times 16; convert_to_hex_acceleration_level and
        /// calc_acceleration apply it in each direction.
        /// </summary>
        protected const double                  G_SCALE                                 = 16.0;
        protected const double                  ADC_MAX_VALUE                           = 1024.0;


        /// <summary>
        /// calc_timestamp counts each tick of an alarm timestamp as 8 seconds back from the current
        /// time.
        /// </summary>
        protected const int                     BIG_TICK_SIZE_SECS                      = 8;
        /// <summary>
        /// Stored in _commandHandle when an ERR line arrives, so that launch_command can tell it
        /// apart from a real handle.
        /// </summary>
        protected const int                     SYNTAX_ERROR                            = -1; 
        /// <summary>
        /// launch_command waits up to 30 s for a Queued reply. The read thread waits up to 3 s for
        /// the handle to be recorded, and ReaderConnect waits up to 7 s for the handshake.
        /// </summary>
        protected const int                     CMD_TIMEOUT_MS                          = 30000;
        protected const int                     RECORD_UPDATE_TIMEOUT_MS                = 3000;
        protected const int                     GET_FIRMWARE_INFO_TIMEOUT_MS            = 7 * 1000;
        /// <summary>
        /// Duration units: temperature and light thresholds count in 16 s steps, acceleration in 80
        /// ms steps and battery in 3600 s steps.
        /// </summary>
        protected const int                     PIC_SENSOR_INTERVAL_SECS                = 16;
        protected const int                     PIC_FAST_SENSOR_INTERVAL_MS             = 50;
        protected const int                     ADXL345_SENSOR_INTERVAL_MS              = 80;
        protected const int                     PIC_REPORTING_INTERVAL_SECS             = 3600;
        
        // New Model byte offsets
        protected const int                     AP_SENDER                               = 0;
        /// <summary>
        /// Within this class only FRP_VERSION (12), FRP_CHECKSUM_0 (14) and AP_PACKET_LEN_A16 (24)
        /// are read, and the handlers below pass them to Substring as character indexes.
        /// </summary>
        protected const int                     AP_SENDER_DISTANCE                      = 3;
        protected const int                     AP_SOURCE                               = 4;
        protected const int                     AP_SOURCE_SEQUENCE_NUMBER               = 7;
        protected const int                     AP_SOURCE_DISTANCE                      = 8;
        protected const int                     AP_TTL                                  = 9;
        protected const int                     AP_THRESHOLD_TYPE                       = 10;
        protected const int                     AP_THRESHOLD_LEVEL                      = 11;
        protected const int                     AP_THRESHOLD_DURATION                   = 13;
        protected const int                     AP_ACTUAL                               = 15;
        protected const int                     AP_PROTOCOL_B16                         = 19;
        protected const int                     AP_CHECKSUM_0_B16                       = 20;
        protected const int                     AP_CHECKSUM_1_B16                       = 21;
        protected const int                     AP_PACKET_LEN_B16                       = 22;
        // New Model byte offsets
        protected const int                     AP_POSITION_REPORT_MODE_A16             = 19;
        protected const int                     AP_NETWORK_SPEED_A16                    = 20;
        protected const int                     AP_PROTOCOL_A16                         = 21;
        protected const int                     AP_CHECKSUM_0_A16                       = 22;
        protected const int                     AP_CHECKSUM_1_A16                       = 23;
        protected const int                     AP_PACKET_LEN_A16                       = 24;
        // New Model byte offsets
        protected const int                     LP_TIMESTAMP                            = 0;
        protected const int                     LP_THRESHOLD_TYPE                       = 4;
        protected const int                     LP_THRESHOLD_LEVEL                      = 5;
        protected const int                     LP_THRESHOLD_DURATION                   = 7;
        protected const int                     LP_ACTUAL                               = 9;
        protected const int                     LP_PACKET_LEN                           = 13;

        protected const int                     RSSIP_SENDER                            = 0;
        protected const int                     RSSIP_SENDER_DISTANCE                   = 3;
        protected const int                     RSSIP_UNUSED_0                          = 4;
        protected const int                     RSSIP_PROTOCOL                          = 5;
        protected const int                     RSSIP_CHECKSUM_0                        = 6;
        protected const int                     RSSIP_CHECKSUM_1                        = 7;
        protected const int                     RSSIP_PACKET_LEN                        = 8;

        protected const int                     FRP_SENDER                              = 0;
        protected const int                     FRP_SENDER_DISTANCE                     = 3;
        protected const int                     FRP_SOURCE                              = 4;
        protected const int                     FRP_SOURCE_SEQUENCE_NUMBER              = 7;
        protected const int                     FRP_SOURCE_DISTANCE                     = 8;
        protected const int                     FRP_TTL                                 = 9;
        protected const int                     FRP_PACKET_COUNT                        = 10;
        protected const int                     FRP_VERSION                             = 12;
        protected const int                     FRP_PROTOCOL                            = 13;
        protected const int                     FRP_CHECKSUM_0                          = 14;
        protected const int                     FRP_CHECKSUM_1                          = 15;
        protected const int                     FRP_PACKET_LEN                          = 16;

        /// <summary>
        /// Codes for the sensor type byte in alarms and the switch values used by
        /// calc_threshold_level, calc_threshold_duration and calc_actual. threshold_type_to_int and
        /// threshold_type_to_string map the display names to and from 0 to 4.
        /// </summary>
        protected const int                     THRESHOLD_VTEMPERATURE_UPPER            = 0;
        protected const int                     THRESHOLD_VTEMPERATURE_LOWER            = 1;
        protected const int                     THRESHOLD_VLIGHT_LEVEL_UPPER            = 2;
        protected const int                     THRESHOLD_ACCELERATION_UPPER            = 3;
        protected const int                     THRESHOLD_VBATTERY                      = 4;
        /// <summary>
        /// An alarm or alarm-list entry with this type carries two 4-byte floats instead of level,
        /// duration and actual fields.
        /// </summary>
        protected const int                     THRESHOLD_BOX_DEPARTURE                 = 200;

        /// <summary>
        /// Defaults to EXACT. GetConfigFromLine sets OFFSET for firmware below 1.016, or otherwise
        /// uses the word the gateway returns for POSITION_REPORT_MODE.
        /// </summary>
        public string ValleVikPositionReportingMode { get; set; } = "EXACT";

        // Abstract Methods are implemented externally for each gateway model
        protected abstract bool CheckModelNumber(string model);
        /// <summary>
        /// handleLine calls these with the full line, prefix included, for lines starting with "U
        /// ", "S ", "M " and "* " respectively.
        /// </summary>
        protected abstract void handlePositionUpdateReport(string line);
        protected abstract void handleSensorReading(string line);
        protected abstract void handleSensorStatisticsReading(string line);
        protected abstract void handleSecurityIndication(string line);

        /// <summary>
        /// Used when the record's IP address or port is blank. A blank port also selects the
        /// default user name and password in place of the record's own.
        /// </summary>
        protected const string  DEFAULT_IP_ADDRESS  = "10.10.10.10";
        protected const int     DEFAULT_IP_PORT     = 8322;          // Just regular port 
        protected const string  DEFAULT_USERNAME    = "admin";
        protected const string  DEFAULT_PASSWORD    = "change";

        protected const int     UDP_DISCOVERY_PORT  = 8322;
        /// <summary>
        /// Reported as the handle for every reflash reply, since reflash commands bypass
        /// launch_command and receive no handle from the gateway.
        /// </summary>
        protected const int     REFLASH_COMMAND_HANDLE = -2;

        /// <summary>
        /// Reads the tag process mode from DeviceSettings and then picks the transport. The default
        /// port, which is also used when Port is blank, gets the socket client; any other port gets
        /// the SSH client.
        /// </summary>
        public ValleVikGatewayBase(Reader reader_record)
        { 
            _reader_record      = reader_record;
            _reader_model       = reader_record.ReaderModel;


            // Get Tag Process Mode from the device settings
            _tagProcessMode = retrieveProperty(TAG_PROCESS_MODE_NAME);
            // ProcessBatchMode is true only when the field reads exactly Batch; a missing or
            // different value gives single mode.
            this.ProcessBatchMode = _tagProcessMode == TAGPROCESSMODE_BATCH ? true : false;

            // Create a client based on the port
            if (get_IP_Port() == DEFAULT_IP_PORT) { _valleVikClient = new ValleVikSocketClient(); }
            else { _valleVikClient = new ValleVikSshClient(); }


            _valleVikClient.Disconnected    += _valleVikClient_Disconnected;
            _valleVikClient.InfoMessage     += _valleVikClient_InfoMessage;
            _valleVikClient.LineRead        += _valleVikClient_LineRead;
        }

        private void _valleVikClient_LineRead(string line)
        {
            // Runs before dispatch, so handshake replies such as serial and model lines also reach
            // handleLine afterwards.
            GetConfigFromLine(line);
            handleLine(line);
        }

        private void _valleVikClient_InfoMessage(object sender, string e)
        {
            NewInfoMessage?.Invoke(this, e);
        }

        private void _valleVikClient_Disconnected(object sender, EventArgs e)
        {
            Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Returns at once. The outcome arrives through the Connected event, raised from a
        /// thread-pool thread.
        /// </summary>
        public void Connect()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ReaderConnect));
        }

        /// <summary>
        /// Takes the device lock named after the record for the life of the connection. The lock is
        /// released here only when the attempt fails; otherwise Disconnect releases it.
        /// </summary>
        private void ReaderConnect(Object StateInfo)
        {
 	        _failure_reason     = null;
            _connected          = false;

            if (!DeviceLock.getDeviceLock(this, "READER->" + _reader_record.Name))
            {
                _failure_reason = "Device busy; please try again later";
            }
            else
            {
                try
                {
                    string ipAddress = get_IP_Address();
                    int ipPort = get_IP_Port();
                    string username = get_IP_Username();
                    string password = get_IP_Password();

                    if (_valleVikClient.Connect(ipAddress, ipPort, username,password))
                    { 
                        _connected = true;
                        // Reset before sending so that only the end of this handshake can release
                        // the wait below.
                        _attachedOK.Reset();
                        // Need to get the firmware version now.  If no response we are not connected to a gateway...
                        send_command("GET_GATEWAY_SN");
                        // The wait result is not checked. _connected stays true after 7 s without
                        // a reply, unless GetConfigFromLine clears it on a model mismatch during
                        // the wait.
                        _attachedOK.WaitOne(GET_FIRMWARE_INFO_TIMEOUT_MS, false);
                    }
                    else
                    {
                        _failure_reason = "Timeout";
                    }

                }
                catch (System.Exception ex)
                {
                    Trace.WriteLineIf(driver_trace.Enabled, "ValleVik Gateway Connection Error: " + ex.ToString());
                    _failure_reason = "ValleVik Gateway Connection Error: " + ex.Message;
                }
            }

            // This also covers the model-mismatch case, where GetConfigFromLine cleared _connected
            // while ReaderConnect was waiting.
            if (!_connected)
            {
                DeviceLock.releaseDeviceLock(this, "READER->" + _reader_record.Name);
            }
            
            // Raised for success and failure alike; _failure_reason is null on success.
            if (Connected != null)
            {
                try
                {
                    Connected(this, _connected, _failure_reason);
                }
                catch { }
            }
        }

        /// <summary>
        /// Steps through the handshake: GET_GATEWAY_SN, then either a serial reply or an ERR, then
        /// MODEL, then a firmware line, then for newer firmware POSITION_REPORT_MODE and its Result
        /// line. Each step is triggered by matching text anywhere in a line.
        /// </summary>
        private void GetConfigFromLine(string line)
        {
            if (initialized) { return; }

            // Gateways that do not know the serial-number command skip straight to MODEL, leaving
            // serialNumber null so that SerialNumber falls back to the record name.
            if (line.IndexOf("ERR - Unrecognized command GET_GATEWAY_SN") != -1)
            {
                send_command("MODEL");
                return;
            }

            if (line.IndexOf("@99 FF") != -1)
            {
                // Everything after the first four characters, such as a "@99 " reply prefix,
                // becomes the serial number.
                serialNumber = line.Substring(4);
                send_command("MODEL");
                return;
            }

            if (line.IndexOf("Firmware") != -1) { 

                // In a line such as "X Firmware 1.020", the word before the Firmware token (X) is
                // the model and the word after it (1.020) is the firmware version.
                var parameters = line.Split(' ');
                int position = Array.FindIndex(parameters, (x) => { return x.IndexOf("Firmware") == -1 ? false : true; });
                model = parameters[position - 1];
                firmware = parameters[position + 1];

                // Firmware 1.020 asks for the position report mode and leaves the handshake open
                // until its Result line arrives. Firmware 1.010 assumes OFFSET and ends the
                // handshake here.
                if (Convert.ToDouble(firmware) >= 1.016)
                {
                    send_command("POSITION_REPORT_MODE");
                } else
                {
                    initialized = true;
                    ValleVikPositionReportingMode = "OFFSET";
                    _attachedOK.Set();
                }

                // A mismatch disconnects the client and releases ReaderConnect's wait, so
                // Connected is raised with false and this message.
                if (!CheckModelNumber(model))
                {
                    _connected = false;
                    _failure_reason = string.Format("Gateway was initialized as {0} but model comes in as {1}", ValleVikType, model);
                    _valleVikClient.Disconnect();
                    _attachedOK.Set();
                    return;
                }

            } else if (line.IndexOf("Result") != -1)
            {
                // The word following Result is taken verbatim as the position reporting mode, and
                // the handshake ends.
                var param = line.Split(' ');
                int pos = Array.FindIndex(param, (x) => { return x.IndexOf("Result") == -1 ? false : true; });
                ValleVikPositionReportingMode = param[pos + 1];
                initialized = true;
                _attachedOK.Set();
            }
        }

        /// <summary>
        /// Releases the device lock even when not connected; the client is told to disconnect only
        /// if _connected is set.
        /// </summary>
        public void Disconnect()
        { 
            // Release the device lock
            DeviceLock.releaseDeviceLock(this, "READER->" + _reader_record.Name);
            if (_connected)
            {
                _valleVikClient.Disconnect();           
            }
        }

        // Discovery
        public void StartDeviceDiscovery()
        {
            // Discovery runs on a background thread, so it does not keep the process alive and
            // StartDeviceDiscovery returns at once.
            startDiscoverThread();
        }

        private void startDiscoverThread()
        {
            Thread    thDiscover  = new Thread(new ThreadStart(this.RunDiscovery));
            thDiscover.IsBackground = true;
            thDiscover.Start();
        }

        /// <summary>
        /// Listens for UDP datagrams until stopped and reports each distinct payload once, together
        /// with the sender's address. Any exception, including failure to bind the port, ends
        /// discovery and is reported through trace and NewInfoMessage.
        /// </summary>
        private void RunDiscovery()
        {
            _bDiscoveryStopRequested = false;

            try
            {
                List<string>    deviceList      = new List<string>();                
                // Binds DEFAULT_IP_PORT. If the port is already in use the constructor throws, and
                // the catch below ends discovery.
                UdpClient       rcvr            = new UdpClient(DEFAULT_IP_PORT);
                rcvr.EnableBroadcast            = true;
                IPEndPoint anyThing             = new IPEndPoint(IPAddress.Any, 0);

                while (!_bDiscoveryStopRequested)
                {
                    // Polling Available with a 100 ms sleep avoids a blocking Receive, so the stop
                    // flag is checked at least every 100 ms while no data is pending.
                    if (rcvr.Available > 0)
                    {
                        string      str;
                        using (MemoryStream mem = new MemoryStream( rcvr.Receive(ref anyThing) ))
                        {
                            using (StreamReader text = new StreamReader(mem))
                            {
                                str = text.ReadToEnd();
                            }
                        }

                        // Duplicates are judged by payload text alone, so the same text from two
                        // addresses is reported only for the first sender.
                        if (!deviceList.Contains(str))
                        {
                            deviceList.Add(str);
                            if (DeviceDiscovered != null)
                            {
                                try
                                {
                                    DeviceDiscovered(str, anyThing.Address.ToString());
                                }
                                catch { }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                rcvr.Close();
                rcvr = null;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "VALLEVIK Discovery Got Exception: " + ex.Message);
                if (NewInfoMessage != null) { try { NewInfoMessage(this, "VALLEVIK Discovery Got Exception: " + ex.Message); } catch { } }
            }
        }

        public void StopDeviceDiscovery()
        {
            // Only sets the flag. The discovery thread notices it on its next pass and then closes
            // the socket.
            _bDiscoveryStopRequested = true;
        }

        /// <summary>
        /// Called by subclasses. Data is dropped silently while auto mode is off, and the three
        /// sibling methods below use the same gate. Alarm, RSSI, firmware and command events in
        /// this class are raised regardless of it.
        /// </summary>
        protected void OnNewTags(TagObservation[] tao)
        {
            // Only send the tags out if the driver is reporting
            if (_bReporting)
                if (NewTags != null) { NewTags(this, tao); }
            
        }

        protected void OnNewSensorReading(int sequenceNumber, SensorReading sensorReading)
        {
            // Only send the tags out if the driver is reporting
            if (_bReporting)
                if (NewSensorReading != null) { NewSensorReading(this, sequenceNumber, sensorReading); }
        }

        protected void OnNewSecurityIndication(SecurityIndication securityIndication)
        {
            // Only send the tags out if the driver is reporting
            if (_bReporting)
                if (NewSecurityIndication != null) { NewSecurityIndication(this, securityIndication); }
        }


        /// <summary>
        /// The event passes on the sequence number and statistics; tagId is not part of it.
        /// </summary>
        protected void OnNewSensorStatistics(string tagId, int sequenceNumber, SensorStat sensorStat)
        {
            // Only send the tags out if the driver is reporting
            if (_bReporting)
                if (NewSensorStatistics != null) { NewSensorStatistics(this, sequenceNumber, sensorStat); }
        }

        /// <summary>
        /// Dispatches on the line prefix; empty lines and lines with no known prefix are ignored.
        /// Any exception from a handler is caught here and reported through trace and
        /// NewInfoMessage, so one malformed line does not stop the read loop.
        /// </summary>
        protected void handleLine(string line)
        {
            try
            {
                if (line.Length > 0)
                {
                    if (line.StartsWith("S "))       { handleSensorReading(line); }
                    else if (line.StartsWith("M ")) { handleSensorStatisticsReading(line); }
                    else if (line.StartsWith("A ")) { handleAlarmIndication(line); }
                    else if (line.StartsWith("R ")) { handleRssiMeasurement(line); }
                    else if (line.StartsWith("U ")) { handlePositionUpdateReport(line); }
                    else if (line.StartsWith("F ")) { handleFirmwareUpgradeMessage(line); }
                    else if (line.StartsWith("* ")) { handleSecurityIndication(line); }
                    else if (line.StartsWith("@") || (line.StartsWith("ERR"))) {
                        // Both "@handle ..." replies and ERR lines go here; an ERR line is taken
                        // as the reply to the pending launch_command.
                        handleCommandResponse(line); 
                    } else if (line.StartsWith(":"))
                    {
                        handleGatewayReflashResponse(line);
                    }
                }
            }
            catch(Exception ex)
            {
                Trace.WriteLineIf(driver_trace.Enabled, "VALLEVIK Line Handler Got Exception: " + ex.Message);
                if (NewInfoMessage != null) { try { NewInfoMessage(this, "VALLEVIK Line Handler Got Exception: " + ex.Message); } catch { } }
            }
        }

        /// <summary>
        /// Reports each ":" reply from gateway_reflash and the gateway_* calls as a final response
        /// with handle -2. Success is false only when the line starts with ":ERR".
        /// </summary>
        protected void handleGatewayReflashResponse(string line)
        {
            if (NewCommandResponse != null)
            {
                bool success = line.StartsWith(":ERR") ? false : true;
                bool final = true;

                try
                {
                    NewCommandResponse(this, REFLASH_COMMAND_HANDLE, success, final, line, line);
                }
                catch{ }
            }
        }

        protected void handleFirmwareUpgradeMessage(string line)
        {
            // Example: F 0100010000Z0010000738200700010025
            string[]        parts = line.Split();
            // Split() with no arguments splits on whitespace, so exactly the F prefix and one
            // 32-character payload are required.
            if (parts.Length != 2 || parts[0] != "F" || parts[1].Length != 32) { throw new Exception("ValleVik Firmware Upgrade Message String Error: " + line); }

            string      relativeMessage = parts[1];
            // The tag id is characters 8 to 13 of the payload, and the checksum is the two hex
            // characters at FRP_CHECKSUM_0, that is position 14.
            string      tagId           = relativeMessage.Substring(8, 6);
            int         checksum        = Convert.ToInt32(relativeMessage.Substring( FRP_CHECKSUM_0, 2), 16);
            // Four hex characters stored low byte first: "0A01" is swapped to "010A", which is
            // 266.
            int         toc             = Convert.ToInt32(swap_bytes(relativeMessage.Substring(20, 4)), 16);
            // The version is the two hex characters at AP_PACKET_LEN_A16, that is position 24.
            int         version         = Convert.ToInt32(relativeMessage.Substring(AP_PACKET_LEN_A16, 2), 16);


            if (NewFirmwareUpgradeMessage != null)
            {
                try
                {
                    NewFirmwareUpgradeMessage(this, tagId, checksum, toc, version);
                }
                catch { }
            }
        }

        protected void handleRssiMeasurement(string line)
        {
            // Example: R 000001R92511F00242002OK
            string[]        parts = line.Split();
            // The payload must be exactly 16 characters; the sender is its first 6 characters.
            if (parts.Length != 2 || parts[0] != "R" || parts[1].Length != 16) { throw new Exception("ValleVik RSSI String Error: " + line); }

            string      relativeMessage = parts[1];
            string      senderTagId     = relativeMessage.Substring(0, 6);
            // Reads the two hex characters at FRP_VERSION (position 12) and converts them through
            // calc_rssi.
            int         rssi            = Convert.ToInt32(calc_rssi(relativeMessage.Substring(FRP_VERSION, 2)));
            if (NewRssiMeasurement != null)
            {
                try
                {
                    NewRssiMeasurement(this, senderTagId, rssi);
                }
                catch { }
            }
        }

        protected void handleAlarmIndication(string line)
        {
            // Example:  A 000001000001001625C114C90200F09704F00000000000017000

            string[]        parts = line.Split();
            // Payloads of 44 or 48 characters are accepted, and only characters up to position 37
            // are read below.
            if ( parts.Length != 2 || parts[0] != "A" || ((parts[1].Length != 44) && (parts[1].Length != 48))) { throw new Exception("ValleVik Alarm String Error: " + line); }
            string       relativeMessage = parts[1];
            // The tag id is characters 8 to 13, the sequence number is the hex pair at position
            // 14, and the sensor type is the hex pair at position 20.
            string      tagId           = relativeMessage.Substring(8, 6);
            int         sequenceNumber  = Convert.ToInt32(relativeMessage.Substring(FRP_CHECKSUM_0, 2), 16);
            int         sensorType      = Convert.ToInt32(relativeMessage.Substring(20, 2), 16);
            if ( sensorType == THRESHOLD_BOX_DEPARTURE)
            {
                // Four hex pairs at positions 22 to 29 become the bytes of a float in the order
                // they appear, decoded by BitConverter using the machine's byte order. Positions
                // 30 to 37 give the second value in the same way.
                double leftEdge         = BitConverter.ToSingle(new byte[]{ (byte)Convert.ToInt32(relativeMessage.Substring(22, 2), 16),
                                                                            (byte)Convert.ToInt32(relativeMessage.Substring(AP_PACKET_LEN_A16, 2), 16),
                                                                            (byte)Convert.ToInt32(relativeMessage.Substring(26, 2), 16), 
                                                                            (byte)Convert.ToInt32(relativeMessage.Substring(28, 2), 16)}, 0);

                double bottomEdge       = BitConverter.ToSingle(new byte[]{ (byte)Convert.ToInt32(relativeMessage.Substring(30, 2), 16),
                                                                            (byte)Convert.ToInt32(relativeMessage.Substring(32, 2), 16),
                                                                            (byte)Convert.ToInt32(relativeMessage.Substring(34, 2), 16), 
                                                                            (byte)Convert.ToInt32(relativeMessage.Substring(36, 2), 16)}, 0);
                if (NewAlarmIndication != null)
                {
                    // Box Departure Event
                    string          reason          = string.Format("Box Departure. Position was {0:F3} {1:F3}", leftEdge, bottomEdge);
                    try
                    {
                        NewAlarmIndication(this, tagId, sequenceNumber, "Box Departure", reason);
                    }
                    catch { }
                }
            }
            else
            {
                // The level is characters 22 to 25, the duration 26 to 29 and the actual value 30
                // to 37, each decoded for the sensor type. A type outside 0 to 4 throws, and
                // handleLine catches it.
                string          levelValue      = calc_threshold_level(relativeMessage.Substring(22, 4), sensorType);
                string          durationValue   = calc_threshold_duration(relativeMessage.Substring(26, 4), sensorType);
                string          actualValue     = calc_actual(relativeMessage.Substring(30, 8), sensorType);

                if (NewAlarmIndication != null)
                {
                    // For example: "Light Level Upper (Lx) threshold exceeded. Threshold value was
                    // 240.0Lx for 80.0 seconds. Actual value was 250.0Lx".
                    string          reason          = string.Format("{0} threshold exceeded. Threshold value was {1} for {2} seconds. Actual value was {3}", threshold_type_to_string(sensorType), levelValue, durationValue, actualValue);
                    try
                    {
                        NewAlarmIndication(this, tagId, sequenceNumber, threshold_type_to_string(sensorType), reason);
                    }
                    catch (Exception) { }
                }
            }

        }

        /// <summary>
        /// Handles three cases. An ERR line ends the pending launch_command with an error, a Queued
        /// reply hands the new handle to launch_command, and any other reply is decoded with the
        /// command type recorded for its handle.
        /// </summary>
        protected void handleCommandResponse(string line)
        {
            if (line.StartsWith("ERR"))
            {
                // No handle can be read from an ERR line, so the sentinel tells launch_command to
                // throw with this line's text.
                _commandHandle      = SYNTAX_ERROR;
                _cmd_syntax_error   = line;
                _commandHandleOK.Set();
                return;
            }

            int             firstBlank      = line.IndexOf(' ');
            int             commandHandle;
            string          message         = string.Empty;
            if (firstBlank != -1)
            {
                // For "@12 Queued", firstBlank is 3, the handle is Substring(1, 2) = 12 and the
                // message is "Queued". A non-numeric handle throws from Convert.ToInt32.
                commandHandle = Convert.ToInt32(line.Substring(1, firstBlank - 1));
                message = line.Substring(firstBlank + 1);
            } else
            {
                throw new Exception("Error in command response parsing");
            }

            // The test matches Queued anywhere in the line, not only as the message word.
            if (line.Contains("Queued"))
            {
                _commandHandle = commandHandle;
                _commandHandleOK.Set();
                // Hold up processing the next command until I handle DB record updates for sensor settings
                _commandRecordsUpdatedOK.Reset();
                // Blocks the read thread for up to 3 s until launch_command has stored the command
                // type for this handle. That way a fast follow-up reply for the same handle finds
                // its entry in _current_commands.
                _commandRecordsUpdatedOK.WaitOne(RECORD_UPDATE_TIMEOUT_MS, false);
                return;
            }

            // Replies are decoded only while someone subscribes; otherwise they are dropped
            // without a lookup.
            if (NewCommandResponse != null)
            {
                string          commandType     = string.Empty;
                if (_current_commands.ContainsKey(commandHandle))
                {
                    commandType = _current_commands[commandHandle];
                } else
                {
                    // A reply for a handle that launch_command never recorded ends here;
                    // handleLine catches the exception and reports it as an info message.
                    throw new Exception("Command type lookup failed when processing command response");
                }

                bool            success         = check_success(commandType, message);
                bool            final           = check_final(commandType, message);
                string          reformattedMsg  = reformat(commandType, commandHandle, message);

                try
                {
                    NewCommandResponse(this, commandHandle, success, final, reformattedMsg, reformattedMsg);
                }
                catch { }
            }
        }

        /// <summary>
        /// Only the exact message Timeout counts as a failure; commandType is not consulted.
        /// </summary>
        protected bool check_success(string commandType, string message)
        {
            if (message.Equals("Timeout"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get Alarms and Fast Poll reply with several lines, so only a message containing Complete
        /// or Timeout is marked final. Every other command type is final on its first reply.
        /// </summary>
        protected bool check_final(string commandType, string message)
        {
            if ((commandType == "Get Alarms") || (commandType == "Fast Poll"))
            {
                if (message.Contains("Complete") || message.Contains("Timeout"))
                {
                    return true;
                } else
                {
                    return false;
                }
            } else
            {
                return true;
            }
        }

        /// <summary>
        /// Builds "TSET tag code level duration", with level and duration as swapped four-digit
        /// hex. For example, Acceleration Upper (g) at 2 g for 2 s sends "TSET tag AU 4000 1A00".
        /// An unknown type throws before anything is sent.
        /// </summary>
        public int set_threshold(string tagId, string thresholdType, double level, int duration_secs)
        {
            string          cmdType         = threshold_type_to_command(thresholdType);
            string          hexLevel        = convert_to_hex_level(thresholdType, level);
            string          hexDuration     = convert_to_hex_duration(thresholdType, duration_secs);
            string          commandLine     = string.Format("TSET {0} {1} {2} {3}", tagId, cmdType, hexLevel, hexDuration);

            return (launch_command(commandLine, "Set Threshold"));
        }

        public int get_threshold(string tagId, string thresholdType)
        {
            string          cmdType         = threshold_type_to_command(thresholdType);
            string          commandLine     = string.Format("TGET {0} {1}", tagId, cmdType);
            int             commandHandle   = launch_command(commandLine, "Get Threshold");

            // reformat looks the threshold type up by this handle, and uses Temperature Lower (°C)
            // when no entry is present.
            _threshold_parms[commandHandle] = thresholdType;

            return commandHandle;
        }

        /// <summary>
        /// The replies form a stream: each Result line is decoded by ParseGetAlarms, and only a
        /// Complete or Timeout reply is flagged final.
        /// </summary>
        public int get_alarms(string tagId)
        {
            string          commandLine     = string.Format("ALARMS {0}", tagId);

            return (launch_command(commandLine, "Get Alarms"));
        }

        public int clear_alarms(string tagId)
        {
            string          commandLine     = string.Format("CLEAR {0}", tagId);

            return (launch_command(commandLine, "Clear Alarms"));
        }

        /// <summary>
        /// Only the exact strings Off, On and Snoop are accepted; thresholdDbm is left out of the
        /// command for Off.
        /// </summary>
        public int set_security(string security_mode, int thresholdDbm)
        {
            string          commandLine = string.Empty;
            if      (security_mode == "Off")  { commandLine = "SECURITY OFF"; }
            else if (security_mode == "On")   { commandLine = string.Format("SECURITY ON {0}", thresholdDbm); }
            else if (security_mode == "Snoop"){ commandLine = string.Format("SECURITY SNOOP {0}", thresholdDbm); }
            else { throw new Exception("Unexpected value for security mode: " + security_mode); }

            return launch_command(commandLine, "Set Security");
        }

        public int fixed_relay(string tagId, bool bEnabled)
        {
            // With bEnabled false this sends "FIXED_RELAY tag OFF", taking the word from
            // SECURITY_MODE_DEFAULT.
            string          commandLine     = string.Format("FIXED_RELAY {0} {1}", tagId, bEnabled ? "ON" : SECURITY_MODE_DEFAULT);

            return launch_command(commandLine, "Fixed Relay");
        }

        public int accel_sensor(string tagId, bool bEnabled)
        {
            string          commandLine     = string.Format("ACCEL_SENSOR {0} {1}", tagId, bEnabled ? "ON" : SECURITY_MODE_DEFAULT);

            return launch_command(commandLine, "Accel Sensor");
        }

        public int shutdown()
        {
            string          commandLine     = "SHUTDOWN";

            return launch_command(commandLine, "Shutdown");
        }

        public int resume()
        {
            string          commandLine     = "RESUME";

            return launch_command(commandLine, "Resume");
        }

        /// <summary>
        /// The base class only throws; overrides supply the command. The same holds for set_box and
        /// set_dwell_time.
        /// </summary>
        public virtual int set_position(string tagId, double x, double y, int z, string position_type)
        {
            throw new NotSupportedException("Method not implement.");
        }

        public int fast_poll()
        {
            string          commandLine     = string.Format("POLL");

            return launch_command(commandLine, "Fast Poll");
        }

        public int get_position(string tagId)
        {
            string          commandLine     = string.Format("GET_POSITION {0}", tagId);

            return launch_command(commandLine, "Get Position");
        }

        /// <summary>
        /// The display name is replaced by its short code before formatting. For example, "MSE
        /// Minimization" with tuning 0.5 and floors 3 and 1 sends "ALGORITHM tag M 0.5 3 1".
        /// </summary>
        public int set_algorithm(string tagId, string algorithm_type, double tuning, int max_floor, int min_floor)
        {
            algorithm_type = convert_algorithm_type_to_char(algorithm_type);

            string          commandLine     = string.Format("ALGORITHM {0} {1} {2} {3} {4}", tagId, algorithm_type, tuning, max_floor, min_floor);

            return launch_command(commandLine, "Set Algorithm");
        }

        public virtual int set_box(string tagId, double origin_x, double origin_y, double width, double height)
        {
            throw new NotSupportedException("Method Not implemented.");
        }


        public int set_network_calibration(string offset, string scale)
        {
            // Both values are sent exactly as given, with no checks on their format.
            string          commandLine     = string.Format("SET_NW_CAL {0} {1}", offset, scale);

            return launch_command(commandLine, "Set Network Calibration");
        }

        public int get_network_calibration()
        {
            string          commandLine     = string.Format("GET_NW_CAL");

            return launch_command(commandLine, "Get Network Calibration");
        }

        public int set_reporting_interval(string reporting_interval)
        {
            string          commandLine     = string.Format("SET_REPORT_INT {0}", reporting_interval);

            return launch_command(commandLine, "Set Reporting Interval");
        }

        public int get_reporting_interval()
        {
            string          commandLine     = string.Format("GET_REPORT_INT");

            return launch_command(commandLine, "Get Reporting Interval");
        }


        public int rssi_test(string tagId)
        {
            string          commandLine     = string.Format("RSSI_TEST {0}", tagId);

            return launch_command(commandLine, "Rssi Test");
        }

        public int buzz(string tagId)
        {
            string          commandLine     = string.Format("BUZZ {0} ON", tagId);

            return launch_command(commandLine, "Buzz");
        }

        public int reset_tag(string tagId)
        {
            string          commandLine     = string.Format("RESET_TAG {0}", tagId);

            return launch_command(commandLine, "Reset Tag");
        }


        public virtual int set_dwell_time(string tagId, int seconds)
        {
            throw new NotSupportedException("Method not implemented.");
        }

        public int fixed_neighbor_report(string tagId)
        {
            string          commandLine     = string.Format("FN_REPORT {0}", tagId);

            return launch_command(commandLine, "Fixed Neighbor Report");
        }

        /// <summary>
        /// F_INIT, F_SEND and F_ROLLOVER each go through launch_command and return their own
        /// handle; their replies are treated as final on first arrival.
        /// </summary>
        public int firmware_upgrade_initialize(int version)
        {
            string commandLine = string.Format("F_INIT {0}", version);

            return launch_command(commandLine, "Firmware Update Initialize");
        }

        public int firmware_upgrade_send_block(int version, int block_number, string block)
        {
            string commandLine = string.Format("F_SEND {0} {1} {2}", version, block_number, block);

            return launch_command(commandLine, "Firmware Update Send Block");
        }

        public int firmware_upgrade_rollover(int version, int total_blocks, int checksum)
        {
            string commandLine = string.Format("F_ROLLOVER {0} {1} {2}", version, total_blocks, checksum);

            return launch_command(commandLine, "Firmware Update Rollover");
        }

        public int get_model()
        {
            string          commandLine     = string.Format("MODEL");

            return launch_command(commandLine, "Get Model");
        }

        public int reset_network()
        {
            string          commandLine     = string.Format("RESET_NW");

            return launch_command(commandLine, "Reset Network");
        }

        /// <summary>
        /// The REFLASH command and the gateway_* calls below write directly, without the mutex, a
        /// connection check or a handle wait. Their ":" replies come back through
        /// handleGatewayReflashResponse.
        /// </summary>
        public void gateway_reflash(string password)
        {
            send_command("REFLASH " + password);
        }

        public void gateway_program(int block_number, string block)
        {
            // Block numbers are zero-padded to four digits, so block 7 is sent as ">P 0007 "
            // followed by the block.
            string number = Convert.ToString(block_number).PadLeft(4, '0');
            send_command(">P " + number + " " + block);
        }

        public void gateway_check(int block_number)
        {
            string number = Convert.ToString(block_number).PadLeft(4, '0');
            send_command(">C " + number);
        }

        public void gateway_version()
        {
            send_command(">V");
        }

        public void gateway_boot()
        {
            send_command(">B");
        }

        // Command Helpers
        protected int launch_command(string command_line, string command_type)
        {
            // Checked before the mutex so that a call on a disconnected gateway fails at once
            // instead of waiting 30 s.
            if (!_connected)
            {
                throw new Exception(string.Format("Attempt to issue {0} on an unconnected gateway",command_type));
            }

            // Holding the mutex across send, wait and record keeps _commandHandle tied to this
            // call's reply.
            _command_mutex.WaitOne();
            try
            {
                // Reset before sending so that a signal left over from an earlier reply cannot
                // satisfy this wait.
                _commandHandleOK.Reset();
                send_command(command_line);

                if (!_commandHandleOK.WaitOne(CMD_TIMEOUT_MS, false))
                {
                    throw new Exception("Timeout waiting for gateway to respond");
                }

                // On an ERR reply the records event is still set before throwing, so the read
                // thread is released whichever path it took.
                if (_commandHandle == SYNTAX_ERROR && !String.IsNullOrEmpty(_cmd_syntax_error))
                {
                    _commandRecordsUpdatedOK.Set();
                    throw new Exception(_cmd_syntax_error);
                }

                // The type is stored before _commandRecordsUpdatedOK is set, and the order
                // matters. The read thread resumes only after that point, so its next reply for
                // this handle can be looked up.
                _current_commands[_commandHandle] = command_type;
                _commandRecordsUpdatedOK.Set();
                // Pass back command handle so it could be used by our clients
                return _commandHandle;
            }
            finally
            {
                _command_mutex.ReleaseMutex();  // Allow other reader operations to take place.
            }
        }

        protected void send_command(string command_line)
        {
            // A line beginning "REFLASH " is traced with its argument masked; the client still
            // receives the full line.
            string traced = command_line.StartsWith("REFLASH ") ? "REFLASH ****" : command_line;
            Trace.WriteLineIf(driver_trace.Enabled, "ValleVik Sent: "  + traced);
            _valleVikClient.WriteLine(command_line);
        }

        /// <summary>
        /// Maps display names to the gateway's algorithm codes; any other name throws.
        /// </summary>
        protected string convert_algorithm_type_to_char(string algorithm_type)
        {
            if (algorithm_type == "MSE Minimization")   { return "M"; }
            if (algorithm_type == "3D")                 { return "3"; }
            if (algorithm_type == "None")               { return "N"; }
            if (algorithm_type == "Nearest Fixed")      { return "NF"; }
            if (algorithm_type == "Directional")        { return "D"; }
            if (algorithm_type == "Line")               { return "L"; }

            throw new Exception("Unexpected value for algorithm type");
        }

        /// <summary>
        /// Maps display names to one-letter position codes; any other name throws.
        /// </summary>
        protected string convert_position_type_to_char(string position_type)
        {
            if (position_type == "Fixed")               { return "F"; }
            if (position_type == "Estimated")           { return "E"; }
            if (position_type == "Unknown")             { return "U"; }

            throw new Exception("Unexpected value for position type");
        }

        /// <summary>
        /// Selects the unit conversion by display name; any other name throws.
        /// </summary>
        protected string convert_to_hex_level(string thresholdType, double level)
        { 
            switch(thresholdType)
            {
                case "Temperature Lower (°C)":
                case "Temperature Upper (°C)":      return convert_to_hex_temperature_level(level);
                case "Acceleration Upper (g)":      return convert_to_hex_acceleration_level(level);
                case "Light Level Upper (Lx)":      return convert_to_hex_light_level(level);
                case "Battery Lower (V)":           return convert_to_hex_battery_level(level);
            }

            throw new Exception("Threshold not supported for this gateway model");

        }

        protected string convert_to_hex_temperature_level(double temperatureDegC)
        {
            //  1.2 becomes 1024
            int         value       = Convert.ToInt32(TemperatureLookup.lookupGainTwoVoltage(temperatureDegC) / VOLTAGE_REF * ADC_MAX_VALUE);
            return swap_bytes(string.Format("{0:X4}", value));
        }

        protected string convert_to_hex_acceleration_level(double g_level)
        {
            // g level becomes A/D count in hex
            int         value       = Convert.ToInt32(Math.Round(g_level * g_level * G_SCALE));

            return swap_bytes(string.Format("{0:X4}", value));
        }

        protected string convert_to_hex_light_level(double light_level_lux)
        {
            // Convert Lx into Voltage, then into Hex Count 
            // STEP 1 - Convert Lx to Amps
            double      microAmps       = light_level_lux / LUX_PER_MICROAMP;

            // STEP 2 - Convert Amps to Resistance
            double      resistance      = TEN_K_RESISTOR;

            // STEP 3 - Convert Resistance to Voltage
            double      voltage         = (microAmps / MICROAMPS_PER_AMP) * resistance;

            // For 240 lux: 120 µA, then 120 / 1,000,000 × 10,000 = 1.2 V, then 1.2 / 1.2 × 1024 =
            // 1024, which is "0400" and is sent as "0004".
            int         a_to_d_count    = Convert.ToInt32(voltage / VOLTAGE_REF * ADC_MAX_VALUE);

            return swap_bytes(string.Format("{0:X4}", a_to_d_count));
        }

        protected string convert_to_hex_battery_level(double volts)
        {
            // 1.2 becomes 1024
            if (volts != 0) {
                // The count is inversely proportional to voltage. For 3.0 V, 1.2 / 3.0 × 1024 =
                // 409.6 rounds to 410, which is "019A" sent as "9A01"; 0 V would divide by zero,
                // so it throws instead.
                int value = Convert.ToInt32(VOLTAGE_REF / volts * ADC_MAX_VALUE);
                return swap_bytes(string.Format("{0:X4}", value));
            }
            else
            {
                throw new Exception("Error in battery level conversion");
            }
        }

        protected string threshold_type_to_command(string thresholdType)
        {
            // Same result as THRESHOLD_type_to_command, which it calls directly.
            return THRESHOLD_type_to_command(thresholdType);
        }
        protected string THRESHOLD_type_to_command(string thresholdType)
        {
            // Maps display names to the two-letter codes used in TSET and TGET; any other name
            // throws.
            switch(thresholdType)
            {
                case "Temperature Lower (°C)":
                    return "TU";
                case "Temperature Upper (°C)":
                    return "TL";
                case "Acceleration Upper (g)":
                    return "AU";
                case "Light Level Upper (Lx)":
                    return "LU";
                case "Battery Lower (V)":
                    return "BU";
            }

            throw new Exception("Threshold not supported for this gateway model");
        }

        protected string convert_to_hex_duration(string thresholdType, int duration_secs)
        {
            // A zero duration is sent as "0000" and skips the +1 applied below.
            if (duration_secs == 0) { return string.Format("{0:X4}", 0); }

            // values are little endian! THIS WILL ALWAYS BE OFF BY 1, THEREFORE ADD 1 TO DURATION WHEN SAVING
            switch(thresholdType)
            {
                case "Temperature Lower (°C)":
                case "Temperature Upper (°C)":
                // Integer division truncates before the +1. For example, 64 s becomes 4 + 1 = 5
                // ("0500"), and 20 s becomes 1 + 1 = 2.
                case "Light Level Upper (Lx)":  return swap_bytes(string.Format("{0:X4}", (duration_secs / 16) + 1));
                // For 7200 s: 7200 / 3600 + 1 = 3, which calc_threshold_duration reads back as
                // 10800.0 s.
                case "Battery Lower (V)":       return swap_bytes(string.Format("{0:X4}", (duration_secs / PIC_REPORTING_INTERVAL_SECS) + 1));
                // 2 s gives 2000 / 80 + 1 = 26, read back by calc_threshold_duration as 26 * 80 / 1000
                // = 2.08 s.
                case "Acceleration Upper (g)":  return swap_bytes(string.Format("{0:X4}", (duration_secs * (int)MS_PER_SECOND / ADXL345_SENSOR_INTERVAL_MS) + 1));
            }

            throw new Exception("Threshold not supported for this gateway model");

        }

        protected int calc_rssi(string rawRssi)
        {
            // The raw byte is a signed 8-bit value. For example, "A0" = 160 becomes -96 and then
            // -141 after the offset, while "10" = 16 gives -29.
            int     reading = Convert.ToInt32(rawRssi, 16);
            if (reading >= 128) { reading = reading - 256; }
            return reading - RSSI_OFFSET; 
        }

        protected bool is_jennic_temperature(string data)
        {
            // True when the second four-character field is zero, the same case that calc_temp
            // hands to jennic_temperature_calculation.
            return ( Convert.ToInt32(swap_bytes(data.Substring(4, 4)), 16) == 0 );
        }

        protected virtual double calc_temp(string data)
        {
            // a d to temperature conversion
            // 1024  becomes 1.2V
            // 307.2 becomes 0.36 V
            //  -50  corresponds to 307.2 decimal 
            //  150  corresponds to 1.2 decimal 
            //===========================================================
            string      LitEndianTemp       = swap_bytes(data.Substring(0, 4));     // STRING
            // Input is eight hex characters: the temperature count followed by the op-amp
            // reference count, each stored low byte first.
            string      LitEndianOpAmp      = swap_bytes(data.Substring(4, 4));     // STRING
            int         reading_temperature = Convert.ToInt32(LitEndianTemp, 16);   // INTEGER
            int         reading_opamp       = Convert.ToInt32(LitEndianOpAmp, 16);  // INTEGER

            // these are jennic built in temperature registry
            if (reading_opamp == 0) { return jennic_temperature_calculation(reading_temperature); }

            // We've had some manufacturing issues with units reporting 0 for temperature.  We see correct values
            // for light level and battery, but always 0 for temperature.  This may or may not be additional damage
            // done to the hardware after launch. On version 4.0.8 of the driver, I have changed the behaviour to
            // report 0 degrees C as the ambient temperature when there is an external ADC temperature reading, but
            // the reading is 0.  This is to respond appropriately to threshold violations when under-reporting.
            if (reading_temperature == 0) { return 0.0; }


            
            // this is gain 2 op amp (vmax / vgain)
            double vgain    = 0.0;
            // The op-amp count scales the reference. A count of 1024 gives a gain of 1.2, so a
            // temperature count of 512 gives 0.6 V for the lookup.
            if (reading_opamp > 0) { vgain = ((VOLTAGE_REF * 1024) / (double)reading_opamp); }

            return TemperatureLookup.lookupGainTwoTemperature((vgain * (double)reading_temperature) / ADC_MAX_VALUE);
        }

        protected double jennic_temperature_calculation(int reading_temperature)
        {
            // Treats the count as signed 16-bit, so 65526 becomes -10, returned directly as
            // degrees.
            if (reading_temperature >= 32768) { reading_temperature -= 65536; }
            return (double)reading_temperature;
        }


        /// <summary>
        /// Only Get Threshold and Get Alarms replies are rewritten into pipe-separated results;
        /// every other reply passes through unchanged.
        /// </summary>
        protected string reformat(string commandType, int commandHandle, string message)
        {
            if (commandType == "Get Threshold")
            {
                string          lookup      = "Temperature Lower (°C)";
                if (_threshold_parms.ContainsKey(commandHandle))
                {
                    lookup = _threshold_parms[commandHandle];
                }

                return ParseGetThreshold(lookup, message);
            } else if (commandType == "Get Alarms")
            {
                return ParseGetAlarms(message);
            } else
            {
                return message;
            }
        }

        /// <summary>
        /// Expects "Result LLLL DDDD" with exactly three words, and returns "Result|level|duration"
        /// in display units, such as "Result|240.0Lx|80.0". Anything else throws, and handleLine
        /// reports the exception.
        /// </summary>
        protected string ParseGetThreshold(string thresholdType, string message)
        {
            if (message.Contains("Result"))
            {
                string[]        parts       = message.Split();

                if ((parts.Length == 3) && parts[0].Equals("Result"))
                {
                    int         thresholdTypeValue = threshold_type_to_int(thresholdType);
                    string      levelValue      = calc_threshold_level(parts[1], thresholdTypeValue);
                    string      durationValue   = calc_threshold_duration(parts[2], thresholdTypeValue);
                    return string.Format("Result|{0}|{1}", levelValue, durationValue);
                } else
                {
                    throw new Exception("Error in parse of get threshold results");
                }
            } else
            {
                // <code> Syntax Error Message from the GetThreshold (This is a bit confusing)
                throw new Exception("Error in parse of get threshold results");
            }
        }

        /// <summary>
        /// The inverse of threshold_type_to_string, mapping display names to the THRESHOLD_ codes;
        /// any other name throws.
        /// </summary>
        protected int threshold_type_to_int(string thresholdType)
        {
            switch(thresholdType)
            {
                case "Temperature Lower (°C)":      return 1; //THRESHOLD_VTEMPERATURE_LOWER;
                case "Temperature Upper (°C)":      return 0; //THRESHOLD_VTEMPERATURE_UPPER;
                case "Acceleration Upper (g)":      return 3; //THRESHOLD_ACCELERATION_UPPER;
                case "Light Level Upper (Lx)":      return 2; //THRESHOLD_VLIGHT_LEVEL_UPPER;
                case "Battery Lower (V)":           return 4; //THRESHOLD_VBATTERY;
            }

            throw new Exception("Threshold not supported for this gateway model");
        }

        /// <summary>
        /// A Result entry is 26 characters: an 8-character timestamp, a 2-character type, and then
        /// either two floats (for box departure) or a 4-character level, a 4-character duration and
        /// an 8-character actual value. A Complete message is passed through unchanged, and
        /// anything else throws.
        /// </summary>
        protected string ParseGetAlarms(string message)
        {
            if (message.Contains("Result"))
            {
                string[]        parts   = message.Split();
                if ( (parts.Length == 2) && parts[0].Equals("Result") && (parts[1].Length == 26))
                {
                    string      ts      = parts[1];
                    string      timeStamp           = calc_timestamp(ts.Substring(0, 8));
                    int         thresholdType       = Convert.ToInt32(ts.Substring(8, 2), 16);
                    string      levelValue;
                    string      durationValue;


                    if (thresholdType == THRESHOLD_BOX_DEPARTURE)
                    {
                        // The bytes are taken in string order from positions 10 to 17 and 18 to 25
                        // and decoded by BitConverter, then formatted to three decimals.
                        double leftEdge         = BitConverter.ToSingle(new byte[]{ (byte)Convert.ToInt32(ts.Substring(10, 2), 16),(byte)Convert.ToInt32(ts.Substring(12, 2), 16),(byte)Convert.ToInt32(ts.Substring(14, 2), 16), (byte)Convert.ToInt32(ts.Substring(16, 2), 16)}, 0);
                        double bottomEdge       = BitConverter.ToSingle(new byte[]{ (byte)Convert.ToInt32(ts.Substring(18, 2), 16),(byte)Convert.ToInt32(ts.Substring(20, 2), 16),(byte)Convert.ToInt32(ts.Substring(22, 2), 16), (byte)Convert.ToInt32(ts.Substring(24, 2), 16)}, 0);
                        return string.Format("Result|{0}|Box Departure|{1:F3}|{2:F3}", timeStamp, leftEdge, bottomEdge);
                    }
                    else
                    {
                        levelValue          = calc_threshold_level(ts.Substring(10, 4), thresholdType);
                        durationValue       = calc_threshold_duration(ts.Substring(14, 4), thresholdType);

                        string      actual = calc_actual(ts.Substring(18, 8), thresholdType);
                        // For example: "Result|time|Light Level Upper
                        // (Lx)|Level=240.0Lx|Duration=80.0|Actual=250.0Lx".
                        return string.Format("Result|{0}|{1}|Level={2}|Duration={3}|Actual={4}", timeStamp, threshold_type_to_string(thresholdType), levelValue, durationValue, actual);
                    }
                } else
                {
                    throw new Exception("Problem parsing alarms result");
                }
            }
            else if (message.Contains("Complete"))
            {
                return message;
            }
            else
            {
                throw new Exception("Problem parsing alarms result");
            }
        }

        protected string calc_threshold_level(string rawThresholdLevel, int threshold_type)
        {
            // The four hex characters are swapped to big-endian before parsing, so "0004" reads as
            // 1024.
            int     reading_voltage_ref     = Convert.ToInt32(swap_bytes(rawThresholdLevel), 16);
            switch(threshold_type)
            {
                case THRESHOLD_VTEMPERATURE_LOWER:
                case THRESHOLD_VTEMPERATURE_UPPER:
                    double vVso = (VOLTAGE_REF * (double)(reading_voltage_ref) / ADC_MAX_VALUE); 
                    return string.Format("{0:F1}°C", TemperatureLookup.lookupGainTwoTemperature(vVso));
                        
                case THRESHOLD_ACCELERATION_UPPER:
                    // The raw, unswapped string is passed on because calc_acceleration does its
                    // own swap.
                    return string.Format("{0:F3}g", calc_acceleration(rawThresholdLevel));

                case THRESHOLD_VLIGHT_LEVEL_UPPER:
                    double voltage = (VOLTAGE_REF * (double)(reading_voltage_ref) / ADC_MAX_VALUE);
                    double resistance = TEN_K_RESISTOR;
                    // This reverses convert_to_hex_light_level: 1024 gives 1.2 V, then 120 µA,
                    // then "240.0Lx".
                    double microAmps = (voltage * (1 / resistance)) * MICROAMPS_PER_AMP;
                    double lightLvlLux = LUX_PER_MICROAMP * microAmps;
                    return string.Format("{0:F1}Lx", lightLvlLux);
                    
                case THRESHOLD_VBATTERY:
                {
                    if (reading_voltage_ref != 0)
                    {
                        // 1228.8 is 1.2 × 1024, so a count of 410 reads back as "2.997V"; a zero
                        // count returns "0.0" rather than dividing.
                        return string.Format("{0:F3}V", 1228.8 / reading_voltage_ref);
                    } 
                    else
                    {
                        return "0.0";
                    }
                }
            }

            throw new Exception("Threshold not supported for this gateway model");
        }

        protected string threshold_type_to_string(int threshold_type)
        {
            // Codes outside 0 to 4, including box departure, throw.
            switch(threshold_type)
            {
                case 0:     return "Temperature Upper (°C)";
                case 1:     return "Temperature Lower (°C)";
                case 2:     return "Light Level Upper (Lx)";
                case 3:     return "Acceleration Upper (g)";
                case 4:     return "Battery Lower (V)";
            }
            throw new Exception("Threshold not supported for this gateway model");
        }

    protected string calc_threshold_duration(string rawThresholdDuration, int threshold_type)
        {
            // values are little endian! 
            int     reading_duration = Convert.ToInt32(swap_bytes(rawThresholdDuration), 16);
            switch(threshold_type)
            {
                case THRESHOLD_VTEMPERATURE_LOWER:
                case THRESHOLD_VTEMPERATURE_UPPER:      return string.Format("{0:F1}", reading_duration * PIC_SENSOR_INTERVAL_SECS);
                case THRESHOLD_ACCELERATION_UPPER:      return string.Format("{0:F3}", reading_duration * ADXL345_SENSOR_INTERVAL_MS / MS_PER_SECOND );
                case THRESHOLD_VLIGHT_LEVEL_UPPER:      return string.Format("{0:F1}", reading_duration * PIC_SENSOR_INTERVAL_SECS);
                case THRESHOLD_VBATTERY:                return string.Format("{0:F1}", reading_duration * PIC_REPORTING_INTERVAL_SECS);
            }
            throw new Exception("Threshold not supported for this gateway model");

        }

        protected string calc_actual(string rawActual, int threshold_type)
        {
            // Temperature and light values use all eight characters, acceleration only the first
            // four, and battery is cut to its first four characters here.
            switch(threshold_type)
            {
                case THRESHOLD_VTEMPERATURE_LOWER:
                case THRESHOLD_VTEMPERATURE_UPPER:
                                                        return string.Format("{0}°C", calc_temp(rawActual));
                case THRESHOLD_ACCELERATION_UPPER:
                                                        return string.Format("{0}g", calc_acceleration(rawActual));
                case THRESHOLD_VLIGHT_LEVEL_UPPER:
                                                        return string.Format("{0}Lx", calc_light_level(rawActual));
                case THRESHOLD_VBATTERY:
                                                        return string.Format("{0}V", calc_battery(rawActual.Substring(0, 4)));
            }
            throw new Exception("Threshold not supported for this gateway model");
        }
        protected string calc_timestamp(string rawTimeStamp)
        {

            // The field is a little-endian tick count. For example, "0A000000" is 10 ticks, so the
            // result is the current local time minus 80 s, formatted with the current culture.
            int             diff_seconds    = Convert.ToInt32(swap_bytes(rawTimeStamp), 16);
            DateTime        ts              = DateTime.Now.AddSeconds(-1 * BIG_TICK_SIZE_SECS * diff_seconds);

            return ts.ToString();
        }

        protected string swap_bytes(string hex_int)
        {
            // Reverses the byte order of 2, 3 or 4 hex byte pairs; for example, "1234" becomes
            // "3412" and "AABBCCDD" becomes "DDCCBBAA". Any other length throws.
            if (hex_int.Length == 8)
            {
                return hex_int.Substring(6,2) + hex_int.Substring(4,2) + hex_int.Substring(2,2) + hex_int.Substring(0,2);
            }
            else if (hex_int.Length == 6)
            {
                return hex_int.Substring(4,2) + hex_int.Substring(2,2) + hex_int.Substring(0,2);
            }
            else if (hex_int.Length == 4)
            {
                return hex_int.Substring(2,2) + hex_int.Substring(0,2);
            }

            throw new Exception("Error in format conversion");
        }

        protected virtual double calc_battery(string rawVoltage)
        {
            
            
            int     reading_voltage_ref     = Convert.ToInt32(swap_bytes(rawVoltage), 16);

            // Counts at or above 32000 use the other encoding; for example, 33024 becomes 1024
            // after the offset and gives about 3.709 V.
            if (reading_voltage_ref >= JENNIC_OFFSET) {  return jennic_battery_calculation(reading_voltage_ref); }

            // working with old boards failing
            double b = 0.0;
            // Otherwise the result is 1.2 × 1024 / count, so 410 gives about 2.997 V and a count
            // of 0 gives 0.0.
            if (reading_voltage_ref > 0) { b = (VOLTAGE_REF * 1024) / reading_voltage_ref; }
            return b;
        }

        protected virtual double jennic_battery_calculation(int reading_voltage_ref)
        {
            reading_voltage_ref -= JENNIC_OFFSET;
            return (3.7087087087087087 * (double)reading_voltage_ref) / ADC_MAX_VALUE;
        }

        protected double calc_acceleration(string data)
        {
            // 16 counts for 1 g
            return Math.Sqrt(Convert.ToInt32(swap_bytes(data.Substring(0, 4)), 16) / G_SCALE);
        }

        protected string calc_light_level(string data)
        {
            string LitEndianLight   = swap_bytes(data.Substring(0, 4));
            string LitEndianOpAmp   = swap_bytes(data.Substring(4, 4));
            int reading_light       = Convert.ToInt32(LitEndianLight, 16);
            int reading_opamp       = Convert.ToInt32(LitEndianOpAmp, 16);

             // this is gain 2 op amp (vmax / vgain)
            double vgain = 0;
            // With an op-amp count of 0 the gain stays 0, so the result is "0.0".
            if (reading_opamp > 0) { vgain = ((VOLTAGE_REF * 1024) / (double)reading_opamp); }


            double voltage          = (((double)reading_light * vgain) / ADC_MAX_VALUE); 
            double resistance       = TEN_K_RESISTOR;
            
            // conversion from ValleVik R3 and higher
            double microAmps        = (voltage / resistance) * 1000000.0;
            double lightLvlLux      = LUX_PER_MICROAMP * microAmps;
            
            
            return string.Format("{0:F1}",lightLvlLux);
        }

        #region Properties
        public string Description               { get { return _reader_record.ReaderModel; } }
        public string Name                      { get { return _reader_record.Name; } }
        public abstract string ValleVikType         { get; }
        public string ValleVikModel                 { get { return model; } }
        /// <summary>
        /// Falls back to the record name until the handshake has read a serial number.
        /// </summary>
        public string SerialNumber              { get { return serialNumber != null ? serialNumber : _reader_record.Name; } }
        public long ID                          { get { return ((BusEntity)_reader_record).ID.Value; } }
        /// <summary>
        /// Getter-only; the constructor sets it once from the tag process mode.
        /// </summary>
        public bool ProcessBatchMode            { get; }
        #endregion

        #region Entity Bus Specifics
        /// <summary>
        /// Maps a display name to its DeviceSettings field; an unknown name, or a field that is not
        /// present, gives null.
        /// </summary>
        public string retrieveProperty(string name)
        {
            switch (name)
            {
                case RATE_LIMIT_NAME:
                    // Check if rate limiting is turned on or off
                    return extractField(RATE_LIMIT_FIELDNAME);

                case TAG_PROCESS_MODE_NAME:
                    return extractField(TAG_PROCESS_MODE_FIELDNAME);

                default:
                    return null;
            }

        }

        private string get_IP_Address()
        {
            // A blank or whitespace address falls back to DEFAULT_IP_ADDRESS.
            return string.IsNullOrWhiteSpace(_reader_record.IpAddress) ? DEFAULT_IP_ADDRESS : _reader_record.IpAddress;
        }

        private int get_IP_Port()
        {
            // A blank port gives DEFAULT_IP_PORT; a non-numeric port throws from Convert.ToInt32
            // during construction.
            return string.IsNullOrWhiteSpace(_reader_record.Port) ? DEFAULT_IP_PORT : Convert.ToInt32(_reader_record.Port);
        }

        private string get_IP_Username()
        {
            //If doesn't have a port 
            return string.IsNullOrWhiteSpace(_reader_record.Port) ? DEFAULT_USERNAME : _reader_record.Username;
        }

        private string get_IP_Password()
        {
            return string.IsNullOrWhiteSpace(_reader_record.Port) ? DEFAULT_PASSWORD : _reader_record.Password;
        }

        /// <summary>
        /// Scans "key=value" pairs separated by '|'; for "RateLimit=ENABLE|TagProcessMode=Batch"
        /// and TagProcessMode it returns "Batch". A pair whose value contains '=' splits into more
        /// than two parts and is skipped.
        /// </summary>
        private string      extractField(string name)
        {
            // A null settings string is replaced on the record itself with an empty string.
            if (_reader_record.DeviceSettings == null)  { _reader_record.DeviceSettings = string.Empty; }

            string[]          pairs           = _reader_record.DeviceSettings.Split('|');
            foreach (string pair in pairs)
            {
                string[]        parts           = pair.Split('=');
                if( parts.Length == 2 && parts[0].Equals(name) )
                {  
                    return parts[1]; 
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the settings with every well-formed pair except those for this name, then
        /// appends the new pair at the end. For example, setting A=3 on "A=1|B=2" gives "B=2|A=3".
        /// Malformed pairs are dropped.
        /// </summary>
        private void        setField(string name, string val)
        {
            if (_reader_record.DeviceSettings == null)  { _reader_record.DeviceSettings = string.Empty; }

            string[]          pairs           = _reader_record.DeviceSettings.Split('|');
            StringBuilder   cleaned         = new StringBuilder();
            foreach (string pair in pairs)
            {
                string[]        parts           = pair.Split('=');
                if (parts.Length != 2 || !parts[0].Equals(name) )
                {
                    if (parts.Length == 2)
                    {
                        cleaned.Append(pair);
                        cleaned.Append("|");
                    }
                }
            }

            cleaned.Append(name);
            cleaned.Append("=");
            cleaned.Append(val);
            _reader_record.DeviceSettings = cleaned.ToString();

        }

        #endregion

        /// <summary>
        /// GPO1 and GPO2 have no action on this gateway; both calls return without doing anything.
        /// </summary>
        public void SetGPO1(bool state, int seconds)
        {
            // Do Nothing
        }

        public void SetGPO2(bool state, int seconds)
        {
            // Do Nothing
        }

        public void StartAutoMode()
        {
            // Only gates the OnNew* methods; nothing is sent to the gateway.
            if(!_connected) { throw new Exception("Attempt to start auto mode on an unconnected gateway"); }
            // If auto mode is off, turn it on and inform the client (handleline())
            _bReporting = true;
        }

        public void StopAutoMode()
        {
            // Does not check the connection, so it can be called at any time.
            _bReporting = false;
        }

        public bool is_rate_limited()
        {
            // Only an exact ENABLE turns rate limiting on; a missing field or any other value
            // gives false.
            if (retrieveProperty(RATE_LIMIT_NAME) == null)
            {
                return false;
            }

            return retrieveProperty(RATE_LIMIT_NAME) == RL_OPTION_ENABLE;
        }

        /// <summary>
        /// These members return fixed values: an empty string, a null tag list, -1 for attenuation
        /// and a single antenna; SetAttenuationPercent does nothing.
        /// </summary>
        public string       get_silex_ip()
        {
            return "";
        }


        public string[]     GetTagList(int iAntenna)
        {
            return null;
        }

        public int          GetAttenuationPercent(int iAntenna)
        {
            return -1;
        }

        public void         SetAttenuationPercent(int iAntenna, int iPercent)
        {
            // Do nothing
        }

        public int GetNumAntennas()
        {
            return 1;
        }
    }
}
