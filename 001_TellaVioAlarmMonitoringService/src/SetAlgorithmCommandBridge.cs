/*
 * Sets a tag's algorithm on the gateway from colon-separated command text. Field 1 is the
 * algorithm type, passed as raw text, and fields 2 to 4 are tuning, max floor and min floor. Each
 * numeric field that is missing or fails to parse falls back to a fixed default, and SendCommand
 * returns set_algorithm's int result. UpdateCommandData parses the tag, type and tuning again,
 * using the same default.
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
	public class SetAlgorithmCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;
		public const int CMDALGORITHMTYPE = 1;
		public const int CMDTUNING = 2;
		public const int CMDMAXFLOOR = 3;
		public const int CMDMINFLOOR = 4;

		ILogger<SetAlgorithmCommandBridge> logger;
		DataCache dataCache;

		public SetAlgorithmCommandBridge(DataCache dataCache, ILogger<SetAlgorithmCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			string tagID = queuedCommand.ValleVikID;
			// An absent type field becomes an empty string, not a default.
			string algorithmTypeParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDALGORITHMTYPE);

			string tuningParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDTUNING);
			// For example, "T:A:0.5::-90" gives tuning 0.5, max floor 127 from the empty field 3,
			// and min floor -90; parsing follows the current culture.
			double tuning = double.TryParse(tuningParameter, out double result) ? result : 0.2;

			string maxFloorParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDMAXFLOOR);
			int maxFloor = int.TryParse(maxFloorParameter, out int intResult1) ? intResult1 : 127;

			string minFloorParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDMINFLOOR);
			int minFloor = int.TryParse(minFloorParameter, out int intResult2) ? intResult2 : -127;

			return gateway.set_algorithm(tagID, algorithmTypeParameter, tuning, maxFloor, minFloor);
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
			string tagID = queuedCommand.ValleVikID;
			string algorithmTypeParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDALGORITHMTYPE);

			string tuningParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDTUNING);
			double tuning = double.TryParse(tuningParameter, out double result) ? result : 0.2;
		}
	}
}
