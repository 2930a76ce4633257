/*
 * Declares session calls apart from IRepository, keyed by a ticket ID string, and none of them
 * takes a company ID. Insert takes a whole Session, UpdateStamp, Delete and ValidateSession take a
 * ticket, and DeleteOld takes a count of minutes.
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
    /// The calls of SessionRepository, declared from its public methods.
    /// </summary>
    public interface ISessionRepository
    {
        Task Insert(Session session);
        Task UpdateStamp(string ticketId);
        Task<int> GetUserCount();
        Task DeleteOld(int minutes);
        Task DeleteAll();
        Task FlagLicenseExceeded();
        Task<List<string>> GetSessionNames();
        Task Delete(string ticket);
        Task<Session> ValidateSession(string ticketId);
    }
}
