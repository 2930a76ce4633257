using System.Threading.Tasks;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;

namespace TellaVio.AlarmMonitoringService
{
    /// <summary>
    /// Turns one queued command of a command type into its gateway call. SendCommand returns the
    /// gateway's command handle (-1 when nothing was sent); UpdateCommandData records what the
    /// final response brought.
    /// </summary>
    public interface ICommandBridge
    {
        int SendCommand(QueuedCommand queuedCommand, IGateway gateway);

        Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand);
    }
}
