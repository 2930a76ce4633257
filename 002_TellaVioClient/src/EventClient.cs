/*
 * Provides the event endpoints on top of BaseClient, adding only a call that deletes old events
 * through the plural resource name and the Old sub-path.
 */
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class EventClient : BaseClient<Event>, IEventRepository
    {
        public EventClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName
        {
            get { return "Event"; }
        }

        protected override string ServicesName
        {
            get { return "Events"; }
        }

        public async Task DeleteOld()
        {
            await DoDelete(ServicesName, "Old");
        }
    }
}
