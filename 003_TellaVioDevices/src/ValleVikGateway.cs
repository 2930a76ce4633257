/*
 * Turns a TellaVio reader record into a gateway that raises tag, sensor, statistics and security
 * events. SimulatedValleVikGateway reads database settings from the record's DeviceSettings
 * string. Once started, it polls its assets from that database every second, and SimulatedAsset
 * decides when each asset is due a movement or sensor report. ValleVikGateway parses text lines
 * made of one type token and one hex payload, for example "S 0A1B...", into entity objects. It
 * passes them to the base class through its On... methods. It also formats the SET_POSITION,
 * SET_BOX and SET_DWELL_TIME commands for launch_command.
 */
using System;
using TellaVio.Devices.Interfaces;
using Dapper;
using System.Data.SqlClient;
using System.Linq;
using System.Collections.Generic;
using System.Timers;

namespace TellaVio.Devices
{
    /// <summary>
    /// A test gateway that loads assets tied to this reader's name from the TellaVio database. Once
    /// StartAutoMode is called, it checks them every second and raises movement and sensor reports
    /// for them. Device commands throw NotSupportedException.
    /// </summary>
    public class SimulatedValleVikGateway : IGateway
    {
        /// <summary>
        /// These display names are the keys retrieveProperty accepts. Each one maps to the
        /// *_FIELDNAME constant below it, which is the key actually looked up inside
        /// DeviceSettings.
        /// </summary>
        public const string SERVER_NAME = "Database Server";
        public const string SERVER_FIELDNAME = "DBServer";
        public const string USERNAME_NAME = "Database Username";
        public const string USERNAME_FIELDNAME = "DBUsername";
        public const string PASSWORD_NAME = "Database Password";
        public const string PASSWORD_FIELDNAME = "DBPassword";

        /// <summary>
        /// This record supplies Name, which selects the assets, ID, which is stamped on reports,
        /// and DeviceSettings, which holds the database settings.
        /// </summary>
        TellaVio.Entities.Reader _reader_record;

        private string dbServer;
        private string dbUsername;
        private string dbPassword;

        /// <summary>
        /// The asset list is filled lazily by the first tick. While it stays empty, every tick
        /// queries the database again.
        /// </summary>
        List<SimulatedAsset> assets = new List<SimulatedAsset>();
        List<SimulatedFixed> fixedTags = new List<SimulatedFixed>();

        /// <summary>
        /// The timer fires every 1000 ms once StartAutoMode starts it. Timer_Elapsed stops it while
        /// working, so ticks never overlap.
        /// </summary>
        System.Timers.Timer timer;

        public SimulatedValleVikGateway(TellaVio.Entities.Reader reader)
        {
            _reader_record = reader;

            // Each lookup returns null when its key is missing. string.Format renders null as an
            // empty string, so a missing setting becomes an empty value in the connection string
            // rather than an error here.
            dbServer = retrieveProperty(SERVER_NAME);
            dbUsername = retrieveProperty(USERNAME_NAME);
            dbPassword = retrieveProperty(PASSWORD_NAME);
            // The placeholders are out of order on purpose: {0} is the server, {1} the user, {2}
            // the password and {3} the literal database name. Connection Timeout is in seconds.
            connStr = string.Format("Server={0}; Database={3}; User Id={1}; Password={2};Connection Timeout=300",
                dbServer, dbUsername, dbPassword, "TellaVio");

            // The timer is only created here. Nothing is raised until StartAutoMode starts it.
            timer = new Timer(1000);


            timer.Elapsed += Timer_Elapsed;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping the timer first means a slow database query cannot cause a second tick to
            // run over the same asset list. Start at the end resumes the timer.
            timer.Stop();

            try
            {
                // Fixed tags are refreshed only together with assets. So once assets are loaded, a
                // later change to fixedvtag is not seen until the asset list becomes empty again.
                if (assets == null || assets.Count == 0)
                {
                    using (SqlConnection sql = GetConnection())
                    {
                        // Dapper maps result columns to SimulatedAsset members by name. Only
                        // assets whose Text1 equals this reader's Name are simulated.
                        var results = sql.Query<SimulatedAsset>("SELECT * FROM asset WHERE Text1=@GatewayName", new { GatewayName = _reader_record.Name });
                        assets = results.ToList();

                        var results2 = sql.Query<SimulatedFixed>("SELECT * FROM fixedvtag");
                        fixedTags = results2.ToList();
                    }
                }

                foreach (SimulatedAsset sr in assets)
                {
                    // NeedSendMovementReport changes the asset when it returns true: it updates
                    // the timestamp and advances the movement count and the sequence. It must
                    // therefore be called once per asset per tick, not merely to test the asset's
                    // state.
                    if (sr.NeedSendMovementReport(GetRandomNearestFixed()))
                    {
                        // Empty when no fixed tags were loaded.
                        string nearestFixed = GetRandomNearestFixed();
                        TellaVio.Entities.Libs.TagObservation to = new TellaVio.Entities.Libs.TagObservation
                        {
                            TagID = sr.ValleVikID,
                            ReaderID = _reader_record.ID.Value,
                            ValleVikType = ValleVikType,
                            NearestFixed = nearestFixed,
                            PositionReportingMode = "EXACT",
                        };
                        NewTags?.Invoke(this, new TellaVio.Entities.Libs.TagObservation[] { to });
                    }

                    // This test is separate from the movement one, so a tick can raise both a
                    // movement and a sensor report for the same asset.
                    if (sr.NeedSendSensorReport())
                    {
                        TellaVio.Entities.SensorReading sesr = new TellaVio.Entities.SensorReading
                        {
                            ValleVikType = ValleVikType,
                            ValleVikID = sr.ValleVikID,
                            PositionReportingMode = "EXACT",
                        };

                        // The sequence passed here is the one movement reports advance. Sensor
                        // reports do not increment it, so consecutive sensor reports can carry the
                        // same number.
                        NewSensorReading?.Invoke(this, sr.CurrentSequence, sesr);
                    }
                }
            }
            catch (Exception)
            {

            }

            // This line is reached after any exception, because the catch above swallows
            // everything. An unreachable database is therefore retried every second.
            timer.Start();
        }


