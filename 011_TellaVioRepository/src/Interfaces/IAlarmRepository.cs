/*
 * Alarm calls on top of IRepository<Alarm>, all asynchronous: removing old alarms, reading popup
 * alarms for a company, and inserting new ones.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TellaVio.Repository.Interfaces
{
    /// <summary>
    /// The calls of AlarmRepository, declared from its public methods.
    /// </summary>
    public interface IAlarmRepository : IRepository<Alarm>
    {
        Task DeleteOld();
        Task<List<Alarm>> GetPopupAlarms(long companyId, long afterID);
        /// <summary>
        /// The three Insert overloads record an alarm from a tag observation with its event type,
        /// from a reader, or from an alarm indication, each with an AlertingAction; the returned ID
        /// is nullable.
        /// </summary>
        Task<long?> Insert(TagObservation tagObservation, string eventType, AlertingAction alertingAction);
        Task<long?> Insert(Reader reader, AlertingAction alertingAction);
        Task<long?> Insert(AlarmIndication alarmIndication, AlertingAction alertingAction);
    }
}
