/*
 * Requests a tag's position through the gateway. SendCommand takes the tag from the command's
 * ValleVikID, ignores the command text, and returns the int result of get_position.
 * UpdateCommandData has an empty body, so this class does not parse or store a position reply.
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
	public class GetPositionCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;
		public const int RSPXINDEX = 1;
		public const int RSPYINDEX = 2;
		public const int RSPZINDEX = 3;
		public const int RSPPOSITIONINDEX = 4;

		public const string FIXEDPOSITION = "FIX";
		public const string ESTIMATEDPOSITION = "EST";
		public const string UNKNOWNPOSITION = "UNK";

		ILogger<GetPositionCommandBridge> logger;
		DataCache dataCache;
		IAssetRepository assetRepository;
		private readonly IFixedValleVikRepository fixedTagRepository;

		public GetPositionCommandBridge(DataCache dataCache, IAssetRepository assetRepository, IFixedValleVikRepository fixedTagRepository, ILogger<GetPositionCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
			this.assetRepository = assetRepository;
			this.fixedTagRepository = fixedTagRepository;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			string tagID = queuedCommand.ValleVikID;

			// The ValleVikID string is passed through without any check here, so an empty ID
			// reaches get_position as is.
			return gateway.get_position(tagID);
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
		}
	}
}
