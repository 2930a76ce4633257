/*
 * Resumes a reader through the gateway, but only when the command is addressed to that gateway's
 * reader. SendCommand parses the reader ID from colon field 0 of the command text and compares it
 * with the reader that DataCache maps to this gateway. On a match it returns resume's int result;
 * otherwise it returns -1. UpdateCommandData has an empty body.
 */
using System;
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
	public class ResumeCommandBridge : ICommandBridge
	{
		public const int CMDREADERID = 0;
		public const int RSPACKINDEX = 1;

		ILogger<ResumeCommandBridge> logger;
		DataCache dataCache;
		IAssetRepository assetRepository;

		public ResumeCommandBridge(DataCache dataCache, IAssetRepository assetRepository, ILogger<ResumeCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
			this.assetRepository = assetRepository;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			// Convert.ToInt64 throws FormatException for an empty or non-numeric field, before any
			// gateway call is made.
			long readerID = Convert.ToInt64(this.GetCommandTextValue(queuedCommand.CommandText, CMDREADERID));

			if (this.dataCache.ReaderByIReader[gateway].ID == readerID)
			{
				return gateway.resume();
			}

			return -1;
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
		}
	}
}
