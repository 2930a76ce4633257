/*
 * Client for queued commands covering status and retry bookkeeping, queries for active, queued and
 * retry commands, and counted and paged listings. It also has a family of Run methods, each of
 * which sends a POST with a null body to a route named after the command. Each Run method puts all
 * its arguments into query parameters and returns the long the service answers with. Calls over
 * many commands use ServicesName, while per-command updates and Run calls use ServiceName. A retry
 * can be counted through IncrementRetry or through the incrementRetry flag of UpdateLastAttempt.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class QueuedCommandClient : BaseClient<QueuedCommand>, IQueuedCommandRepository
    {
        public QueuedCommandClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "QueuedCommand";
        protected override string ServicesName => "QueuedCommands";

        /// <summary>
        /// Takes no arguments and sends no body, so which commands are affected is left to the
        /// service.
        /// </summary>
        public async Task UpdateFailures()
        {
            await DoPut(ServicesName, "UpdateFailures", null, new QueryParam[] { });
        }

        /// <summary>
        /// Sends no age or filter, so the cutoff for old commands is left to the service.
        /// </summary>
        public async Task DeleteOld()
        {
            await DoDelete(ServicesName, "Old", null, new QueryParam[] { });
        }

        /// <summary>
        /// commandType is the only filter sent to the Active route.
        /// </summary>
        public async Task<List<QueuedCommand>> GetActive(string commandType)
        {
            var queryParams = new[]
            {
                new QueryParam("commandType", commandType)
            };

            return await DoGet<List<QueuedCommand>>(ServicesName, "Active", queryParams);
        }

        /// <summary>
        /// Builds the same four filters as GetPagedByTypeStatus. Changing one list without the
        /// other would make a count describe a different set than the pages it is paired with.
        /// </summary>
        public async Task<int> GetCountByTypeStatus(string commandType, string status, string search, DateTime? beforeDate)
        {
            var queryParams = new[]
            {
                new QueryParam("commandType", commandType),
                new QueryParam("status", status),
                new QueryParam("search", search),
                new QueryParam("beforeDate", beforeDate),
            };

            return await DoGet<int>(ServicesName, "CountByType", queryParams);
        }

        /// <summary>
        /// page, pageSize, orderColumn and orderDirection are passed through unchecked, so their
        /// ranges and allowed values are set by the service.
        /// </summary>
        public async Task<List<QueuedCommand>> GetPagedByTypeStatus(string commandType, string status, string search, DateTime? beforeDate, int page, int pageSize, string orderColumn, string orderDirection)
        {
            var queryParams = new[]
            {
                new QueryParam("commandType", commandType),
                new QueryParam("status", status),
                new QueryParam("search", search),
                new QueryParam("beforeDate", beforeDate),
                new QueryParam("page", page),
                new QueryParam("pageSize", pageSize),
                new QueryParam("orderColumn", orderColumn),
                new QueryParam("orderDirection", orderDirection),
            };

            return await DoGet<List<QueuedCommand>>(ServicesName, "PagedByType", queryParams);
        }

        public async Task<List<QueuedCommand>> GetQueued()
        {
            return await DoGet<List<QueuedCommand>>(ServicesName, "Queued", new QueryParam[] { });
        }

        /// <summary>
        /// Pairs the AMS name with the lastChecked time as query parameters on the QueuedByAms
        /// route.
        /// </summary>
        public async Task<List<QueuedCommand>> GetQueuedCommandsByAms(string amsName, DateTimeOffset lastChecked)
        {
            var queryParams = new[]
            {
                new QueryParam("amsName", amsName),
                new QueryParam("lastChecked", lastChecked),
            };

            return await DoGet<List<QueuedCommand>>(ServicesName, "QueuedByAms", queryParams);
        }

        public async Task<List<QueuedCommand>> GetRetry()
        {
            return await DoGet<List<QueuedCommand>>(ServicesName, "Retry", new QueryParam[] { });
        }

        /// <summary>
        /// Uses the same kind of route as GetRetry but narrows it by amsName, sent as a query
        /// parameter.
        /// </summary>
        public async Task<List<QueuedCommand>> GetRetryCommandsByAms(string amsName)
        {
            var queryParams = new[]
            {
                new QueryParam("amsName", amsName)
            };

            return await DoGet<List<QueuedCommand>>(ServicesName, "RetryByAms", queryParams);
        }

        /// <summary>
        /// The id goes in the route with no body and no query parameters; for example, 15 gives
        /// IncrementRetry/15.
        /// </summary>
        public async Task IncrementRetry(long queuedCommandId)
        {
            await DoPut(ServiceName, $"IncrementRetry/{queuedCommandId}", null, new QueryParam[] { });
        }

        /// <summary>
        /// The id is in the route as LastAttempt/{id}, while the retry flag and message go as query
        /// parameters. A caller can therefore record an attempt and ask for a retry increment in
        /// one PUT.
        /// </summary>
        public async Task UpdateLastAttempt(long queuedCommandId, bool incrementRetry, string message)
        {
            var queryParams = new[]
            {
                new QueryParam("incrementRetry", incrementRetry),
                new QueryParam("message", message),
            };

            await DoPut(ServiceName, $"LastAttempt/{queuedCommandId}", null, queryParams);
        }

        /// <summary>
        /// Unlike IncrementRetry and UpdateLastAttempt, this sends the id as a query parameter, not
        /// as part of the route.
        /// </summary>
        public async Task UpdateStatus(long id, string status, string reason)
        {
            var queryParams = new[]
            {
                new QueryParam("id", id),
                new QueryParam("status", status),
                new QueryParam("reason", reason),
            };

            await DoPut(ServiceName, "Status", null, queryParams);
        }

        /// <summary>
        /// Each Run method below has this shape. A new one needs its own route segment and query
        /// names that match what the service reads.
        /// </summary>
        public async Task<long> RunActivate(string tagID)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
            };

            return await DoPost<long>(ServiceName, "Activate", null, queryParams);
        }

        public async Task<long> RunResetTag(string tagID)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
            };

            return await DoPost<long>(ServiceName, "ResetTag", null, queryParams);
        }

        /// <summary>
        /// Addresses a reader by numeric id rather than a tag id.
        /// </summary>
        public async Task<long> RunResetNetwork(long readerId)
        {
            var queryParams = new[]
            {
                new QueryParam("readerId", readerId),
            };

            return await DoPost<long>(ServiceName, "ResetNetwork", null, queryParams);
        }

        /// <summary>
        /// dwellTime is an int passed through without range checks.
        /// </summary>
        public async Task<long> RunDwellTime(string tagID, int dwellTime)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
                new QueryParam("dwellTime", dwellTime),
            };

            return await DoPost<long>(ServiceName, "DwellTime", null, queryParams);
        }

        public async Task<long> RunGetPosition(string tagID)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
            };

            return await DoPost<long>(ServiceName, "GetPosition", null, queryParams);
        }

        /// <summary>
        /// enabled is sent as a bool query parameter beside the tag id.
        /// </summary>
        public async Task<long> RunSetAccelSensor(string tagID, bool enabled)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
                new QueryParam("enabled", enabled),
            };

            return await DoPost<long>(ServiceName, "SetAccelSensor", null, queryParams);
        }

        /// <summary>
        /// tuning, maxFloor and minFloor are nullable and passed along as given, so a caller may
        /// leave any of them null.
        /// </summary>
        public async Task<long> RunSetAlgorithmType(string tagID, string algorithmType, double? tuning, int? maxFloor, int? minFloor)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
                new QueryParam("algorithmType", algorithmType),
                new QueryParam("tuning", tuning),
                new QueryParam("maxFloor", maxFloor),
                new QueryParam("minFloor", minFloor),
            };

            return await DoPost<long>(ServiceName, "SetAlgorithmType", null, queryParams);
        }

        /// <summary>
        /// x and y are decimals and z is an int, all sent as query parameters beside the tag id.
        /// </summary>
        public async Task<long> RunSetPosition(string tagID, decimal x, decimal y, int z)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
                new QueryParam("x", x),
                new QueryParam("y", y),
                new QueryParam("z", z),
            };

            return await DoPost<long>(ServiceName, "SetPosition", null, queryParams);
        }

        /// <summary>
        /// Addresses a reader by numeric id rather than a tag, and sends interval as a string.
        /// </summary>
        public async Task<long> RunSetReportingInterval(long readerId, string interval)
        {
            var queryParams = new[]
            {
                new QueryParam("readerId", readerId),
                new QueryParam("interval", interval),
            };

            return await DoPost<long>(ServiceName, "SetReportingInterval", null, queryParams);
        }

        /// <summary>
        /// thresholdDbm is an int sent with the mode flag, and its range is not checked here.
        /// </summary>
        public async Task<long> RunSetSecurityMode(long readerId, bool securityMode, int thresholdDbm)
        {
            var queryParams = new[]
            {
                new QueryParam("readerId", readerId),
                new QueryParam("securityMode", securityMode),
                new QueryParam("thresholdDbm", thresholdDbm),
            };

            return await DoPost<long>(ServiceName, "SetSecurityMode", null, queryParams);
        }

        /// <summary>
        /// threshold is a decimal and duration an int, while thresholdType is passed as a string
        /// without validation.
        /// </summary>
        public async Task<long> RunSetThreshold(string tagID, string thresholdType, decimal threshold, int duration)
        {
            var queryParams = new[]
            {
                new QueryParam("tagID", tagID),
                new QueryParam("thresholdType", thresholdType),
                new QueryParam("threshold", threshold),
                new QueryParam("duration", duration),
            };

            return await DoPost<long>(ServiceName, "SetThreshold", null, queryParams);
        }
    }
}
