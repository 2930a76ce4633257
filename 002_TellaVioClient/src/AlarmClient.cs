/*
 * Alarm client built on the shared base client. Besides the inherited operations, it adds a bulk
 * delete on the "Old" sub-route and a popup-alarm fetch keyed by an ID. Both use the plural
 * "Alarms" root.
 */
using System.Collections.Generic;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using System.Threading.Tasks;
using TellaVio.Client.Libs;
using System;

namespace TellaVio.Client
{
    public class AlarmClient : BaseClient<Alarm>, IAlarmRepository
    {
        public AlarmClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "Alarm";

        protected override string ServicesName => "Alarms";

        public async Task DeleteOld()
        {
            await this.DoDelete(ServicesName, "Old", "");
        }

        /// <summary>
        /// The afterID value goes out as a query parameter on the "Popup" sub-route, not as a path
        /// segment.
        /// </summary>
        public async Task<List<Alarm>> GetPopupAlarms(long afterID)
        {
            return await this.DoGet<List<Alarm>>(ServicesName, "Popup", new QueryParam("afterID", afterID));
        }
    }
}
