/*
 * Alerting-action client that adds nothing to the shared base client except its route roots:
 * "AlertingAction" for single records and "AlertingActions" for collections.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class AlertingActionsClient : BaseClient<AlertingAction>, IAlertingActionRepository
    {
        public AlertingActionsClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "AlertingAction";

        protected override string ServicesName => "AlertingActions";
    }
}
