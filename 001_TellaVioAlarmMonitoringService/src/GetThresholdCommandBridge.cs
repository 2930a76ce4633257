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
	/// <summary>
	/// Asks the gateway for a tag's sensor threshold. SendCommand takes the tag from ValleVikID and
	/// the threshold type from colon field 1 of the command text. It converts that type with
	/// SetThresholdCommandBridge.GetSensorThresholdTypeFromThresholdType and returns
	/// get_threshold's int result. UpdateCommandData reads the type back from the command text, and
	/// takes the level and duration from the space-separated reply.
	/// </summary>
	public class GetThresholdCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;
		public const int CMDTHRESHOLDTYPEINDEX = 1;

		public const int RESULTLEVELINDEX = 1;
		public const int RESULTDURATIONINDEX = 2;

		ILogger<GetThresholdCommandBridge> logger;
		DataCache dataCache;

		public GetThresholdCommandBridge(DataCache dataCache, ILogger<GetThresholdCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			string tagID = queuedCommand.ValleVikID;
			// For "T1:X" this is "X"; with no field 1, an empty string is passed to the converter.
			string thresholdType = this.GetCommandTextValue(queuedCommand.CommandText, CMDTHRESHOLDTYPEINDEX);

			return gateway.get_threshold(tagID, SetThresholdCommandBridge.GetSensorThresholdTypeFromThresholdType(thresholdType));
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
			string thresholdType = this.GetCommandTextValue(queuedCommand.CommandText, CMDTHRESHOLDTYPEINDEX);

			// These are space-separated reply fields 1 and 2: for "R 50 10" the level is "50" and
			// the duration is "10", and a shorter reply gives empty strings.
			string thresholdLevel = this.GetResponseValue(response, RESULTLEVELINDEX);
			string thresholdDuration = this.GetResponseValue(response, RESULTDURATIONINDEX);
		}
	}
}
