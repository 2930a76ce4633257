/*
 * Exposes alarm-acknowledgement records through the shared base client, supplying only its
 * singular "AlarmAck" and plural "AlarmAcks" route roots.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using PubSub;

namespace TellaVio.Client
{
    public class AlarmAckClient : BaseClient<AlarmAck>, IAlarmAckRepository
    {
        public AlarmAckClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }
        protected override string ServiceName => "AlarmAck";

        protected override string ServicesName => "AlarmAcks";
    }
}
