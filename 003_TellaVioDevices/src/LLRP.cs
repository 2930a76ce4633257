/*
 * Drives an LLRP RFID reader through the LLRP toolkit client and turns its tag reports into
 * TagObservation batches raised through NewTags. Connect opens the socket, subscribes to the
 * report, event and keepalive callbacks, then runs a chain of configuration commands in which each
 * step runs only if the previous one succeeded. StartAutoMode enables a 100 ms timer that starts
 * the ROSpec whenever no report is pending, and in triggered mode only while a GPI1 trigger window
 * is open. Each report clears the pending flag, and GPI events set trigger and direction state
 * that the timer ages out. A failed command or a silent reader disables the timer and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Org.LLRP.LTK.LLRPV1;
using Org.LLRP.LTK.LLRPV1.DataType;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities.Libs;
using System.Timers;
using TellaVio.Entities;

namespace TellaVio.Devices
{
    /// <summary>
    /// Reader settings come from the record's DeviceSettings string, read as pipe-separated
    /// name=value pairs.
    /// </summary>
    public class LLRP : IReader, IDevice
    {
        #region Fields
        /// <summary>
        /// Set to null by Disconnect; Connect creates a fresh client when it finds null.
        /// </summary>
        private LLRPClient reader;
        /// <summary>
        /// Keyed by "EPC-hex:antenna", so the same tag seen on two antennas is tracked and reported
        /// separately.
        /// </summary>
        private Dictionary<String, DateTime> _tagLastSeen = new Dictionary<string, DateTime>();

        private Reader _reader_record;

        /// <summary>
        /// Elapsed is wired in the constructor with a 100 ms interval; it polls only while enabled
        /// by StartAutoMode.
        /// </summary>
        Timer timer = new Timer();

        public const int LLRP_CONNECT_TIMEOUT_MS = 5000;
        public const int LLRP_COMMAND_TIMEOUT_MS = 3000;
        /// <summary>
        /// Used by Add_RoSpec, Enable_RoSpec and Start_RoSpec, so all three address the same
        /// ROSpec.
        /// </summary>
        public const int MY_RO_SPEC_ID = 123;

        /// <summary>
        /// Counts 100 ms ticks spent waiting for a report; 200 ticks is the 20 second silence limit
        /// checked in timer_Elapsed.
        /// </summary>
        private int _timer_skip_count = 0;

        /// <summary>
        /// Set when Start_RoSpec is sent and cleared by a report or an end-of-ROSpec event, so only
        /// one inventory runs at a time.
        /// </summary>
        private bool _message_outstanding = false;

        /// <summary>
        /// True only after a Connect has finished every configuration step; Disconnect raises
        /// Disconnected only when it is set.
        /// </summary>
        private bool _bConnected = false;

        private int _iTagTimeoutSeconds;
        private int _iTransmitPower;
        private int _iTriggerReadTimeSeconds;
        private int _iDirectionSpacingTimeMs;
        private bool _bTriggeredReads;
        private bool _bDirectional;
        private string _tagProcessMode;

        public const string TAGPROCESSMODE_BATCH = "Batch";
        public const string TAGPROCESSMODE_SINGLE = "Single";

        /// <summary>
        /// Opened by a rising GPI1 event and closed by update_trigger_state once the trigger read
        /// time has passed since _time_of_trigger.
        /// </summary>
        bool _bTriggered = false;

        DateTime _time_of_trigger;

        /// <summary>
        /// Holds "None", "In" or "Out"; it is stamped on every observation and returns to "None"
        /// after the direction spacing time.
        /// </summary>
        string _current_direction = "None";

        DateTime _last_direction_event;

        /// <summary>
        /// Both are filled during Connect; the power calculation, GPI setup, antenna count and
        /// end-of-ROSpec check read them afterwards.
        /// </summary>
        MSG_GET_READER_CAPABILITIES_RESPONSE _cap_rsp = null;
        MSG_GET_READER_CONFIG_RESPONSE _config_rsp = null;

        public event NewTagsDelegate NewTags;
        public event ConnectedDelegate Connected;
        public event DisconnectedDelegate Disconnected;

        /// <summary>
        /// Each setting has a display NAME, which retrieveProperty accepts, and a FIELDNAME, which
        /// is the key searched for in DeviceSettings.
        /// </summary>
        public const string TAG_TIMEOUT_NAME = "Tag Timeout(s)";
        public const string TAG_TIMEOUT_FIELDNAME = "TagTimeout";
        public const string TAG_TIMEOUT_DEFAULT = "60";
        public const string TRANSMIT_POWER_NAME = "Transmit Power (1-100)";
        public const string TRANSMIT_POWER_FIELDNAME = "PW";
        public const string TRANSMIT_POWER_DEFAULT = "100";
        public const string TRIGGER_SENSOR_NAME = "Trigger Sensor";
        public const string TRIGGER_SENSOR_FIELDNAME = "TS";
        public const string TRIGGER_SENSOR_DEFAULT = "Always On";
        public const string TRIGGER_READ_TIME_NAME = "Trigger Read Time(s)";
        public const string TRIGGER_READ_TIME_FIELDNAME = "TRT";
        public const string TRIGGER_READ_DEFAULT = "30";
        public const string DIRECTION_SENSOR_NAME = "Direction Sensor";
        public const string DIRECTION_SENSOR_FIELDNAME = "DS";
        public const string DIRECTION_SENSOR_DEFAULT = "None";
        public const string DIRECTION_SPACING_TIME_NAME = "Direction Spacing Time(ms)";
        public const string DIRECTION_SPACING_TIME_FIELDNAME = "DST";
        public const string DIRECTION_SPACING_DEFAULT = "2000";
        public const string GPO1_NAME = "GPO1 Default State";
        public const string GPO1_FIELDNAME = "GPO1";
        public const string GPO2_NAME = "GPO2 Default State";
        public const string GPO2_FIELDNAME = "GPO2";
        public const string TAG_PROCESS_MODE_NAME = "Tag Process Mode";
        public const string TAG_PROCESS_MODE_FIELDNAME = "TagProcessMode";

        public const string GPO_OPTION_DO_NOTHING = "Do Nothing";
        public const string GPO_OPTION_LOW = "Low";
        public const string GPO_OPTION_HIGH = "High";

        public const string TS_OPTION_ALWAYS_ON = "Always On";
        public const string TS_OPTION_GPI1 = "GPI1";

        public const string DS_OPTION_NONE = "None";
        public const string DS_OPTION_GPI1 = "GPI1::Inner GPI2::Outer";

        #endregion

        #region Constructors
        /// <summary>
        /// Reads every setting once, so changes to the record's DeviceSettings after construction
        /// do not affect these fields.
        /// </summary>
        public LLRP(Reader reader_record )
        {
            _reader_record = reader_record;
            reader = new LLRPClient();

            // 100 ms ticks, so the 200-tick silence limit in timer_Elapsed equals 20 seconds.
            timer.Interval = 100;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);

            _bConnected = false;
            // Each integer setting is clamped to its range, for example a stored transmit power of
            // 150 becomes 100.
            _iTagTimeoutSeconds = retrieveIntegerProperty(TAG_TIMEOUT_NAME,TAG_TIMEOUT_DEFAULT,1,3600);
            _iTransmitPower = retrieveIntegerProperty(TRANSMIT_POWER_NAME,TRANSMIT_POWER_DEFAULT,1,100);
            _iTriggerReadTimeSeconds = retrieveIntegerProperty(TRIGGER_READ_TIME_NAME, TRIGGER_READ_DEFAULT,1,3600);
            _iDirectionSpacingTimeMs = retrieveIntegerProperty(DIRECTION_SPACING_TIME_NAME, DIRECTION_SPACING_DEFAULT,1,10000);
            // Trigger and direction modes turn on only when the stored value matches the option
            // string exactly; any other value leaves them off.
            _bTriggeredReads = (retrieveProperty(TRIGGER_SENSOR_NAME) == TS_OPTION_GPI1);
            _bDirectional = (retrieveProperty(DIRECTION_SENSOR_NAME) == DS_OPTION_GPI1);
            _tagProcessMode = retrieveProperty(TAG_PROCESS_MODE_NAME);
            ProcessBatchMode = (_tagProcessMode == TAGPROCESSMODE_BATCH ? true : false);
            // Batch mode replaces whatever tag timeout was configured with 10 seconds.
            if (ProcessBatchMode)
            {
                _iTagTimeoutSeconds = 10;
            }

            _bTriggered = false;
            _current_direction = "None";
        }
        #endregion

        #region Properties
        public String Description
        {
            get { return "LLRP V1"; }
        }

        public bool ReaderConnected
        {
            get
            {
                if ((reader == null) || (!reader.IsConnected))
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        #region Timer Functions
        /// <summary>
        /// Each tick ages the trigger and direction state, then either starts one ROSpec run or
        /// counts a tick while a report is still pending.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (reader == null)
            {
                return;
            }

            // A dropped connection disables the timer and disconnects, so polling stops until
            // Connect and StartAutoMode are called again.
            if (!ReaderConnected)
            {
                HandleLLRPError("LLRP reader not connected");
                return;
            }
            update_trigger_state();
            update_direction_state();

            if (!_message_outstanding)
            {
                // Reduces to: always start in untriggered mode, and in triggered mode start only
                // while the GPI1 window is open.
                if ((!_bTriggeredReads) || (_bTriggeredReads && _bTriggered))
                {
                    // The flag is set before the command is sent, so a report arriving quickly
                    // still finds it set and clears it.
                    _timer_skip_count = 0;
                    _message_outstanding = true;
                    Start_RoSpec();
                }
            }
            else
            {
                _timer_skip_count++;
                // Uses == so the error fires once, at the 200th tick (200 × 100 ms = 20 seconds);
                // HandleLLRPError also disables the timer.
                if (_timer_skip_count == 200)
                {
                    HandleLLRPError("Reader silent for 20 seconds");
                    
                }
            }
        }

        /// <summary>
        /// Closes the trigger window once more seconds than the trigger read time have passed; with
        /// the default 30, a trigger at 10:00:00 stops new runs after 10:00:30.
        /// </summary>
        private void update_trigger_state()
        {
            if (_bTriggeredReads && _bTriggered)
            {
                double seconds = DateTime.Now.Subtract(_time_of_trigger).TotalSeconds;
                if (seconds > _iTriggerReadTimeSeconds)
                {
                    _bTriggered = false;
                }
            }
        }

        /// <summary>
        /// Resets the direction to "None" once the last rising GPI edge is older than the spacing
        /// time, so a later edge can set a new direction.
        /// </summary>
        private void update_direction_state()
        {
            if (_bDirectional && (_current_direction != "None"))
            {
                if (DateTime.Now.Subtract(_last_direction_event).TotalMilliseconds > _iDirectionSpacingTimeMs)
                {
                    _current_direction = "None";
                }
            }
        }

        #endregion

        #region Function Calls
        /// <summary>
        /// Clearing the pending flag lets the first tick start a ROSpec at once, and clearing the
        /// last-seen map makes every tag report again.
        /// </summary>
        public void StartAutoMode()
        {
            _tagLastSeen.Clear();
            _message_outstanding = false;
            _timer_skip_count = 0;
            timer.Enabled = true;
        }

        /// <summary>
        /// The pending flag is left as is; StartAutoMode resets it.
        /// </summary>
        public void StopAutoMode()
        {
            _tagLastSeen.Clear();
            timer.Enabled = false;
        }

        /// <summary>
        /// Detaches the three callbacks, closes and drops the client, and raises Disconnected only
        /// if a full Connect had succeeded before.
        /// </summary>
        public void Disconnect()
        {
            if (reader == null)
            {
                return;
            }

            // Failures here are swallowed so the close and state reset below still run.
            try
            {
                reader.OnReaderEventNotification -= new delegateReaderEventNotification(reader_OnReaderEventNotification);
                reader.OnRoAccessReportReceived -= new delegateRoAccessReport(reader_OnRoAccessReportReceived);
                reader.OnKeepAlive -= new delegateKeepAlive(reader_OnKeepAlive);
            }
            catch
            {
            }

            try
            {
                timer.Enabled = false;
                reader.Close();
                reader = null;
            }
            catch (Exception)
            {
            }

            if (_bConnected)
            {
                if (Disconnected != null)
                {
                    Disconnected(this);
                }
            }
            _bConnected = false;
        }

        /// <summary>
        /// Outcomes are reported only through the Connected event, never thrown to the caller:
        /// false with a message on failure, true with an empty string on success.
        /// </summary>
        public void Connect()
        {
            try
            {
                if (reader == null)
                {
                    reader = new LLRPClient();
                }

                ENUM_ConnectionAttemptStatusType status;

                // Both the return value and the status must show success; otherwise the attempt is
                // reported and no callbacks are attached.
                bool open_success = reader.Open(_reader_record.IpAddress, LLRP_CONNECT_TIMEOUT_MS, out status);
                if ((!open_success) || (status != ENUM_ConnectionAttemptStatusType.Success))
                {
                    Connected?.Invoke(this, false, "Error in reader Open: Returned value " + open_success + " with message " + status.ToString().Replace("_", " "));
                    return;
                }

                // Subscribed before any command is sent, so reports and events arriving during
                // configuration are handled.
                reader.OnReaderEventNotification += new delegateReaderEventNotification(reader_OnReaderEventNotification);
                reader.OnRoAccessReportReceived += new delegateRoAccessReport(reader_OnRoAccessReportReceived);
                reader.OnKeepAlive += new delegateKeepAlive(reader_OnKeepAlive);

                // In LLRP an ROSpecID of 0 addresses every ROSpec, so any left on the reader are
                // removed before MY_RO_SPEC_ID is added.
                bool success = Delete_RoSpec();
                if (success)
                {
                    success = Add_RoSpec();
                }

                if (success)
                {
                    success = Enable_RoSpec();
                }

                if (success)
                {
                    success = Enable_Events_And_Reports();
                }

                // Capabilities and configuration must be fetched before Set_Antenna_Power and
                // Register_For_Events, which read _cap_rsp and _config_rsp.
                if (success)
                {
                    success = Get_Reader_Capability();
                }

                if (success)
                {
                    success = Get_Reader_Config();
                }

                if (success)
                {
                    success = Set_Antenna_Power();
                }

                if (success)
                {
                    success = Register_For_Events();
                }

                // GPO states are applied only for "High" or "Low"; "Do Nothing" or a missing value
                // leaves that output unchanged.
                String gpo1_state = retrieveProperty(GPO1_NAME);
                if (success)
                {
                    if ((gpo1_state == GPO_OPTION_HIGH) || (gpo1_state == GPO_OPTION_LOW))
                    {
                        success = Set_GPO_State(1, (gpo1_state == GPO_OPTION_HIGH));
                    }
                }

                String gpo2_state = retrieveProperty(GPO2_NAME);
                if (success)
                {
                    if ((gpo2_state == GPO_OPTION_HIGH) || (gpo2_state == GPO_OPTION_LOW))
                    {
                        success = Set_GPO_State(2, (gpo2_state == GPO_OPTION_HIGH));
                    }
                }

                // A failed step has already called HandleLLRPError, which disconnects and nulls
                // the client, so the Disconnect in the else branch returns early.
                if (success)
                {
                    Connected?.Invoke(this, true, string.Empty);
                    _bConnected = true;
                }
                else
                {
                    // Reaches the catch below, which reports the failure through Connected with
                    // false. The connection and the events subscribed above are released first.
                    Disconnect();
                    throw new Exception("Configuration failed..");
                }
            }
            catch (Exception e)
            {
                Connected?.Invoke(this, false, e.Message);
            }
        }


        /// <summary>
        /// Acknowledges each keepalive from the reader; the outcome of the acknowledgement is not
        /// checked.
        /// </summary>
        void reader_OnKeepAlive(MSG_KEEPALIVE keepalive_msg)
        {
            MSG_KEEPALIVE_ACK ack_msg = new MSG_KEEPALIVE_ACK();
            MSG_ERROR_MESSAGE err;

            reader.KEEPALIVE_ACK(ack_msg, out err, LLRP_COMMAND_TIMEOUT_MS);
        }


        private void OnNewTags(IReader reader, TagObservation[] tagObservations)
        {
            NewTags?.Invoke(reader, tagObservations);
        }

        /// <summary>
        /// Clears the pending flag before anything else, so even an empty report lets the next tick
        /// start another run.
        /// </summary>
        private void reader_OnRoAccessReportReceived(MSG_RO_ACCESS_REPORT msg)
        {
            _message_outstanding = false;

            // A report with no tag data raises no NewTags event; a report whose tags are all
            // recent raises one with an empty array.
            if (msg.TagReportData == null)
            {
                return;
            }
            // Any exception here drops the whole report without raising NewTags.
            try
            {
                List<TagObservation> tagObservations = new List<TagObservation>();
                for (int j = 0; j < msg.TagReportData.Length; j++)
                {

                    string epcHex;
                    // Entries without an EPC parameter are skipped.
                    if (msg.TagReportData[j].EPCParameter.Count > 0)
                    {
                        if (msg.TagReportData[j].EPCParameter[0].GetType() == typeof(PARAM_EPC_96))
                        {
                            epcHex = ((PARAM_EPC_96)msg.TagReportData[j].EPCParameter[0]).EPC.ToHexString();
                        }
                        else
                        {
                            epcHex = ((PARAM_EPCData)msg.TagReportData[j].EPCParameter[0]).EPC.ToHexString();
                        }

                        ushort ant = msg.TagReportData[j].AntennaID.AntennaID;

                        int rssi = msg.TagReportData[j].PeakRSSI.PeakRSSI;

                        String key = epcHex + ":" + ant.ToString();
                        // Because the time is stored only when a tag is reported, a tag present
                        // all along reappears once per timeout: with 60 seconds, reads at 0, 30
                        // and 61 seconds report at 0 and 61.
                        if (!tagRecentlySeen(key))
                        {
                            _tagLastSeen[key] = DateTime.Now;

                            tagObservations.Add(new TagObservation(epcHex) { AntennaID = ant, ReaderID = _reader_record.ID.Value, RSSI = rssi, Direction = _current_direction });
                        }
                    }
                }

                OnNewTags(this, tagObservations.ToArray());

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns true only if the key was reported less than _iTagTimeoutSeconds ago; unknown
        /// keys count as not seen.
        /// </summary>
        private bool tagRecentlySeen( String tag )
        {
            if (!_tagLastSeen.ContainsKey(tag))
            {
                return false;
            }

            double seconds_junk = DateTime.Now.Subtract(_tagLastSeen[tag]).TotalSeconds;
                

            return (seconds_junk < _iTagTimeoutSeconds);
        }

        /// <summary>
        /// GPI events drive trigger and direction state; ROSpec end events clear the pending flag
        /// only for the manufacturer value checked below.
        /// </summary>
        private void reader_OnReaderEventNotification(MSG_READER_EVENT_NOTIFICATION msg)
        {
            if (msg.ReaderEventNotificationData.GPIEvent != null)
            {
                int port = msg.ReaderEventNotificationData.GPIEvent.GPIPortNumber;
                bool state = msg.ReaderEventNotificationData.GPIEvent.GPIEvent;
                // Only a rising edge on port 1 opens the trigger window, and a later edge restarts
                // it from that moment.
                if ((_bTriggeredReads) && (port == 1) && (state == true))
                {
                    _bTriggered = true;
                    _time_of_trigger = DateTime.Now;
                }

                // The first rising port sets the direction: port 1 gives "Out" and port 2 gives
                // "In". Clearing the last-seen map makes tags already read report again with the
                // new direction.
                if (_bDirectional)
                {
                    if (state == true)
                    {
                        _last_direction_event = DateTime.Now;
                        // Later edges only move _last_direction_event, stretching the window. With
                        // 2000 ms spacing, GPI2 at 0 s gives "In", GPI1 at 1.5 s keeps "In", and
                        // the tick after 3.5 s resets to "None".
                        if (_current_direction == "None")
                        {
                            if (port == 1)
                            {
                                _current_direction = "Out";
                                _tagLastSeen.Clear();
                            }
                            else if (port == 2)
                            {
                                _current_direction = "In";
                                _tagLastSeen.Clear();
                            }
                        }
                    }

                }

            }
            else if ((_cap_rsp != null) && (_cap_rsp.GeneralDeviceCapabilities != null) && (_cap_rsp.GeneralDeviceCapabilities.DeviceManufacturerName == 26554) 
                && (msg.ReaderEventNotificationData != null) && (msg.ReaderEventNotificationData.ROSpecEvent != null)
                && (msg.ReaderEventNotificationData.ROSpecEvent.EventType == ENUM_ROSpecEventType.End_Of_ROSpec))
            {
                // Lets the next tick start a run when this reader signals the end of a ROSpec, in
                // addition to the report handler clearing the flag.
                _message_outstanding = false;
            }
        }

        /// <summary>
        /// Turns the transmit power percent into an index into the reader's power table, which must
        /// be in _cap_rsp before the call.
        /// </summary>
        private ushort calculate_transmit_index()
        {
            int table_size = _cap_rsp.RegulatoryCapabilities.UHFBandCapabilities.TransmitPowerLevelTableEntry.Length;
            // The power table's direction is taken from its first and last entries, so the table
            // must hold at least one entry. The index scales the configured percent across the
            // table, for example 101 entries at 50 percent gives (100 * 50) / 100.0 = 50. The
            // table's indexes start at 1, so a lower result is raised to 1.
            int min_index = _cap_rsp.RegulatoryCapabilities.UHFBandCapabilities.TransmitPowerLevelTableEntry[0].TransmitPowerValue;
            bool ascending = (_cap_rsp.RegulatoryCapabilities.UHFBandCapabilities.TransmitPowerLevelTableEntry[table_size - 1].TransmitPowerValue > min_index);
            int power_index = Math.Max(1, (int)(((table_size - 1) * _iTransmitPower) / 100.0));

            if (ascending)
            {
                return (ushort)power_index;
            }
            else
            {

                // When the table runs from high to low, the index counts back from the end as
                // table_size + 1 - power_index, so with 101 entries and power_index 50 the value sent is 52.
                return (ushort)(table_size + 1 - power_index);
            }
        }

        /// <summary>
        /// Returns -1 until Get_Reader_Capability has stored a response during Connect.
        /// </summary>
        public int GetNumAntennas()
        {
            if (_cap_rsp != null)
            {
                return _cap_rsp.GeneralDeviceCapabilities.MaxNumberOfAntennaSupported;
            }
            else
            {
                return -1;
            }
        }

        public string[] GetTagList(int iAntenna)
        {
            throw new NotImplementedException();
        }

        public int GetAttenuationPercent(int iAntenna)
        {
            throw new NotImplementedException();
        }

        public void SetAttenuationPercent(int iAntenna, int iPercent)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Command Sequence
        /// <summary>
        /// Every command below follows one pattern: a non-null response means success; otherwise
        /// the error message or a timeout is passed to HandleLLRPError, which disconnects, and the
        /// method returns false.
        /// </summary>
        bool Get_Reader_Capability()
        {
            MSG_GET_READER_CAPABILITIES getCapability_msg = new MSG_GET_READER_CAPABILITIES();
            getCapability_msg.RequestedData = ENUM_GetReaderCapabilitiesRequestedData.All;

            MSG_ERROR_MESSAGE err;
            // Keeps the response in _cap_rsp for the power index, GPI setup, antenna count and the
            // manufacturer check in the event handler.
            _cap_rsp = reader.GET_READER_CAPABILITIES(getCapability_msg, out err, LLRP_COMMAND_TIMEOUT_MS);


            string msg = string.Empty;
            if (_cap_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }

        bool Get_Reader_Config()
        {
            MSG_GET_READER_CONFIG getConfig_msg = new MSG_GET_READER_CONFIG();
            getConfig_msg.RequestedData = ENUM_GetReaderConfigRequestedData.All;

            MSG_ERROR_MESSAGE err;
            // Keeps the response so Set_Antenna_Power can copy the current channel index and hop
            // table.
            _config_rsp = reader.GET_READER_CONFIG(getConfig_msg, out err, LLRP_COMMAND_TIMEOUT_MS);

            string msg = string.Empty;
            if (_config_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }

        bool Delete_RoSpec()
        {
            MSG_DELETE_ROSPEC del_ro = new MSG_DELETE_ROSPEC();
            del_ro.ROSpecID = 0;
            MSG_ERROR_MESSAGE err;
            var del_rsp = reader.DELETE_ROSPEC(del_ro, out err, LLRP_COMMAND_TIMEOUT_MS);

            string msg = string.Empty;
            if (del_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }

        /// <summary>
        /// Builds a ROSpec with no start trigger, so it runs only when START_ROSPEC is sent, and
        /// stops after 1000 ms. Each timer-started run therefore gives one inventory of about one
        /// second.
        /// </summary>
        bool Add_RoSpec()
        {
            #region msg
            MSG_ADD_ROSPEC add_ro = new MSG_ADD_ROSPEC();
            add_ro.ROSpec = new PARAM_ROSpec();
            // Added in the disabled state; Enable_RoSpec must follow before Start_RoSpec can run
            // it.
            add_ro.ROSpec.CurrentState = ENUM_ROSpecState.Disabled;
            add_ro.ROSpec.Priority = 0;
            add_ro.ROSpec.ROSpecID = MY_RO_SPEC_ID;

            add_ro.ROSpec.ROBoundarySpec = new PARAM_ROBoundarySpec();
            add_ro.ROSpec.ROBoundarySpec.ROSpecStartTrigger = new PARAM_ROSpecStartTrigger();
            add_ro.ROSpec.ROBoundarySpec.ROSpecStartTrigger.ROSpecStartTriggerType = ENUM_ROSpecStartTriggerType.Null;
            add_ro.ROSpec.ROBoundarySpec.ROSpecStopTrigger = new PARAM_ROSpecStopTrigger();
            add_ro.ROSpec.ROBoundarySpec.ROSpecStopTrigger.ROSpecStopTriggerType = ENUM_ROSpecStopTriggerType.Duration;
            add_ro.ROSpec.ROBoundarySpec.ROSpecStopTrigger.DurationTriggerValue = 1000;

            add_ro.ROSpec.ROReportSpec = new PARAM_ROReportSpec();
            // With N set to 0, LLRP sends the report only at the end of the ROSpec, giving one
            // report per run that clears the pending flag.
            add_ro.ROSpec.ROReportSpec.ROReportTrigger = ENUM_ROReportTriggerType.Upon_N_Tags_Or_End_Of_ROSpec;
            add_ro.ROSpec.ROReportSpec.N = 0;

            add_ro.ROSpec.ROReportSpec.TagReportContentSelector = new PARAM_TagReportContentSelector();
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableAccessSpecID = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableAntennaID = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableChannelIndex = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableFirstSeenTimestamp = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableInventoryParameterSpecID = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableLastSeenTimestamp = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnablePeakRSSI = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableROSpecID = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableSpecIndex = true;
            add_ro.ROSpec.ROReportSpec.TagReportContentSelector.EnableTagSeenCount = true;

            add_ro.ROSpec.SpecParameter = new UNION_SpecParameter();

            PARAM_AISpec aispec = new PARAM_AISpec();
            aispec.AntennaIDs = new UInt16Array();
            // In LLRP antenna ID 0 selects every antenna on the reader.
            aispec.AntennaIDs.Add(0);
            aispec.AISpecStopTrigger = new PARAM_AISpecStopTrigger();
            aispec.AISpecStopTrigger.AISpecStopTriggerType = ENUM_AISpecStopTriggerType.Duration;
            aispec.AISpecStopTrigger.DurationTrigger = 1000;
            aispec.InventoryParameterSpec = new PARAM_InventoryParameterSpec[] { new PARAM_InventoryParameterSpec() };
            aispec.InventoryParameterSpec[0].InventoryParameterSpecID = 1234;
            aispec.InventoryParameterSpec[0].ProtocolID = ENUM_AirProtocols.EPCGlobalClass1Gen2;

            add_ro.ROSpec.SpecParameter.Add(aispec);
            #endregion

            MSG_ERROR_MESSAGE err;
            MSG_ADD_ROSPEC_RESPONSE add_rsp = reader.ADD_ROSPEC(add_ro, out err, LLRP_COMMAND_TIMEOUT_MS);

            string msg = string.Empty;
            if (add_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }

        /// <summary>
        /// Moves ROSpec MY_RO_SPEC_ID from disabled to inactive, ready for START_ROSPEC from the
        /// timer.
        /// </summary>
        bool Enable_RoSpec()
        {
            MSG_ENABLE_ROSPEC enable = new MSG_ENABLE_ROSPEC();
            enable.ROSpecID = MY_RO_SPEC_ID;
            MSG_ERROR_MESSAGE err;
            var enable_rsp = reader.ENABLE_ROSPEC(enable, out err, LLRP_COMMAND_TIMEOUT_MS);

            string msg = string.Empty;
            if (enable_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }

        /// <summary>
        /// The response and error are not examined, so this step always lets the Connect sequence
        /// continue.
        /// </summary>
        bool Enable_Events_And_Reports()
        {
            MSG_ENABLE_EVENTS_AND_REPORTS enableEv = new MSG_ENABLE_EVENTS_AND_REPORTS();
            MSG_ERROR_MESSAGE err;
            reader.ENABLE_EVENTS_AND_REPORTS(enableEv, out err, LLRP_COMMAND_TIMEOUT_MS);

            return true;
        }

        /// <summary>
        /// Called from timer_Elapsed; a failure disconnects through HandleLLRPError, which also
        /// stops the timer.
        /// </summary>
        bool Start_RoSpec()
        {
            MSG_START_ROSPEC startRo = new MSG_START_ROSPEC();
            startRo.ROSpecID = MY_RO_SPEC_ID;
            MSG_ERROR_MESSAGE err;
            var startRo_rsp = reader.START_ROSPEC(startRo, out err, LLRP_COMMAND_TIMEOUT_MS);

            string msg = string.Empty;
            if (startRo_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }

        /// <summary>
        /// Sends one antenna configuration with antenna ID 0, which in LLRP applies the power
        /// setting to every antenna.
        /// </summary>
        bool Set_Antenna_Power()
        {
            MSG_SET_READER_CONFIG setConfig = new MSG_SET_READER_CONFIG();
            setConfig.ResetToFactoryDefault = false;

            setConfig.AntennaConfiguration = new PARAM_AntennaConfiguration[1];
            setConfig.AntennaConfiguration[0] = new PARAM_AntennaConfiguration();
            setConfig.AntennaConfiguration[0].AntennaID = 0;
            setConfig.AntennaConfiguration[0].RFReceiver = null;
            setConfig.AntennaConfiguration[0].AirProtocolInventoryCommandSettings = new UNION_AirProtocolInventoryCommandSettings();
            setConfig.AntennaConfiguration[0].RFTransmitter = new PARAM_RFTransmitter();
            // Keeps the first reported antenna's channel and hop table so only the power changes;
            // zeros are used when the reader reports no antennas.
            if (_config_rsp.AntennaConfiguration.Length > 0)
            {
                setConfig.AntennaConfiguration[0].RFTransmitter.ChannelIndex = _config_rsp.AntennaConfiguration[0].RFTransmitter.ChannelIndex;
                setConfig.AntennaConfiguration[0].RFTransmitter.HopTableID = _config_rsp.AntennaConfiguration[0].RFTransmitter.HopTableID;
            }
            else
            {
                setConfig.AntennaConfiguration[0].RFTransmitter.ChannelIndex = 0;
                setConfig.AntennaConfiguration[0].RFTransmitter.HopTableID = 0;
            }
            setConfig.AntennaConfiguration[0].RFTransmitter.TransmitPower = calculate_transmit_index();

            MSG_ERROR_MESSAGE err;
            var setPower_rsp = reader.SET_READER_CONFIG(setConfig, out err, LLRP_COMMAND_TIMEOUT_MS);
            string msg = string.Empty;
            if (setPower_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }


        /// <summary>
        /// Turns on GPI and ROSpec event notifications; GPI ports 1 and 2 are enabled only when the
        /// reader reports at least two inputs.
        /// </summary>
        bool Register_For_Events()
        {
            MSG_SET_READER_CONFIG setConfig = new MSG_SET_READER_CONFIG();
            setConfig.ResetToFactoryDefault = false;
            setConfig.ReaderEventNotificationSpec = new PARAM_ReaderEventNotificationSpec();
            setConfig.ReaderEventNotificationSpec.EventNotificationState = new PARAM_EventNotificationState[2];
            setConfig.ReaderEventNotificationSpec.EventNotificationState[0] = new PARAM_EventNotificationState();
            setConfig.ReaderEventNotificationSpec.EventNotificationState[0].EventType = ENUM_NotificationEventType.GPI_Event;
            setConfig.ReaderEventNotificationSpec.EventNotificationState[0].NotificationState = true;

            if (_cap_rsp.GeneralDeviceCapabilities.GPIOCapabilities.NumGPIs >= 2)
            {
                setConfig.GPIPortCurrentState = new PARAM_GPIPortCurrentState[2];
                setConfig.GPIPortCurrentState[0] = new PARAM_GPIPortCurrentState();
                setConfig.GPIPortCurrentState[0].GPIPortNum = 1;
                setConfig.GPIPortCurrentState[0].Config = true;
                setConfig.GPIPortCurrentState[1] = new PARAM_GPIPortCurrentState();
                setConfig.GPIPortCurrentState[1].GPIPortNum = 2;
                setConfig.GPIPortCurrentState[1].Config = true;
            }

            // ROSpec events supply the end-of-ROSpec notification that
            // reader_OnReaderEventNotification uses to clear the pending flag.
            setConfig.ReaderEventNotificationSpec.EventNotificationState[1] = new PARAM_EventNotificationState();
            setConfig.ReaderEventNotificationSpec.EventNotificationState[1].EventType = ENUM_NotificationEventType.ROSpec_Event;
            setConfig.ReaderEventNotificationSpec.EventNotificationState[1].NotificationState = true;

            MSG_ERROR_MESSAGE err;
            var register_rsp = reader.SET_READER_CONFIG(setConfig, out err, LLRP_COMMAND_TIMEOUT_MS);

            string msg = string.Empty;
            if (register_rsp != null)
            {
                return true;
            }
            else if (err != null)
            {
                msg = err.ToString();
                HandleLLRPError("LLRP Error: " + msg);
            }
            else
            {
                msg = "Command time out!";
                HandleLLRPError("LLRP Error: " + msg);
            }
            return false;
        }
        #endregion

        #region HandleError Function

        /// <summary>
        /// The message is not used; every error simply stops polling and disconnects.
        /// </summary>
        void HandleLLRPError(string errorMsg)
        {
            timer.Enabled = false;
            Disconnect();
        }
        #endregion

        #region IDevice Interface

        public string getDescription()
        {
            return Description;
        }

        public string Name
        {
            get { return _reader_record.Name; }
        }

        public long ID
        {
            get { return _reader_record.ID.Value; }
        }

        /// <summary>
        /// Set once in the constructor: true only when the tag process mode setting is exactly
        /// "Batch".
        /// </summary>
        public bool ProcessBatchMode { get; }

        /// <summary>
        /// Maps a display name to its DeviceSettings key; names not listed return null, and so does
        /// a key missing from the settings.
        /// </summary>
        public String retrieveProperty(String name)
        {
            switch (name)
            {
                case TAG_TIMEOUT_NAME:
                    return extractField(TAG_TIMEOUT_FIELDNAME);

                case TRANSMIT_POWER_NAME:
                    return extractField(TRANSMIT_POWER_FIELDNAME);

                case TRIGGER_SENSOR_NAME:
                    return extractField(TRIGGER_SENSOR_FIELDNAME);

                case TRIGGER_READ_TIME_NAME:
                    return extractField(TRIGGER_READ_TIME_FIELDNAME);
                
                case DIRECTION_SENSOR_NAME:
                    return extractField(DIRECTION_SENSOR_FIELDNAME);
                
                case DIRECTION_SPACING_TIME_NAME:
                    return extractField(DIRECTION_SPACING_TIME_FIELDNAME);

                case GPO1_NAME:
                    return extractField(GPO1_FIELDNAME);

                case GPO2_NAME:
                    return extractField(GPO2_FIELDNAME);

                case TAG_PROCESS_MODE_NAME:
                    return extractField(TAG_PROCESS_MODE_FIELDNAME);

                default:
                    return null;
            }
        }

        /// <summary>
        /// A missing or non-numeric value falls back to the default, and the result is clamped:
        /// with range 1 to 100, "abc" gives the default 100 and "0" gives 1.
        /// </summary>
        public int retrieveIntegerProperty(String name, String default_value, int min_value, int max_value)
        {
            String s = retrieveProperty(name);
            int i;
            if ((String.IsNullOrEmpty(s)) || (!Int32.TryParse(s, out i)))
            {
                i = Convert.ToInt32(default_value);
            }
            if (i < min_value)
            {
                i = min_value;
            }

            if (i > max_value)
            {
                i = max_value;
            }

            return i;
        }

        /// <summary>
        /// Returns the value of the first pipe-separated part of the form name=value whose name
        /// matches exactly, for example "PW" in "TagTimeout=30|PW=80" gives "80".
        /// </summary>
        String extractField(String name)
        {
            // A null settings string is replaced with an empty one on the record itself, so later
            // lookups find no fields and return null.
            if (_reader_record.DeviceSettings == null)
            {
                _reader_record.DeviceSettings = string.Empty;
            }
            String[] parts = _reader_record.DeviceSettings.Split(new Char[] { '|' });
            foreach( String  part in parts)
            {
                String[] subparts = part.Split(new Char[] { '=' });
                // Parts with no '=' or with more than one are skipped, so a value containing '='
                // cannot be read.
                if (subparts.Length == 2)
                {
                    if (subparts[0].Equals(name))
                    {
                        return subparts[1];
                    }
                }
            }
            return null;
        }
        #endregion

        #region Unimplemented Device Discovery
        public void StartDeviceDiscovery()
        {
            throw new NotImplementedException();
        }

        public void StopDeviceDiscovery()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes one GPO port and returns true when the reader responds; unlike the command
        /// sequence, a failure here does not disconnect.
        /// </summary>
        bool Set_GPO_State(ushort port, bool state)
        {
            MSG_ERROR_MESSAGE err;
            MSG_SET_READER_CONFIG setConfig = new MSG_SET_READER_CONFIG();

            setConfig.GPOWriteData = new PARAM_GPOWriteData[1]; //One Element per port
            setConfig.GPOWriteData[0] = new PARAM_GPOWriteData();
            setConfig.GPOWriteData[0].GPOPortNumber = port;
            setConfig.GPOWriteData[0].GPOData = state;

            
            MSG_SET_READER_CONFIG_RESPONSE setReaderConfigResponse
                = reader.SET_READER_CONFIG(setConfig, out err,2000);

            bool success = false;
            if (setReaderConfigResponse != null)
            {
                Console.WriteLine(setReaderConfigResponse.ToString());
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Sets GPO1 now and writes the opposite state after the given seconds; SetGPO1(true, 5)
        /// drives it high, then low 5000 ms later. The second write's result is ignored.
        /// </summary>
        public void SetGPO1(bool state, int seconds)
        {
            Set_GPO_State(1, state);
            Task.Delay(1000 * seconds).ContinueWith(t => {
                Set_GPO_State(1, !state);
            });
        }
        /// <summary>
        /// Same as SetGPO1 for port 2: the state is set now and inverted after the given number of
        /// seconds.
        /// </summary>
        public void SetGPO2(bool state, int seconds)
        {
            Set_GPO_State(2, state);
            Task.Delay(1000 * seconds).ContinueWith(t => {
                Set_GPO_State(2, !state);
            });
        }
        #endregion
    }
}
