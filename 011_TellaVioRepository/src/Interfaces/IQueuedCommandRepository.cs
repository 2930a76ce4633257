/*
 * Adds the queue of commands to the generic table calls. Each Run... method takes a company and a
 * tag ID or reader ID, plus that command's settings, and returns a long. The Get... calls read the
 * queue back by company, reader, or AMS name. UpdateLastAttempt and UpdateStatus then take a
 * command's ID with its outcome.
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
    /// The calls of QueuedCommandRepository, declared from its public methods.
    /// </summary>
    public interface IQueuedCommandRepository : IRepository<QueuedCommand>
    {
        Task DeleteOld();
        Task UpdateFailures(long companyId);
        Task<List<QueuedCommand>> GetActive(long? companyId, string commandType);
        /// <summary>
        /// This call takes the filters of GetPagedByTypeStatus without the paging and ordering
        /// arguments, so the same filters give a total for the pages.
        /// </summary>
        Task<int> GetCountByTypeStatus(long? companyId, string commandType, string status, string search, DateTime? beforeDate);
        Task<List<QueuedCommand>> GetPagedByTypeStatus(long? companyId, string commandType, string status, string search, DateTime? beforeDate, int page, int pageSize, string orderColumn, string orderDirection);
        Task<List<QueuedCommand>> GetQueued(long? companyId);
        Task<List<QueuedCommand>> GetQueuedByReader(long readerId);
        Task<List<QueuedCommand>> GetRetry(long? companyId);
        Task<List<QueuedCommand>> GetRetryByReaders(List<long> readerIds);
        /// <summary>
        /// Unlike GetRetryCommandsByAms, which takes only the AMS name and company, this call also
        /// takes a DateTimeOffset lastChecked.
        /// </summary>
        Task<List<QueuedCommand>> GetQueuedCommandsByAms(string amsName, DateTimeOffset lastChecked, long? companyId);
        Task<List<QueuedCommand>> GetRetryCommandsByAms(string amsName, long? companyId);
        Task UpdateLastAttempt(long companyId, long queuedCommandId, bool incrementRetry, string message);
        Task UpdateStatus(long companyId, long id, string status, string reason);
        Task<long> RunActivate(long companyId, string tagID);
        Task<long> RunResetTag(long companyId, string tagID);
        Task<long> RunResetNetwork(long companyId, long readerId);
        Task<long> RunDwellTime(long companyId, string tagID, int dwellTime);
        Task<long> RunGetPosition(long companyId, string tagID);
        Task<long> RunSetAccelSensor(long companyId, string tagID, bool enabled);
        /// <summary>
        /// Here tuning, maxFloor and minFloor are nullable, so a caller may pass null for any of
        /// them.
        /// </summary>
        Task<long> RunSetAlgorithmType(long companyId, string tagID, string algorithmType, double? tuning, int? maxFloor, int? minFloor);
        Task<long> RunSetPosition(long companyId, string tagID, decimal x, decimal y, int z);
        Task<long> RunSetReportingInterval(long companyId, long readerId, string interval);
        Task<long> RunSetSecurityMode(long companyId, long readerId, bool securityMode, int thresholdDbm);
        Task<long> RunSetThreshold(long companyId, string tagID, string thresholdType, decimal threshold, int duration);
    }
}
