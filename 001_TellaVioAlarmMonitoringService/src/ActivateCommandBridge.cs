/*
 * Turns a queued command into a gateway call. SendCommand reads the tag from the command's
 * ValleVikID and returns the int result of the gateway's rssi_test for that tag. UpdateCommandData
 * has an empty body and completes at once, so a gateway reply changes no cache or repository
 * state.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using TellaVio.AlarmMonitoringService.Libs;

namespace TellaVio.AlarmMonitoringService
{
	public class ActivateCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;

		ILogger<ActivateCommandBridge> logger;
		DataCache dataCache;
		IAssetRepository assetRepository;

		public ActivateCommandBridge(DataCache dataCache, IAssetRepository assetRepository, ILogger<ActivateCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
			this.assetRepository = assetRepository;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			// The tag comes from ValleVikID, not from CMDTAGIDINDEX in the command text.
			string tagID = queuedCommand.ValleVikID;

			// Whatever int the gateway returns goes back to the caller unchanged.
			return gateway.rssi_test(tagID);
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
		}
	}
}
