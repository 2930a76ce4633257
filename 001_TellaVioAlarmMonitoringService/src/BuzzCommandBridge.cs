/*
 * Sends a buzz to one tag. SendCommand takes the tag ID from the command's ValleVikID and returns
 * the gateway's int result from buzz unchanged. The command text is not parsed, and
 * UpdateCommandData has an empty body, so a reply leaves the cache and repository untouched.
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
	public class BuzzCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;

		ILogger<BuzzCommandBridge> logger;
		DataCache dataCache;
		IAssetRepository assetRepository;

		public BuzzCommandBridge(DataCache dataCache, IAssetRepository assetRepository, ILogger<BuzzCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
			this.assetRepository = assetRepository;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			// The tag comes from ValleVikID; CMDTAGIDINDEX is not read here.
			string tagID = queuedCommand.ValleVikID;

			// Whatever int the gateway returns goes back to the caller unchanged.
			return gateway.buzz(tagID);
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
		}
	}
}
