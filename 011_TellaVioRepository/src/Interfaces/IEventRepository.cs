/*
 * Inserts events from three input types, alarm indications, tag movements and tag observations,
 * each through its own Insert overload that returns a nullable long. These sit beside the generic
 * table calls, while DeleteOld and InsertTagNotProvisioned return no value.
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
    /// The calls of EventRepository, declared from its public methods.
    /// </summary>
    public interface IEventRepository : IRepository<Event>
    {
        Task DeleteOld();
        Task<long?> Insert(AlarmIndication entity);
        Task<long?> Insert(TagMovement tagMovement);
        Task<long?> Insert(TagObservation tagObservation);
        Task InsertTagNotProvisioned(string valleVikID, string rfidTag, long companyID);
    }
}
