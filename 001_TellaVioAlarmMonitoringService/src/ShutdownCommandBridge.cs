/*
 * Sends a shutdown to the gateway only when the reader ID in the command's first field equals the
 * ID of the reader cached for that gateway in DataCache.ReaderByIReader. Otherwise it returns -1
 * without contacting the gateway.
 */
using System.Threading.Tasks;
using TellaVio.AlarmMonitoringService.Libs;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;

namespace TellaVio.AlarmMonitoringService
{
    public class ShutdownCommandBridge : ICommandBridge
    {
        public const int CMDREADERID = 0;
        public const int RSPACKINDEX = 1;

        private ILogger<ShutdownCommandBridge> logger;
        private DataCache                      dataCache;

        public ShutdownCommandBridge(DataCache dataCache, ILogger<ShutdownCommandBridge> logger)
        {
            this.logger    = logger;
            this.dataCache = dataCache;
        }

        public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
        {
            long readerId = System.Convert.ToInt64(this.GetCommandTextValue(queuedCommand.CommandText, CMDREADERID));
            if (dataCache.ReaderByIReader[gateway].ID == readerId)
            {
                return gateway.shutdown();
            }

            // -1 marks a reader mismatch; UpdateCommandData does nothing with the outcome.
            return -1;
        }
        async public Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response,
                                            QueuedCommand queuedCommand)
        {
        }
    }
}
