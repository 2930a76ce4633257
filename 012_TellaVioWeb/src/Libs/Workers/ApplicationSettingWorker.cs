/*
 * Once a day, beginning one minute after Start, writes the configured
 * ValleVikPositionReportingMode back through the application setting repository and then reloads
 * the application setting held in the data cache.
 */
using TellaVio.Web.Libs.Caching;
using System;
using Microsoft.Extensions.Logging;
using System.Threading;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Exceptions;

namespace TellaVio.Web.Libs.Workers
{
    public class ApplicationSettingWorker
    {
        /// <summary>
        /// 60000 ms per minute × 60 × 24 = 86,400,000 ms, which fits in an int.
        /// </summary>
        public const int TIMERMS_1DAY = 60000 * 60 * 24;
        public const int TIMERMS_1MINUTE = 60000;
        public const int TIMERMS_10SECONDS = 10000;

        private readonly IApplicationSettingRepository appSettingRepo;
        private readonly ConfigSettings configSettings;
        private readonly IDataCache dataCache;
        private readonly ILogger<ApplicationSettingWorker> logger;

        private System.Threading.Timer timer;

        public ApplicationSettingWorker(IApplicationSettingRepository appSettingRepo, 
                                        ConfigSettings configSettings, 
                                        IDataCache dataCache, 
                                        ILogger<ApplicationSettingWorker> logger)
        {
            this.appSettingRepo = appSettingRepo;
            this.configSettings = configSettings;
            this.dataCache = dataCache;
            this.logger = logger;
        }

        public void Start()
        {
            // The first run is one minute after Start, then every 24 hours; this timer is never
            // paused.
            timer = new Timer(DoWork, null, TIMERMS_1MINUTE, TIMERMS_1DAY);
        }

        public async void DoWork(object state)
        {
            try
            {
                // The repository update is awaited before the cache refresh, so the refresh runs
                // only after the new mode is stored.
                logger.LogDebug("***************ApplicationSettingWorker Started");
                // reset the vallevik to default
                await appSettingRepo.UpdateValleVikPositionReportingMode(1L, configSettings.ValleVikPositionReportingMode);
                // Update application setting
                await dataCache.UpdateApplicationSetting();
            }
            catch (Exception e)
            {
                // A failure in the update skips that day's cache refresh; the exception is logged
                // with its stack.
                logger.LogError(e, "Got error in ApplicationSettingWorker.DoWork-" + e.Message);
            }
            finally
            {
                // This is logged in finally, so DONE appears even after an error.
                logger.LogDebug("***************ApplicationSettingWorker DONE");
            }
        }
    }
    
}