        /// <summary>
        /// Built once in the constructor from the DeviceSettings values. Settings changed later on
        /// the record are not picked up.
        /// </summary>
        private string connStr;

        /// <summary>
        /// Returns an already opened connection. The caller owns it and must dispose it, as
        /// Timer_Elapsed does with using.
        /// </summary>
        private SqlConnection GetConnection()
        {
            var conn = new SqlConnection(connStr);
            conn.Open();

            return conn;
        }

        /// <summary>
        /// Picks one fixed tag's ValleVikID uniformly from the loaded list, or returns "" when the
        /// list is empty so callers never index an empty list.
        /// </summary>
        public string GetRandomNearestFixed()
        {
            if (fixedTags.Count == 0)
            {
                return "";
            }

            Random rand = new Random();
            // Next's upper bound is exclusive. With 3 fixed tags, index is 0, 1 or 2.
            int index = rand.Next(0, fixedTags.Count);

            return fixedTags[index].ValleVikID;
        }

        public string ValleVikType
        {
            get
            { return "ValleVik"; }
        }


        public string ValleVikModel
        {
            get
            { return "Fake ValleVik Gatewway"; }
        }


        public string ValleVikPositionReportingMode
        {
            get
            { return "Exact"; }
        }

        /// <summary>
        /// Always false, so callers treat this gateway as non-batched.
        /// </summary>
        public bool ProcessBatchMode
        {
            get
            { return false; }
        }

        public long ID
        {
            get { return _reader_record.ID.Value; }
        }

        public string Name
        {
            get { return _reader_record.Name; }
        }

        public string Description
        {
            get { return ""; }
        }

        public string SerialNumber
        {
            get { return "FFFFFF"; }
        }

        /// <summary>
        /// Of these events, this class raises NewSensorReading, NewTags, Connected and
        /// Disconnected. The others are declared to satisfy IGateway.
        /// </summary>
        public event NewSensorReadingDelegate NewSensorReading;
		public event NewSecurityIndicationDelegate NewSecurityIndication;
		public event NewCommandResponseDelegate NewCommandResponse;
		public event NewAlarmIndicationDelegate NewAlarmIndication;
        public event NewSensorStatisticsDelegate NewSensorStatistics;
        public event NewRssiMeasurementDelegate NewRssiMeasurement;
        public event NewInfoMessageDelegate NewInfoMessage;
        public event NewTagsDelegate NewTags;
        public event DisconnectedDelegate Disconnected;
        public event ConnectedDelegate Connected;

        /// <summary>
        /// Makes no connection. It reports success immediately with an empty message and does not
        /// start the timer.
        /// </summary>
        public void Connect()
        {
            Connected?.Invoke(this, true,string.Empty);
        }

        public void Disconnect()
        {
            Disconnected?.Invoke(this);
        }

        /// <summary>
        /// Every device command from here on throws, except is_rate_limited, which reports false.
        /// </summary>
        public int accel_sensor(string tagId, bool bEnabled)
        {
            throw new NotSupportedException();
        }

        public int buzz(string tagId)
        {
            throw new NotSupportedException();
        }

        public int clear_alarms(string tagId)
        {
            throw new NotSupportedException();
        }

        public int fast_poll()
        {
            throw new NotSupportedException();
        }

        public int fixed_neighbor_report(string tagId)
        {
            throw new NotSupportedException();
        }

        public int fixed_relay(string tagId, bool bEnabled)
        {
            throw new NotSupportedException();
        }

        public int get_alarms(string tagId)
        {
            throw new NotSupportedException();
        }

        public int get_model()
        {
            throw new NotSupportedException();
        }

        public int get_network_calibration()
        {
            throw new NotSupportedException();
        }

        public int get_position(string tagId)
        {
            throw new NotSupportedException();
        }

        public int get_reporting_interval()
        {
            throw new NotSupportedException();
        }

        public int get_threshold(string tagId, string thresholdType)
        {
            throw new NotSupportedException();
        }

		public bool is_rate_limited()
		{
			return false;
		}

        public int reset_network()
        {
            throw new NotSupportedException();
        }

        public int reset_tag(string tagId)
        {
            throw new NotSupportedException();
        }

        public int resume()
        {
            throw new NotSupportedException();
        }

        public int rssi_test(string tagId)
        {
            throw new NotSupportedException();
        }

        public void SetGPO1(bool high, int seconds)
        {
            throw new NotSupportedException();
        }

        public void SetGPO2(bool high, int seconds)
        {
            throw new NotSupportedException();
        }

        public int set_algorithm(string tagId, string algorithm_type, double tuning, int max_floor, int min_floor)
        {
            throw new NotSupportedException();
        }

        public int set_box(string tagId, double origin_x, double origin_y, double width, double height)
        {
            throw new NotSupportedException();
        }

        public int set_dwell_time(string tagId, int seconds)
        {
            throw new NotSupportedException();
        }

        public int set_network_calibration(string offset, string scale)
        {
            throw new NotSupportedException();
        }

        public int set_position(string tagId, double x, double y, int z, string position_type)
        {
            throw new NotSupportedException();
        }

        public int set_reporting_interval(string reporting_interval)
        {
            throw new NotSupportedException();
        }

