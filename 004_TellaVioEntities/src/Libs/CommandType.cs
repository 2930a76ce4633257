/*
 * String constants naming commands, one per command, with no list or lookup over them. Each value
 * is spaced, title-cased text that differs from its identifier, so Firmware_Update_Send_Block
 * holds "Firmware Update Send Block" and RssiTest holds "Rssi Test". Code that stores or matches
 * commands must use these values, and matching with == is sensitive to case and spacing. Because
 * they are const, their values are compiled into every calling assembly, so changing one means
 * rebuilding those callers.
 */
namespace TellaVio.Entities.Libs
{
    public class CommandType
    {
        public const string AccelSensor = "Accel Sensor";
        public const string Activate = "Activate";
        public const string Buzz = "Buzz";
        public const string ClearAlarms = "Clear Alarms";
        public const string DwellTime = "Dwell Time";
        public const string FastPoll = "Fast Poll";
        public const string Firmware_Update_Initialize = "Firmware Update Initialize";
        public const string Firmware_Update_Rollover = "Firmware Update Rollover";
        public const string Firmware_Update_Send_Block = "Firmware Update Send Block";
        public const string FixedRelay = "Fixed Relay";
        /// <summary>
        /// Identifiers mix underscores and camel case, but every value separates its words with
        /// single spaces regardless of the identifier style.
        /// </summary>
        public const string Fixed_Neighbor_Report = "Fixed Neighbor Report";
        public const string Gateway_Boot = "Gateway Boot";
        public const string Gateway_Check = "Gateway Check";
        public const string Gateway_Program = "Gateway Program";
        public const string Gateway_Reflash = "Gateway Reflash";
        public const string Gateway_Version = "Gateway Version";
        public const string GetAlarms = "Get Alarms";
        public const string GetModel = "Get Model";
        public const string GetNetworkCalibration = "Get Network Calibration";
        public const string GetPosition = "Get Position";
        public const string GetReportingInterval = "Get Reporting Interval";
        public const string GetThreshold = "Get Threshold";
        public const string ResetTag = "Reset Tag";
        public const string Reset_Network = "Reset Network";
        public const string Resume = "Resume";
        public const string RssiTest = "Rssi Test";
        public const string SetAlgorithm = "Set Algorithm";
        public const string SetBox = "Set Box";
        public const string SetDwellTime = "Set Dwell Time";
        public const string SetNetworkCalibration = "Set Network Calibration";
        public const string SetPosition = "Set Position";
        public const string SetReportingInterval = "Set Reporting Interval";
        public const string SetSecurity = "Set Security";
        public const string SetTagCalibration = "Set Tag Calibration";
        public const string SetThreshold = "Set Threshold";
        public const string Shutdown = "Shutdown";
    }
}
