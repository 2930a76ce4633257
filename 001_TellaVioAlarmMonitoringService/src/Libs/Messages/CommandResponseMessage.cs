/*
 * Bundles the result of a command sent through a gateway into one object. The constructor fills
 * every property, and all of them stay publicly settable afterwards.
 */
using TellaVio.Devices;
using TellaVio.Devices.Interfaces;

namespace TellaVio.AlarmMonitoringService.Libs.Messages
{
    public class CommandResponseMessage
    {
        /// <summary>
        /// Each argument maps to the property of the same position, so bFinal sets Final and
        /// iGateway sets IGateway.
        /// </summary>
        public CommandResponseMessage(IGateway iGateway, int commandHandle, bool success, bool bFinal, string response, string failureMessage)
        {
			IGateway = iGateway;
			CommandHandle = commandHandle;
			Success = success;
			Final = bFinal;
			Response = response;
			FailureMessage = failureMessage;
		}

		public IGateway IGateway { get; set; }
		public int CommandHandle { get; set; }
		public bool Success { get; set; }
		public bool Final { get; set; }
		public string Response { get; set; }
		public string FailureMessage { get; set; }
	}
}
