/*
 * Adds to the shared Alarm record calls a parameterless asynchronous delete and a list query keyed
 * by a long alarm ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Alarms (AlarmClient).
    /// </summary>
    public interface IAlarmRepository : IRepository<Alarm>
    {
        Task DeleteOld();
        Task<List<Alarm>> GetPopupAlarms(long afterID);
    }
}
