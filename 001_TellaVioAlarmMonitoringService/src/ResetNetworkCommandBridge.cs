/*
 * Resets the gateway's network. SendCommand ignores the queued command and returns reset_network's
 * int result. UpdateCommandData does no work inside its try block.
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
	public class ResetNetworkCommandBridge : ICommandBridge
	{
		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			return gateway.reset_network();
		}

		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
			try
			{
			}
			catch (Exception ex)
			{
				// Only the original message text is carried over, in a plain Exception that names
				// this class and method.
				throw new Exception(string.Format("Exception in ResetNetworkCommandBridge.UpdateCommandData-{0}", ex.Message));
			}
		}
	}
}
