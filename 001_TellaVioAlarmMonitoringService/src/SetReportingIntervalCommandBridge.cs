/*
 * Sets a reader's reporting interval through the gateway when the command's ReaderID matches the
 * reader that DataCache maps to this gateway. SendCommand maps the label in colon field 0 of the
 * command text to a short code and returns set_reporting_interval's int result, or -1 for any
 * other gateway. UpdateCommandData has an empty body.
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
	public class SetReportingIntervalCommandBridge : ICommandBridge
	{
		public const int CMDINTERVAL = 0;
		public const int RSPACKINDEX = 1;

		ILogger<SetReportingIntervalCommandBridge> logger;
		DataCache dataCache;
		IAssetRepository assetRepository;

		public SetReportingIntervalCommandBridge(DataCache dataCache, IAssetRepository assetRepository, ILogger<SetReportingIntervalCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
			this.assetRepository = assetRepository;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			long readerID = (long)queuedCommand.ReaderID;
			string reportingInterval = "Any";
			string reportingIntervalParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDINTERVAL);
			// Matching is exact and case-sensitive: "2 Hours" becomes "2H", while "2 hours" or an
			// empty field falls to the default "1H", so the initial "Any" is never sent.
			switch (reportingIntervalParameter)
			{
				case "15 Minutes":
					reportingInterval = "15M";
					break;
				case "30 Minutes":
					reportingInterval = "30M";
					break;
				case "1 Hour":
					reportingInterval = "1H";
					break;
				case "2 Hours":
					reportingInterval = "2H";
					break;
				case "4 Hours":
					reportingInterval = "4H";
					break;
				case "6 Hours":
					reportingInterval = "6H";
					break;
				case "12 Hours":
					reportingInterval = "12H";
					break;
				case "24 Hours":
					reportingInterval = "24H";
					break;
				default:
					reportingInterval = "1H";
					break;
			}

			// A gateway whose cached reader ID differs gets -1, and no gateway call is made.
			if (this.dataCache.ReaderByIReader[gateway].ID == readerID)
			{
				return gateway.set_reporting_interval(reportingInterval);
			}

			return -1;
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
        }
	}
}
