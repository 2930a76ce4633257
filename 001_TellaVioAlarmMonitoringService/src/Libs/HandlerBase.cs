/*
 * Holds what every handler subclass reaches through its fields: the shared DataCache, a plain
 * ILogger, and the alarm, alarm acknowledgement, asset and map area repositories, all set once by
 * the protected constructor and read-only afterwards.
 */
using Microsoft.Extensions.Logging;
using TellaVio.Client.Interface;

namespace TellaVio.AlarmMonitoringService.Libs
{
    /// <summary>
    /// What the handlers share: the cache, a logger and the alarm, asset and map area repositories.
    /// </summary>
    public abstract class HandlerBase
    {
        protected readonly DataCache cache;
        /// <summary>
        /// Typed as the plain ILogger so each subclass can pass in its own ILogger&lt;T&gt;.
        /// </summary>
        protected readonly ILogger logger;
        protected readonly IAlarmRepository alarmDao;
        protected readonly IAlarmAckRepository alarmAckDao;
        protected readonly IAssetRepository assetDao;
        protected readonly IMapAreaRepository mapAreaRepository;

        protected HandlerBase(DataCache cache, ILogger logger, IAlarmRepository alarmDao, IAlarmAckRepository alarmAckDao,
            IAssetRepository assetDao, IMapAreaRepository mapAreaRepository)
        {
            this.cache = cache;
            this.logger = logger;
            this.alarmDao = alarmDao;
            this.alarmAckDao = alarmAckDao;
            this.assetDao = assetDao;
            this.mapAreaRepository = mapAreaRepository;
        }
    }
}
