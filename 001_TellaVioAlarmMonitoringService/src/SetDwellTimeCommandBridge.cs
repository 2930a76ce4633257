/*
 * Sets a tag's dwell time. SendCommand takes the tag from ValleVikID and the dwell time from colon
 * field 1 of the command text, then returns set_dwell_time's int result. UpdateCommandData has an
 * empty body.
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
	public class SetDwellTimeCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;
		public const int CMDDWELLTIME = 1;

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			string tagID = queuedCommand.ValleVikID;
			string dwellTimeParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDDWELLTIME);
			int dwellTime = 0;
			// A missing field, or a non-integer such as "2.5", yields 0.
			if (!Int32.TryParse(dwellTimeParameter, out dwellTime))
			{
				dwellTime = 0;
			}
			return gateway.set_dwell_time(tagID, dwellTime);
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
		}
	}
}
