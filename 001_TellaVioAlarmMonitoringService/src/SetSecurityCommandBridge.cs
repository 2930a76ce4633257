/*
 * Sends a security setting to the gateway for the reader named by the command's ReaderID. Colon
 * field 0 of the command text goes to set_security as its first argument, and field 1 goes as an
 * integer threshold. On a match with the cached reader it returns the gateway's int result;
 * otherwise it returns -1.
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
	public class SetSecurityCommandBridge : ICommandBridge
	{
		public const int CMDSECURITYMODE = 0;
		public const int CMDTHRESHOLDDBM = 1;
        public const int RSPACKINDEX = 1;

        ILogger<SetSecurityCommandBridge> logger;
		DataCache dataCache;
		IAssetRepository assetRepository;

		public SetSecurityCommandBridge(DataCache dataCache, IAssetRepository assetRepository, ILogger<SetSecurityCommandBridge> logger)
		{
			this.logger = logger;
			this.dataCache = dataCache;
			this.assetRepository = assetRepository;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			long readerID = (long)queuedCommand.ReaderID;
			string tagID = this.GetCommandTextValue(queuedCommand.CommandText, CMDSECURITYMODE);
			// This is parsed before the reader check, so an empty or non-numeric field throws
			// FormatException even on a gateway that would return -1; "M:-70" gives -70.
			int thresholdDBM = Convert.ToInt32(this.GetCommandTextValue(queuedCommand.CommandText, CMDTHRESHOLDDBM));

			if (this.dataCache.ReaderByIReader[gateway].ID == readerID)
			{
				return gateway.set_security(tagID, thresholdDBM);
			}

			return -1;
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
		}
	}
}
