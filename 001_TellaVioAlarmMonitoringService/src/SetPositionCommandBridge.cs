/*
 * SendCommand and UpdateCommandData parse the same colon-separated command text: field 1 is x,
 * field 2 is y, field 3 is z and field 4 is the position type, with the tag taken from ValleVikID.
 * SendCommand sends x and y rounded to three decimals, plus the raw position type, and returns
 * set_position's int result. UpdateCommandData loads the tag's FixedValleVik record, writes x, y,
 * z and the current time into it, and saves it through the repository.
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
	/// <summary>
	/// Sets a tag's position on the gateway, then mirrors the same values into the FixedValleVik
	/// record.
	/// </summary>
	public class SetPositionCommandBridge : ICommandBridge
	{
		public const int CMDTAGIDINDEX = 0;
		public const int CMDXINDEX = 1;
		public const int CMDYINDEX = 2;
		public const int CMDZINDEX = 3;
		public const int CMDPOSITIONTYPEINDEX = 4;

		private readonly IFixedValleVikRepository fixedValleVikRepository;
		ILogger<SetPositionCommandBridge> logger;

		public SetPositionCommandBridge(IFixedValleVikRepository fixedValleVikRepository, ILogger<SetPositionCommandBridge> logger)
		{
			this.fixedValleVikRepository = fixedValleVikRepository;
			this.logger = logger;
		}

		public int SendCommand(QueuedCommand queuedCommand, IGateway gateway)
		{
			string tagID = queuedCommand.ValleVikID;

			string xParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDXINDEX);
			double xValue = double.TryParse(xParameter, out double x) ? x : 0.0;

			string yParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDYINDEX);
			double yValue = double.TryParse(yParameter, out double y) ? y : 0.0;

			string zParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDZINDEX);
			// z is an integer; a missing or non-integer field such as "2.5" gives 1.
			int zValue = int.TryParse(zParameter, out int z) ? z : 1;

			string positionType = this.GetCommandTextValue(queuedCommand.CommandText, CMDPOSITIONTYPEINDEX);

			// For example, "T:1.23456:2:3:FIX" sends 1.235, 2, 3 and "FIX", while
			// UpdateCommandData stores x without rounding as 1.23456.
			return gateway.set_position(tagID, Math.Round(xValue, 3), Math.Round(yValue, 3), zValue, positionType);
		}

		/// <summary>
		/// Runs for each reply whatever success and final hold, since neither is checked.
		/// </summary>
		public async Task UpdateCommandData(IGateway iGateway, bool success, bool final, string response, QueuedCommand queuedCommand)
		{
			string tagID = queuedCommand.ValleVikID;

			string xParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDXINDEX);
			double xValue = double.TryParse(xParameter, out double x) ? x : 0.0;

			string yParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDYINDEX);
			double yValue = double.TryParse(yParameter, out double y) ? y : 0.0;

			string zParameter = this.GetCommandTextValue(queuedCommand.CommandText, CMDZINDEX);
			int zValue = int.TryParse(zParameter, out int z) ? z : 1;

			string positionType = this.GetCommandTextValue(queuedCommand.CommandText, CMDPOSITIONTYPEINDEX);

			// No null check is made; a tag with no FixedValleVik record throws at the assignments
			// below.
			FixedValleVik vallevik = await this.fixedValleVikRepository.GetByValleVikID(tagID);

			vallevik.ValleVikX = xValue;
			vallevik.ValleVikY = yValue;
			vallevik.ValleVikZ = zValue;
			// DateTimeOffset.Now is local time with its offset, taken when the reply is handled.
			vallevik.ValleVikLastSeen = DateTimeOffset.Now;

			await this.fixedValleVikRepository.Update(vallevik);
		}
	}
}