        public int set_security(string security_mode, int thresholdDbm)
        {
            throw new NotSupportedException();
        }

        public int set_threshold(string tagId, string thresholdType, double level, int duration_secs)
        {
            throw new NotSupportedException();
        }

        public int shutdown()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Begins the one-second polling. StopAutoMode pauses it, and the loaded asset state is
        /// kept between the two.
        /// </summary>
        public void StartAutoMode()
        {
            timer.Start();
        }

        public void StopAutoMode()
        {
            timer.Stop();
        }

        /// <summary>
        /// Maps a display name to its DeviceSettings key. Any other name returns null without
        /// reading the settings.
        /// </summary>
        public string retrieveProperty(string name)
        {
            switch (name)
            {
                case (SERVER_NAME):
                    return extractField(SERVER_FIELDNAME);
                case (USERNAME_NAME):
                    return extractField(USERNAME_FIELDNAME);
                case (PASSWORD_NAME):
                    return extractField(PASSWORD_FIELDNAME);
            }

            return null;
        }

        /// <summary>
        /// DeviceSettings holds pairs separated by '|', with key and value split by '='. Given
        /// "DBServer=hostA|DBUsername=userB", extractField("DBUsername") returns "userB". A missing
        /// key returns null.
        /// </summary>
        private string extractField(string name)
        {
            if (_reader_record.DeviceSettings == null)
            {
                // This writes back to the shared reader record, so after the call its
                // DeviceSettings is "" instead of null.
                _reader_record.DeviceSettings = string.Empty;
            }
            string[] pairs = _reader_record.DeviceSettings.Split('|');
            foreach (string pair in pairs)
            {
                string[] values = pair.Split('=');

                // The key match is exact and case-sensitive. A pair with no '=' or with more than
                // one '=' splits into a count other than 2 and is ignored. The first matching pair
                // wins.
                if (values.Length == 2 && values[0].Equals(name))
                    return values[1];
            }

            return null;
        }
    }

    /// <summary>
    /// Only ValleVikID is mapped, from the fixedvtag rows. It is the value used as NearestFixed.
    /// </summary>
    class SimulatedFixed 
    {
        public string ValleVikID { get; set; }
    }

    /// <summary>
    /// Holds one asset's reporting schedule. Its members are filled by Dapper from the asset table,
    /// and NeedSendMovementReport and NeedSendSensorReport advance them.
    /// </summary>
    class SimulatedAsset
    {
        public const int MOVEMENTREPORTSPERDAY = 5;
        /// <summary>
        /// Integer division gives 24 * 60 / 5 = 288, so an asset outside movement mode reports
        /// every 288 minutes.
        /// </summary>
        public const int MOVEMENTREPORTEVERYXMINUTES = 24 * 60 / MOVEMENTREPORTSPERDAY;


        /// <summary>
        /// Zero means the asset is idle. Any non-zero value puts it in movement mode, with reports
        /// once a minute.
        /// </summary>
        int movementCount = 0;

        public string InternalID;


        public DateTime LastMovementReport { get; set; }

        public DateTime LastSensorReport { get; set; }

