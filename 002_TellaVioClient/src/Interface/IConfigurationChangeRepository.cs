/*
 * A standalone contract, not IRepository, for the change feed. It offers reads after a long ID or
 * of the newest record, a parameterless delete, and an insert that returns no ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// The configuration-change feed (ConfigurationChangeClient; the handheld's local ConfigurationChangeRepository).
    /// </summary>
    public interface IConfigurationChangeRepository
    {
        Task<List<ConfigurationChange>> GetAfter(long id, string notMadeBy);
        Task<ConfigurationChange> GetMostRecent();
        Task DeleteOld();
        Task Insert(string tablename, long recordId, string changeEvent, string madeBy);
    }
}
