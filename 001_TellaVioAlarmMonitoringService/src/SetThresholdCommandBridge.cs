/*
 * Turns a queued set-threshold command into one gateway set_threshold call. The threshold type,
 * level and duration are read from CommandText by field position through GetCommandTextValue, and
 * the target comes from the command's ValleVikID. An empty level gets a per-type default,
 * temperatures are converted to Celsius when the application setting is Fahrenheit, and the type
 * label is mapped to the sensor's label before sending.
 */
using System;
using System.Threading.Tasks;

using TellaVio.AlarmMonitoringService.Libs;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;

namespace TellaVio.AlarmMonitoringService
{
    public class SetThresholdCommandBridge : ICommandBridge
    {
        /// <summary>
        /// Zero-based field positions within CommandText, passed to GetCommandTextValue.
        /// </summary>
        public const int CMDTAGIDINDEX = 0;
        public const int CMDTHRESHOLDTYPEINDEX = 1;
        public const int CMDLEVELINDEX = 2;
        public const int CMDDURATIONIDEX = 3;

        private ILogger<SetThresholdCommandBridge> logger;
        private DataCache dataCache;

        public SetThresholdCommandBridge(DataCache dataCache, ILogger<SetThresholdCommandBridge> logger)
        {
            this.logger = logger;
            this.dataCache = dataCache;
        }

        public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
        {
            var vallevik = queuedCommand.ValleVikID;
            var thresholdType = this.GetCommandTextValue(queuedCommand.CommandText, CMDTHRESHOLDTYPEINDEX);
            var level = this.GetCommandTextValue(queuedCommand.CommandText, CMDLEVELINDEX);
            var duration = this.GetCommandTextValue(queuedCommand.CommandText, CMDDURATIONIDEX);
            if (level.Length == 0)
            {
                switch (thresholdType)
                {
                    case "Temperature Lower":
                    case "Temperature Upper":
                        level = "25.0";
                        break;
                    case "Acceleration Upper (g)":
                        level = "3.0";
                        break;
                    case "Battery":
                        level = "2.0";
                        break;
                }
            }

            double doubleLevel = Convert.ToDouble(level);
            if (thresholdType == "Temperature Lower" ||
                thresholdType == "Temperature Upper")
            {
                // The mapped temperature labels are in °C, so with a Fahrenheit setting the
                // entered value is converted: 77 gives 5/9 × (77 − 32) = 25.
                if (dataCache.ApplicationSetting.TemperatureFormat == "Fahrenheit")
                {
                    double degreesCelcius = 5.0 / 9.0 * (doubleLevel - 32.0);
                    doubleLevel = degreesCelcius;
                }
            }
            // Returns the gateway's integer result unchanged; the duration is parsed as a whole
            // number.
            return gateway.set_threshold(vallevik, SetThresholdCommandBridge.GetSensorThresholdTypeFromThresholdType(thresholdType),
                                                        doubleLevel, Convert.ToInt32(duration));
        }
        async public Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response,
                                            QueuedCommand queuedCommand)
        {
        }

        /// <summary>
        /// Maps the command's type label to the sensor label with units; Battery becomes Battery
        /// Lower (V), and any unlisted type becomes an empty string.
        /// </summary>
        internal static string GetSensorThresholdTypeFromThresholdType(string thresholdType)
        {
            switch (thresholdType)
            {
                case "Temperature Lower":
                    return "Temperature Lower (°C)";
                case "Temperature Upper":
                    return "Temperature Upper (°C)";
                case "Acceleration Upper (g)":
                    return "Acceleration Upper (g)";
                case "Light Level Upper (Lx)":
                    return "Light Level Upper (Lx)";
                case "Battery":
                    return "Battery Lower (V)";
                default:
                    return string.Empty;
            }
        }
    }
}
