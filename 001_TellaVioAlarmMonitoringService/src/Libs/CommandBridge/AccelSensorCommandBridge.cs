using System.Threading.Tasks;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;

namespace TellaVio.AlarmMonitoringService.Libs.CommandBridge
{
    /// <summary>
    /// Turns a tag's acceleration sensor on or off; the command text holds the tag and "true" or
    /// "false" (as queued by RunSetAccelSensor).
    /// </summary>
    public class AccelSensorCommandBridge : ICommandBridge
    {
        public const int CMDTAGIDINDEX = 0;
        public const int CMDENABLEDINDEX = 1;

        public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
        {
            string tagID = queuedCommand.ValleVikID;
            bool enabled = bool.TryParse(this.GetCommandTextValue(queuedCommand.CommandText, CMDENABLEDINDEX), out bool e) && e;

            return gateway.accel_sensor(tagID, enabled);
        }

        public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
        {
        }
    }
}
