/*
 * SendCommand returns reset_tag's int status as is. UpdateCommandData has an empty try block, so a
 * reply stores nothing.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using TellaVio.AlarmMonitoringService.Libs;

namespace TellaVio.AlarmMonitoringService
{
	/// <summary>
	/// Resets one tag, chosen by ValleVikID, through the gateway.
	/// </summary>
	public class ResetTagCommandBridge : ICommandBridge
	{
		/// <summary>
		/// Field 0 of the command text; SendCommand reads ValleVikID rather than this field.
		/// </summary>
		public const int CMDTAGIDINDEX = 0;

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			string tagID = queuedCommand.ValleVikID;

			return gateway.reset_tag(tagID);
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
			try
			{
			}
			catch (Exception ex)
			{
				// Rethrows with only the original message, prefixed by this class and method name.
				throw new Exception(string.Format("Exception in ResetTagCommandBridge.UpdateCommandData-{0}", ex.Message));
			}
		}
	}
}
