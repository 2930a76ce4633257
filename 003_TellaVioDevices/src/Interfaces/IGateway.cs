/*
 * Defines the gateway contract on top of the reader and device contracts, so a gateway also
 * connects, runs auto mode, drives its output pins and raises tag events. Its operations take
 * either a tag ID or network-wide settings, and each returns an int. The delegate types describe
 * what a gateway reports back: sensor readings, security and alarm indications, statistics, signal
 * measurements, info messages and command responses. Every delegate takes the originating IGateway
 * as its first argument, so one handler can serve several gateways and still tell them apart.
 */
using TellaVio.Entities;

namespace TellaVio.Devices.Interfaces
{
    public delegate void NewSensorReadingDelegate(
        IGateway gateway,
        int sequenceNumber,
        SensorReading sensorReading);

    public delegate void NewSecurityIndicationDelegate(
        IGateway gateway,
        SecurityIndication securityIndication);


    /// <summary>
    /// Carries an int commandHandle together with success and final flags and both a response text
    /// and a failure message, so a single signature covers either outcome of a command.
    /// </summary>
    public delegate void NewCommandResponseDelegate(
        IGateway gateway,
        int commandHandle,
        bool bSuccess,
        bool bFinal,
        string response,
        string failureMessage);


    /// <summary>
    /// Alarm reports name the tag and the threshold type, matching the tagId and thresholdType
    /// parameters that set_threshold and get_threshold take.
    /// </summary>
    public delegate void NewAlarmIndicationDelegate(
        IGateway gateway,
        string tagId,
        int sequenceNumber,
        string thresholdType,
        string alarm_text);

    public delegate void NewSensorStatisticsDelegate(
        IGateway gateway,
        int sequenceNumber,
        SensorStat sensorStat);

    /// <summary>
    /// Signal strength arrives as a whole number of dBm, the same unit as the thresholdDbm passed
    /// to set_security.
    /// </summary>
    public delegate void NewRssiMeasurementDelegate(
        IGateway gateway,
        string tagId,
        int rssiDbm);

    public delegate void NewFirmwareUpgradeMessageDelegate(
        IGateway gateway,
        string tagId,
        int sequenceNumber,
        int nBlocksReceived,
        int version);

    public delegate void NewInfoMessageDelegate(
        IGateway gateway,
        string info_message);

    /// <summary>
    /// This is the high level gateway interface.  The VALLEVIK gateway is implemented
    /// as an RFID reader, but has a lot of special additional functions.  The
    /// per-tag and network calibration and alarm correction make this the 
    /// minimun support.
    /// </summary>
    public interface IGateway: IReader
    {
       

        string ValleVikType { get;}
        string SerialNumber { get; }

        string ValleVikModel { get; }

        string ValleVikPositionReportingMode { get; }

        /// <summary>
        /// Thresholds are keyed by tag and threshold type, and each level is paired with a duration
        /// in whole seconds.
        /// </summary>
        int set_threshold(string tagId, string thresholdType, double level, int duration_secs);
        int get_threshold(string tagId, string thresholdType);

        int get_alarms(string tagId);
        int clear_alarms(string tagId);


        int fixed_relay(string tagId, bool bEnabled);
        int accel_sensor(string tagId, bool bEnabled);
        /// <summary>
        /// x and y are doubles while z is an int, and position_type is passed as free text.
        /// </summary>
        int set_position(string tagId, double x, double y, int z, string position_type);
        int get_position(string tagId);


        int set_algorithm(
            string tagId, 
            string algorithm_type, double tuning, int max_floor, int min_floor);


        int set_box(
            string tagId,
            double origin_x,
            double origin_y,
            double width,
            double height);


        int fixed_neighbor_report(string tagId);
        int rssi_test(string tagId);

        int buzz(string tagId);
        int reset_tag(string tagId);

        int set_dwell_time(string tagId, int seconds);


        int set_security(string security_mode, int thresholdDbm);


        /// <summary>
        /// Network calibration offset and scale are passed as strings, unlike the numeric per-tag
        /// settings above.
        /// </summary>
        int set_network_calibration(string offset, string scale);
        int get_network_calibration();

        int set_reporting_interval(string reporting_interval);
        int get_reporting_interval();


        int reset_network();

        int fast_poll();


        int get_model();


        int shutdown();
        int resume();


       


        /// <summary>
        /// Unlike the command methods, this query returns a bool directly rather than an int.
        /// </summary>
        bool is_rate_limited();



        event NewSensorReadingDelegate NewSensorReading;
        event NewSecurityIndicationDelegate NewSecurityIndication;
        event NewCommandResponseDelegate NewCommandResponse;
        event NewAlarmIndicationDelegate NewAlarmIndication;

        event NewSensorStatisticsDelegate NewSensorStatistics;

        event NewRssiMeasurementDelegate NewRssiMeasurement;
        event NewInfoMessageDelegate NewInfoMessage;




    }
}