        public bool InMovementMode
        {
            get
            {
                if (movementCount != 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The setter ignores the incoming value once the count has reached 20 and resets it to 0
        /// instead. Counting up from 1 gives 2 through 20. The next increment then resets to 0,
        /// which ends movement mode.
        /// </summary>
        public int MovementCount
        {
            get
            {
                return movementCount;
            }

            set
            {
                if (movementCount >= 20)
                {
                    movementCount = 0;
                    return;
                }

                movementCount = value;
            }
        }



        public string NearestFixed { get; set; }

        public string Name { get; set; }

        public string ValleVikID { get; set; }

        public string Text1 { get; set; }

        public int MovementReportOnMinute { get; set; }

        public int SensorReportOnMinuteOfHour { get; set; }

        int currentSequence = 0;

        /// <summary>
        /// The setter accepts values while the stored value is at most 100, then resets to 0 on the
        /// next set. Incrementing from 0 goes 1, 2, …, 101, and the following increment gives 0, so
        /// sequences run from 0 to 101.
        /// </summary>
        public int CurrentSequence
        {
            get
            {
                return currentSequence;
            }

            set
            {
                if (currentSequence > 100)
                {
                    currentSequence = 0;
                    return;
                }

                if (currentSequence <= 100)
                {
                    currentSequence = value;
                }
            }
        }

        /// <summary>
        /// Called each tick. There are two paths, each stamping LastMovementReport and returning
        /// true. Trace: an idle asset reports after 288 minutes and the count becomes 1, which
        /// starts movement mode. It then reports about once a minute as the count goes 2 to 20, and
        /// a final report resets the count to 0. That makes 21 reports per cycle. If
        /// LastMovementReport is still default(DateTime), the difference is very large, so the
        /// first check reports at once.
        /// </summary>
        public bool NeedSendMovementReport(string nearestFixedSuggestion)
        {
            TimeSpan diff = DateTime.Now - LastMovementReport;

            // The suggestion is stored in NearestFixed only on this movement-mode path. The
            // periodic path leaves NearestFixed unchanged.
            if (InMovementMode && diff.TotalSeconds > 59)
            {
                MovementCount++;
                NearestFixed = nearestFixedSuggestion;

                LastMovementReport = DateTime.Now;

                this.CurrentSequence++;

                return true;
            }

            // This path is taken when the asset is idle, or in movement mode with under 60 seconds
            // elapsed. The latter cannot be true at the same time as this long interval, so in
            // practice only idle assets reach it.
            if (diff.TotalSeconds > SimulatedAsset.MOVEMENTREPORTEVERYXMINUTES * 60)
            {
                LastMovementReport = DateTime.Now;
                MovementCount++;

                this.CurrentSequence++;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true at most once per hour per asset. Because the timer ticks each second, the
        /// gap is just over 60 minutes.
        /// </summary>
        public bool NeedSendSensorReport()
        {

            TimeSpan diff = DateTime.Now - LastSensorReport;

            // The test is strictly greater than 60, so exactly 60 minutes does not yet report.
            if (diff.TotalMinutes > 60)
            {
                LastSensorReport = DateTime.Now;

                return true;
            }

            return false;
        }

       
    }


    /// <summary>
    /// Parses hex-encoded gateway lines. Each handler checks the type token and the payload length,
    /// decodes fields at fixed character positions, and then hands the result to the base class.
    /// The longer payload of each type carries extra fields.
    /// </summary>
    public class ValleVikGateway : ValleVikGatewayBase
    {
        //Tag-to-Gateway BEACON 34 bytes + checksum and length	<B><sender 6><distance hops 2 base -1><neighbor information 3><queued 12><reserved 1><checksum 2><length 1> 
        protected const int BP_SENDER = 0;
        /// <summary>
        /// These constants are byte offsets into the payload. The handlers below index the hex
        /// string at twice the byte offset, with two characters per byte. For example, MP_SOURCE =
        /// 4 is read from characters 8 to 13.
        /// </summary>
        protected const int BP_SENDER_DISTANCE = 3;
        protected const int BP_NEIGHBOR_INFO = 4;
        protected const int BP_QUEUED_1 = 7;
        protected const int BP_QUEUED_2 = 10;
        protected const int BP_QUEUED_3 = 13;
        protected const int BP_RTLS_X = 16;
        protected const int BP_RTLS_Y = 20;
        protected const int BP_RTLS_Z = 24;
        protected const int BP_RTLS_CONFIDENCE = 25;
        protected const int BP_BEACON_CYCLE_COUNT = 26;
        protected const int BP_TAG_TX_CALIBRATION_X8 = 27;
        protected const int BP_POSITION_REPORTING_MODE_A16 = 28;
        protected const int BP_NETWORK_SPEED_A16 = 29;
        protected const int BP_PROTOCOL_A16 = 30;
        protected const int BP_CHECKSUM_0_A16 = 31;
        protected const int BP_CHECKSUM_1_A16 = 32;
        protected const int BP_PACKET_LEN_A16 = 33;

        //Tag-to-Gateway TAG BEACON 30 bytes + checksum and length (36 including length) <B><sender 6><distance hops 2 base -1><neighbor information 3><queued 12><reserved 1><checksum 2><length 1>
        protected const int BP_PROTOCOL_B16 = 28;
        /// <summary>
        /// These are the positions for the shorter, B16 packet layouts, which end two bytes earlier
        /// than the A16 ones.
        /// </summary>
        protected const int BP_CHECKSUM_0_B16 = 29;
        protected const int BP_CHECKSUM_1_B16 = 30;
        protected const int BP_PACKET_LEN_B16 = 31;

        //Tag-to-Gateway METRIC packet 46 bytes+checksum and length   <M><sender 6><distance hops 2 base -1><source 6><sequence 2 *><source distance 2 base -1><ttl 1><report flags 1>
        //<source parent 3><active neighbors 1><total errors 1><last error 1><best neighbor 6/><minimum rssi 3><minimum queue 1><maximum queue 1><average queue 1><packets processed 3><packets forwarded 1><reserved 3><checksum 2><length 1>
        protected const int MP_SENDER = 0;
        protected const int MP_SENDER_DISTANCE = 3;
        protected const int MP_SOURCE = 4;
        protected const int MP_SOURCE_SEQUENCE_NUMBER = 7;
        protected const int MP_SOURCE_DISTANCE = 8;
        protected const int MP_TTL = 9;
        protected const int MP_SOURCE_NEIGHBORS = 10;
        protected const int MP_ACTIVE_NEIGHBORS = 11;
        protected const int MP_TOTAL_ERRORS = 12;
        protected const int MP_LAST_ERROR = 13;
        protected const int MP_BEST_NEIGHBOR = 14;
        protected const int MP_BEST_NEIGHBOR_RSSI = 17;
        protected const int MP_MIN_QUEUE = 18;
        protected const int MP_MAX_QUEUE = 19;
        protected const int MP_AVG_QUEUE = 20;
        protected const int MP_PACKETS_PROCESSED = 21;
        protected const int MP_ALARM_COUNT = 24;
        protected const int MP_FIRMWARE_LEVEL = 25;
        protected const int MP_MOVEMENT_TRIGGERS = 26;
        protected const int MP_LEAF_DROPPED_PACKETS = 27;
        protected const int MP_TIME_SINCE_RESET = 28;
        protected const int MP_POSITION_REPORT_MODE_A16 = 31;
        protected const int MP_NETWORK_SPEED_A16 = 32;
        protected const int MP_PROTOCOL_A16 = 33;
        protected const int MP_CHECKSUM_0_A16 = 34;
        protected const int MP_CHECKSUM_1_A16 = 35;
        protected const int MP_PACKET_LEN_A16 = 36;

        //Tag-to-Gateway METRIC packet 36+checksum and length (X36) <M><sender 6><distance hops 2 base -1><source 6><sequence 2 *><source distance 2 base -1><ttl 1><report flags 1>
        //<source parent 3><active neighbors 1><total errors 1><last error 1><best neighbor 6/><minimum rssi 3><minimum queue 1><maximum queue 1><average queue 1><packets processed 3><packets forwarded 1><reserved 3><checksum 2><length 1>
        protected const int MP_PROTOCOL_B16 = 31;
        protected const int MP_CHECKSUM_0_B16 = 32;
        protected const int MP_CHECKSUM_1_B16 = 33;
        protected const int MP_PACKET_LEN_B16 = 34;

        //Tag-to-Gateway SENSOR packet 38 bytes+/ checksum and length <S><sender 6><distance hops 2 base -1><source 6><sequence 2 *><source distance 2 base -1><ttl 1><maximum temperature 4 * C><minimum temperature 4>
        //<maximum light level 4><maximum acceleration 2 % gravity><minimum battery 2><reserved 2><location x 4 ft><location y 4 ft><location z 1 floor + 128><location confidence 1><checksum 2><length 1>
        protected const int SP_SENDER = 0;
        protected const int SP_SENDER_DISTANCE = 3;
        protected const int SP_SOURCE = 4;
        protected const int SP_SOURCE_SEQUENCE_NUMBER = 7;
        protected const int SP_SOURCE_DISTANCE = 8;
        protected const int SP_TTL = 9;
        protected const int SP_MIN_TEMPERATURE = 10;
        protected const int SP_MAX_TEMPERATURE = 14;
        protected const int SP_MAX_LIGHT_LEVEL = 18;
        protected const int SP_MAX_ACCELERATION = 22;
        protected const int SP_MIN_BATTERY = 24;
        protected const int SP_LOCATION_X = 26;
        protected const int SP_LOCATION_Y = 30;
        protected const int SP_LOCATION_Z = 34;
        protected const int SP_LOCATION_CONFIDENCE = 35;
        protected const int SP_POSITION_REPORTING_MODE_A16 = 36;
        protected const int SP_NETWORK_SPEED_16 = 37;
        protected const int SP_PROTOCOL_A16 = 38;
        protected const int SP_CHECKSUM_0_A16 = 39;
        protected const int SP_CHECKSUM_1_A16 = 40;
        protected const int SP_PACKET_LEN_A16 =41;

        //Tag-to-Gateway SENSOR packet 34 bytes+/ checksum and length <S><sender 6><distance hops 2 base -1><source 6><sequence 2 *><source distance 2 base -1><ttl 1><maximum temperature 4 * C><minimum temperature 4>
        //<maximum light level 4><maximum acceleration 2 % gravity><minimum battery 2><reserved 2><location x 4 ft><location y 4 ft><location z 1 floor + 128><location confidence 1><checksum 2><length 1>
        protected const int SP_PROTOCOL_B16 = 36;
        protected const int SP_CHECKSUM_0_B16 = 37;
        protected const int SP_CHECKSUM_1_B16 = 38;
        protected const int SP_PACKET_LEN_B16 = 39;

        //Tag-to-Gateway POSITION UPDATE 18 bytes+checksum and length <U><sender 6><distance hops 2 base -1><source 6><sequence 2 *><source distance 2 base -1><ttl 1><location x 4 ft><location y 4 ft><location z 1 floor + 128>
        //<location confidence 1><reserved 1><checksum 2><length 1>
        protected const int UP_SENDER = 0;
        protected const int UP_SENDER_DISTANCE = 3;
        protected const int UP_SOURCE = 4;
        protected const int UP_SOURCE_SEQUENCE_NUMBER = 7;
        protected const int UP_SOURCE_DISTANCE = 8;
        protected const int UP_TTL = 9;
        protected const int UP_LOCATION_X = 10;
        protected const int UP_LOCATION_Y = 14;
        protected const int UP_LOCATION_Z = 18;
        protected const int UP_LOCATION_CONFIDENCE = 19;
        protected const int UP_POSITION_REPORT_MODE_A16 = 20;
        protected const int UP_NETWORK_SPEED_A16 = 21;
        protected const int UP_PROTOCOL_A16 = 22;
        protected const int UP_CHECKSUM_0_A16 = 23;
        protected const int UP_CHECKSUM_1_A16 = 24;
        protected const int UP_PACKET_LEN_A16 = 25;


        protected const int UP_PROTOCOL_B16 = 20;
        protected const int UP_CHECKSUM_0_B16 = 21;
        protected const int UP_CHECKSUM_1_B16 = 22;
        protected const int UP_PACKET_LEN_B16 = 23;

        // Position Confidence levels:
        protected const int POSITION_FIXED = 1;
        /// <summary>
        /// These are the confidence codes that confidence_to_string maps to "Fixed", "Estimated" or
        /// "Unknown".
        /// </summary>
        protected const int POSITION_ESTIMATED = 2;
        protected const int POSITION_UNKNOWN = 3;
        protected const int POSITION_MOVING = 4;
        protected const int POSITION_ESTIMATED_POOR = 5;
        protected const int POSITION_ESTIMATED_MEDIUM = 6;

        public ValleVikGateway(TellaVio.Entities.Reader reader_record) : base(reader_record) { }


        /// <summary>
        /// Accepts "S &lt;hex&gt;", with a payload of 78 or 82 characters (39 or 41 bytes). Any
        /// other form throws, and so does a non-hex character hit by Convert during parsing.
        /// </summary>
        protected override void handleSensorReading(string line)
		{
			// A null separator array splits on whitespace without removing empty entries. So two
			// spaces between the token and the payload give three parts, and the line is rejected.
			string[] parts = line.Split((char[])null);
			if (parts.Length != 2 || !(parts[0] == "S") || (parts[1].Length != 78 && parts[1].Length != 82))
			{
				throw new Exception("ValleVik Sensor String Error: " + line);
			}
			string buf = parts[1];
			TellaVio.Entities.SensorReading sensor_reading = new TellaVio.Entities.SensorReading();
			sensor_reading.ValleVikType = ValleVikType;
			sensor_reading.GatewayID = SerialNumber;
			sensor_reading.ReaderID = _reader_record.ID.Value;
			// Characters 8 to 13 are the source address at byte 4, which is the reporting tag
			// rather than the forwarding sender.
			string id = buf.Substring(8, 6);
			sensor_reading.ValleVikID = id;
			int seqnum = Convert.ToInt32(buf.Substring(14, 2), 16);
			sensor_reading.SourceDistanceHops = Convert.ToString(Convert.ToInt32(buf.Substring(16, 2), 16));
			sensor_reading.TTL = Convert.ToInt32(buf.Substring(18, 2), 16);
			// Confidence is decoded before the temperatures because a "Fixed" source has its
			// temperature slots forced to 0.0. An unknown confidence code throws here and aborts
			// the whole reading.
			sensor_reading.LocationConfidence = confidence_to_string(buf.Substring(70, 2));
			// is_jennic_temperature decides which slot the first 4-byte temperature goes to. The
			// second temperature takes the opposite slot, so each slot receives exactly one of the
			// two values.
			if (is_jennic_temperature(buf.Substring(20, 8)))
			{
				sensor_reading.MinimumTemperatureDegC = ((sensor_reading.LocationConfidence == "Fixed") ? 0.0 : calc_temp(buf.Substring(20, 8)));
			}
			else
			{
				sensor_reading.MaximumTemperatureDegC = ((sensor_reading.LocationConfidence == "Fixed") ? 0.0 : calc_temp(buf.Substring(20, 8)));
			}
			if (is_jennic_temperature(buf.Substring(28, 8)))
			{
				sensor_reading.MaximumTemperatureDegC = ((sensor_reading.LocationConfidence == "Fixed") ? 0.0 : calc_temp(buf.Substring(28, 8)));
			}
			else
			{
				sensor_reading.MinimumTemperatureDegC = ((sensor_reading.LocationConfidence == "Fixed") ? 0.0 : calc_temp(buf.Substring(28, 8)));
			}
			string max_light_level = calc_light_level(buf.Substring(36, 8));
			sensor_reading.MaximumAccelerationG = calc_acceleration(buf.Substring(44, 4));
			sensor_reading.BatteryVolts = calc_battery(buf.Substring(48, 4));
			// The four bytes are taken in payload order. BitConverter.ToSingle reads them in the
			// machine's byte order, which on little-endian hardware means the first hex byte is
			// the least significant.
			byte[] xBytes = new byte[4]
			{
				Convert.ToByte(buf.Substring(52, 2), 16),
				Convert.ToByte(buf.Substring(54, 2), 16),
				Convert.ToByte(buf.Substring(56, 2), 16),
				Convert.ToByte(buf.Substring(58, 2), 16)
			};
			double x = (double)BitConverter.ToSingle(xBytes, 0);
			sensor_reading.X = x;
			byte[] yBytes = new byte[4]
			{
				Convert.ToByte(buf.Substring(60, 2), 16),
				Convert.ToByte(buf.Substring(62, 2), 16),
				Convert.ToByte(buf.Substring(64, 2), 16),
				Convert.ToByte(buf.Substring(66, 2), 16)
			};
			double y = (double)BitConverter.ToSingle(yBytes, 0);
			sensor_reading.Y = y;
			// The floor is one byte stored as two's complement. For example, "FE" is 254, which
			// becomes 254 - 256 = -2.
			int z = Convert.ToInt32(buf.Substring(68, 2), 16);
			if (z >= 128)
			{
				z -= 256;
			}
			sensor_reading.Z = z;
			// Only the 82-character form carries the reporting-mode byte at characters 72 and 73.
			// The shorter form is always "OFFSET".
			if (parts[1].Length == 82)
			{
				if (Convert.ToInt32(buf.Substring(72, 2), 16) == 186)
				{
					sensor_reading.PositionReportingMode = "EXACT";
					// The casts truncate toward zero, and X3 pads to at least three hex digits. x
					// = 26.7 and y = 5.0 give "01A" + "005" = "01A005".
					int ix = (int)x;
					int iy = (int)y;
					string strX = ix.ToString("X3");
					string strY = iy.ToString("X3");
					sensor_reading.NearestFixed = strX + strY;
				}
				else
				{
					sensor_reading.PositionReportingMode = "OFFSET";
				}
			}
			else
			{
				sensor_reading.PositionReportingMode = "OFFSET";
			}
			OnNewSensorReading(seqnum, sensor_reading);
		}

        /// <summary>
        /// Accepts "M &lt;hex&gt;" with 68 or 72 characters and fills a SensorStat. A wrong form or
        /// bad hex throws out of this method.
        /// </summary>
        protected override void handleSensorStatisticsReading(string line)
        {
            TellaVio.Entities.SensorStat sensor_stat = new TellaVio.Entities.SensorStat();

            string[] parts = line.Split((char[])null);
            if (parts.Length != 2 || !(parts[0] == "M") || (parts[1].Length != 68 && parts[1].Length != 72))
            {
                throw new Exception("ValleVik Sensor Statistics String Error: " + line);
            }
            string buf = parts[1];

            string id = buf.Substring(8, 6);
            sensor_stat.ValleVikID = id;
            int seqnum = Convert.ToInt32(buf.Substring(14, 2), 16);
            sensor_stat.SourceDistanceHops = Convert.ToString(Convert.ToInt32(buf.Substring(16, 2), 16));
            // source distance
            sensor_stat.TTL = Convert.ToInt32(buf.Substring(18, 2), 16);
            // ttl
            // skip report flags
            sensor_stat.NumNeighbors = Convert.ToInt32(buf.Substring(20, 2), 16);
            sensor_stat.NumActiveNeighbors = Convert.ToInt32(buf.Substring(22, 2), 16);
            sensor_stat.TotalErrors = Convert.ToInt32(buf.Substring(24, 2), 16);
            sensor_stat.LastError = Convert.ToInt32(buf.Substring(26, 2), 16);
            sensor_stat.BestNeighbor = buf.Substring(28, 6);
            sensor_stat.BestNeighborRssiDbm = calc_rssi(buf.Substring(34, 2));
            sensor_stat.MinQueue = Convert.ToInt32(buf.Substring(36, 2), 16);
            sensor_stat.MaxQueue = Convert.ToInt32(buf.Substring(38, 2), 16);
            // The offset here is SP_CHECKSUM_1_A16, which is 40, so characters 40 and 41 are read.
            // That is byte 20, where MP_AVG_QUEUE also points.
            sensor_stat.AvgQueue = Convert.ToInt32(buf.Substring(SP_CHECKSUM_1_A16, 2), 16);
            // The 3-byte field at characters 42 to 47 is passed through swap_bytes before being
            // parsed as one hex number.
            sensor_stat.ProcessedPackets = Convert.ToInt32(swap_bytes(buf.Substring(42, 6)), 16);
            // Skip missed packets
            sensor_stat.AlarmCount = Convert.ToInt32(buf.Substring(48, 2), 16);
            sensor_stat.FirmwareVersion = Convert.ToInt32(buf.Substring(50, 2), 16);
            sensor_stat.MovementTriggers = Convert.ToInt32(buf.Substring(52, 2), 16);
            sensor_stat.LeafDroppedPackets = Convert.ToInt32(buf.Substring(54, 2), 16);
            // Each count of elapsed is treated as 2048 seconds. elapsed = 42 gives 42 × 2048 /
            // 86400 ≈ 0.996 days.
            int elapsed = Convert.ToInt32(swap_bytes(buf.Substring(56, 6)), 16);
            double days = (double)elapsed * 2048.0 / 86400.0;
            sensor_stat.DaysSinceReset = days;
            // Process position reporting mode for A16:
            if (parts[1].Length == 72)  // long version
            {
                // In the 68-character form, PositionReportingMode is never assigned here, so it
                // keeps whatever the SensorStat constructor gives it.
                int jmode = Convert.ToInt32(buf.Substring(62, 2), 16);

                string reporting_mode = (jmode == 0xba) ? "EXACT" : "OFFSET";

                sensor_stat.PositionReportingMode = reporting_mode;
            }

            try
            {
                // Only exceptions thrown by the statistics handlers are swallowed. Parse errors
                // above still propagate to the caller.
                OnNewSensorStatistics(id, seqnum, sensor_stat);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Accepts "U &lt;hex&gt;" with 46 or 50 characters. It decodes the position of the source
        /// tag and raises it as a single TagObservation.
        /// </summary>
        protected override void handlePositionUpdateReport(string line) 
                    { // U - Position Update 

            string[] parts = line.Split((char[])null);
            if (parts.Length != 2 || parts[0] != "U" || (parts[1].Length != 46 && parts[1].Length != 50))
                throw new Exception("ValleVik Position Update Report String Error: " + line);
            string buf = parts[1];

            string id = buf.Substring(8, 6);
            int seqnum = Convert.ToInt32(buf.Substring(14, 2), 16);
            // X is read from bytes 10 to 13 (UP_LOCATION_X), and Y from the next four bytes. Both
            // use the same machine byte order conversion as sensor readings.
            byte[] xbytes = new byte[4] { Convert.ToByte(buf.Substring(20, 2), 16), Convert.ToByte(buf.Substring(22, 2), 16), Convert.ToByte(buf.Substring(24, 2), 16), Convert.ToByte(buf.Substring(26, 2), 16) };
            double x = (double)BitConverter.ToSingle(xbytes, 0);
            byte[] ybytes = new byte[4] { Convert.ToByte(buf.Substring(28, 2), 16), Convert.ToByte(buf.Substring(30, 2), 16), Convert.ToByte(buf.Substring(32, 2), 16), Convert.ToByte(buf.Substring(34, 2), 16) };
            double y = (double)BitConverter.ToSingle(ybytes, 0);
            int z = Convert.ToInt32(buf.Substring(36, 2), 16);
            if (z >= 128) z -= 256;
            string confidence_string = confidence_to_string(buf.Substring(38, 2));

            // The default is "OFFSET", so the short form and a non-0xBA mode byte both leave
            // NearestFixed null.
            string reporting_mode = "OFFSET";
            string nearestFixed = null;
            if (parts[1].Length == 50)  // long version
            {
                // The offset here is SP_CHECKSUM_1_A16, which is 40, so characters 40 and 41 are
                // read. That is byte 20, the UP_POSITION_REPORT_MODE_A16 position.
                if (Convert.ToInt32(buf.Substring(SP_CHECKSUM_1_A16, 2), 16) == 0xba)
                {
                    reporting_mode = "EXACT";

                    int ix = (int)x;
                    int iy = (int)y;
                    string strX = ix.ToString("X3");
                    string strY = iy.ToString("X3");

                    nearestFixed = strX + strY;
                }
                else
                {
                    reporting_mode = "OFFSET";
                }
            }

            // A position update carries no signal strength, so RSSI is fixed at 255 and AntennaID
            // at 1.
            TellaVio.Entities.Libs.TagObservation tag = new TellaVio.Entities.Libs.TagObservation(id)
            {
                TagID = id,
                SequenceNumber = seqnum,

                PositionReportingMode = reporting_mode,
                NearestFixed = nearestFixed,

                X = x,
                Y = y,
                Z = z,
                RSSI = 255,
                PositionType = confidence_string,
                AntennaID = 1,
                ValleVikType = ValleVikType
            };

            OnNewTags(new TellaVio.Entities.Libs.TagObservation[] { tag });
        }

        /// <summary>
        /// Accepts "* &lt;hex&gt;" with 62 or 66 characters. The tag ID is taken from characters 0
        /// to 5, the sender, rather than from the source field the other handlers use.
        /// </summary>
        protected override void handleSecurityIndication(string line)
        {
            string[] parts = line.Split((char[])null);
            if (parts.Length != 2 || parts[0] != "*" || (parts[1].Length != 62 && parts[1].Length != 66))
                throw new Exception("ValleVik Security String Error: " + line);
            string buf = parts[1];

            string id = buf.Substring(0, 6);
            byte[] xbytes = new byte[4] { Convert.ToByte(buf.Substring(32, 2), 16), Convert.ToByte(buf.Substring(34, 2), 16), Convert.ToByte(buf.Substring(36, 2), 16), Convert.ToByte(buf.Substring(38, 2), 16) };
            double x = (double)BitConverter.ToSingle(xbytes, 0);
            byte[] ybytes = new byte[4] { Convert.ToByte(buf.Substring(40, 2), 16), Convert.ToByte(buf.Substring(42, 2), 16), Convert.ToByte(buf.Substring(44, 2), 16), Convert.ToByte(buf.Substring(46, 2), 16) };
            double y = (double)BitConverter.ToSingle(ybytes, 0);
            int z = Convert.ToInt32(buf.Substring(48, 2), 16);
            if (z >= 128) z -= 256;
            // Confidence is decoded before the filtering below, so an unexpected code throws even
            // for a report that would have been ignored.
            string confidence_string = confidence_to_string(buf.Substring(50, 2));

            // The RSSI byte sits at characters 62 and 63 in the long form and at 58 and 59 in the
            // short form. Both are decoded by calc_rssi.
            int rssi = 0;

            // Unlike position updates, the short form leaves the reporting mode null rather than
            // "OFFSET".
            string reporting_mode = null;
            string nearestFixed = null;
            if (parts[1].Length == 66)  // long version
            {
                // Process position reporting mode for A16:
                if (Convert.ToInt32(buf.Substring(56, 2), 16) == 0xba)
                {
                    reporting_mode = "EXACT";

                    int ix = (int)x;
                    int iy = (int)y;
                    string strX = ix.ToString("X3");
                    string strY = iy.ToString("X3");

                    nearestFixed = strX + strY;
                }
                else
                {
                    reporting_mode = "OFFSET";
                }

                rssi = calc_rssi(buf.Substring(62, 2));
            }
            else
            {
                rssi = calc_rssi(buf.Substring(58, 2));
            }

            TellaVio.Entities.SecurityIndication securityIndication = new TellaVio.Entities.SecurityIndication
            {
                TagID = id,
                X = x,
                Y = y,
                Z = z,
                NearestFixed = nearestFixed,
                PositionReportingMode = reporting_mode,
                ValleVikType = ValleVikType,
                RSSI = rssi,
                PositionType = confidence_string,
                ReaderID = _reader_record.ID.Value,
                GatewayID = SerialNumber,
            };

            // Checked only after full parsing. The prefix test is case-sensitive, so "ff…" passes
            // through.
            if (securityIndication.TagID.StartsWith("FF")) return; //Ignore reports from gateway

            if (securityIndication.PositionType == "Fixed")
            {
                return;    // ignore reports from a static tag
            }

            OnNewSecurityIndication(securityIndication);
            
        }

        /// <summary>
        /// Parses two hex characters. 1 gives "Fixed", 3 gives "Unknown", and 2, 4, 5 and 6 all
        /// give "Estimated". Anything else, such as "07", throws.
        /// </summary>
        protected string confidence_to_string(string rawConfidence)
        {
            int confidence = Convert.ToInt32(rawConfidence, 16);
            switch (confidence)
            {
                case (POSITION_FIXED):
                    return "Fixed";
                case (POSITION_ESTIMATED):
                case (POSITION_MOVING):
                case (POSITION_ESTIMATED_POOR):
                case (POSITION_ESTIMATED_MEDIUM):
                    return "Estimated";
                case (POSITION_UNKNOWN):
                    return "Unknown";
                default:
                    throw new Exception("Unexpected value for position confidence level");
            }
        }

        /// <summary>
        /// position_type is first converted by convert_position_type_to_char. x and y are formatted
        /// by string.Format with the current culture.
        /// </summary>
        public override int set_position(string tagId, double x, double y, int z, string position_type)
        {
            position_type = convert_position_type_to_char(position_type);
            string command = string.Format("SET_POSITION {0} {1} {2} {3} {4}", tagId, x, y, z, position_type);
            return launch_command(command, "Set Position");
        }

        /// <summary>
        /// The tag, origin and size values are joined into one space-separated SET_BOX command, and
        /// launch_command's result is returned.
        /// </summary>
        public override int set_box(string tagId, double origin_x, double origin_y, double width, double height)
        {
            string command = string.Format("SET_BOX {0} {1} {2} {3} {4}", tagId, origin_x, origin_y, height, width);
            return launch_command(command, "Set Box");
        }

        public override int set_dwell_time(string tagId, int seconds)
        {
            string command = string.Format("SET_DWELL_TIME {0} {1}", tagId, seconds);
            return launch_command(command, "Set Dwell Time");
        }

        /// <summary>
        /// Only the exact, case-sensitive string "VG100-1" is accepted.
        /// </summary>
        protected override bool CheckModelNumber(string model)
        {
            if (model != "VG100-1")
            {
                return false;
            }

            return true;
        }

        public override string ValleVikType { get { return "ValleVik"; } }




    }
}
