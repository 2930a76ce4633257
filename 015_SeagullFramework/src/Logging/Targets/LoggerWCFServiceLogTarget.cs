/*
 * Describes a log target that sends events to a remote log receiver service, producing an NLog
 * LogReceiverWebServiceTarget set from the endpoint address or the endpoint configuration name.
 */
using NLog.Targets;

namespace Seagull.Framework.Logging.Targets
{
    public class LoggerWCFServiceLogTarget : LoggerTarget
    {
        public LoggerWCFServiceLogTarget()
        {
        }

        public string EndpointAddress { get; set; }
        public string EndpointConfigurationName { get; set; }

        public override Target CreateTarget()
        {
            // Binary encoding is on, event properties are included, and this target's Layout is
            // sent as the client id.
            return new NLog.Targets.LogReceiverWebServiceTarget
            {
                EndpointAddress = this.EndpointAddress,
                EndpointConfigurationName = this.EndpointConfigurationName,
                UseBinaryEncoding = true,
                IncludeEventProperties = true,
                ClientId = this.Layout,
            };
        }

    }
}
