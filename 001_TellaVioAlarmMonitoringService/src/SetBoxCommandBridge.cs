/*
 * Sends a box to the gateway for one tag, built from colon-separated command text in which fields
 * 1 to 4 are x, y, width and height. SendCommand takes the tag from ValleVikID and turns each
 * field into a double, using a default when the field is missing or unparsable. It returns
 * set_box's int result. UpdateCommandData has an empty body.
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
	public class SetBoxCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;
		public const int CMDXINDEX = 1;
		public const int CMDYINDEX = 2;
		public const int CMDWIDTHINDEX = 3;
		public const int CMDHEIGHTINDEX = 4;

		ILogger<SetBoxCommandBridge> logger;
		DataCache dataCache;
		IAssetRepository assetRepository;

		public SetBoxCommandBridge(DataCache dataCache, IAssetRepository assetRepository, ILogger<SetBoxCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
			this.assetRepository = assetRepository;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			string tagID = queuedCommand.ValleVikID;

			string xParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDXINDEX);
			// A missing or unparsable x or y becomes 0.0, and width and height below become 10.0;
			// for "T:1.5:2" the call gets 1.5, 2, 10 and 10.
			double xValue = double.TryParse(xParameter, out double x) ? x : 0.0;

			string yParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDYINDEX);
			double yValue = double.TryParse(yParameter, out double y) ? y : 0.0;

			string widthParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDWIDTHINDEX);
			double widthValue = double.TryParse(widthParameter, out double width) ? width : 10.0;

			string heightParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDHEIGHTINDEX);
			double heightValue = double.TryParse(heightParameter, out double height) ? height : 10.0;

			return gateway.set_box(tagID, xValue, yValue, widthValue, heightValue);
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
		}
	}
}
