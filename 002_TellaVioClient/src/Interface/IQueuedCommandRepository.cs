/*
 * Extends the shared QueuedCommand record calls with queue reads by type, status or name, and with
 * retry and status updates. It also adds Run calls, each of which takes a tag or a reader and
 * returns a long.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.Client.Interface
{
    /// <summary>
    /// The device command queue (QueuedCommandClient).
    /// </summary>
    public interface IQueuedCommandRepository : IRepository<QueuedCommand>
    {
        Task UpdateFailures();
        Task DeleteOld();
        Task<List<QueuedCommand>> GetActive(string commandType);
        /// <summary>
        /// Takes the same filters as GetPagedByTypeStatus; beforeDate is a nullable DateTime,
        /// unlike the DateTimeOffset used elsewhere here.
        /// </summary>
        Task<int> GetCountByTypeStatus(string commandType, string status, string search, DateTime? beforeDate);
        Task<List<QueuedCommand>> GetPagedByTypeStatus(string commandType, string status, string search, DateTime? beforeDate, int page, int pageSize, string orderColumn, string orderDirection);
        Task<List<QueuedCommand>> GetQueued();
        Task<List<QueuedCommand>> GetQueuedCommandsByAms(string amsName, DateTimeOffset lastChecked);
        Task<List<QueuedCommand>> GetRetry();
        Task<List<QueuedCommand>> GetRetryCommandsByAms(string amsName);
        /// <summary>
        /// IncrementRetry takes only the ID, while UpdateLastAttempt also takes a flag for
        /// incrementing and a message.
        /// </summary>
        Task IncrementRetry(long queuedCommandId);
        Task UpdateLastAttempt(long queuedCommandId, bool incrementRetry, string message);
        Task UpdateStatus(long id, string status, string reason);
        Task<long> RunActivate(string tagID);
        Task<long> RunResetTag(string tagID);
        Task<long> RunResetNetwork(long readerId);
        Task<long> RunDwellTime(string tagID, int dwellTime);
        Task<long> RunGetPosition(string tagID);
        Task<long> RunSetAccelSensor(string tagID, bool enabled);
        /// <summary>
        /// tuning, maxFloor and minFloor are nullable.
        /// </summary>
        Task<long> RunSetAlgorithmType(string tagID, string algorithmType, double? tuning, int? maxFloor, int? minFloor);
        /// <summary>
        /// x and y are decimals while z is an int.
        /// </summary>
        Task<long> RunSetPosition(string tagID, decimal x, decimal y, int z);
        /// <summary>
        /// This call, RunSetSecurityMode and RunResetNetwork take a long reader ID instead of a tag
        /// ID string.
        /// </summary>
        Task<long> RunSetReportingInterval(long readerId, string interval);
        Task<long> RunSetSecurityMode(long readerId, bool securityMode, int thresholdDbm);
        Task<long> RunSetThreshold(string tagID, string thresholdType, decimal threshold, int duration);
    }
}
