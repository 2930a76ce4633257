/*
 * Implements ICommandBridge by forwarding a queued command's ValleVikID to the gateway's
 * fixed_neighbor_report call and returning that call's integer result.
 */
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace TellaVio.AlarmMonitoringService
{
    public class FixedNeighborReportCommandBridge : ICommandBridge
    {
        private ILogger<FixedNeighborReportCommandBridge> logger;

        public const int CMDTAGIDINDEX = 0;
        public const int RSPXINDEX = 1;
        public const int RSPYINDEX = 2;
        public const int RSPZINDEX = 3;
        public const int RSPPOSITIONINDEX = 4;

        public const string FIXEDPOSITION = "FIX";
        public const string ESTIMATEDPOSITION = "EST";
        public const string UNKNOWNPOSITION = "UNK";

        public FixedNeighborReportCommandBridge(ILogger<FixedNeighborReportCommandBridge> logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Hands the gateway's return value straight back with no checking, so any status or error
        /// code the gateway produces reaches the caller unchanged.
        /// </summary>
        public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
        {
            return gateway.fixed_neighbor_report(queuedCommand.ValleVikID);
        }

        public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
        {
        }

    }
}
