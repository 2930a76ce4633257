/*
 * Adds a parameterless asynchronous delete to the shared Event record calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// Events (EventClient).
    /// </summary>
    public interface IEventRepository : IRepository<Event>
    {
        Task DeleteOld();
    }
}
