/*
 * Runs on a timer and, when the cached application setting enables asset-unseen handling, fetches
 * the assets whose unseen limit was exceeded since the previous check. For each fetched asset it
 * runs that asset's alerting action with a tag observation built for the purpose, then marks every
 * fetched asset as notified. Start arms the timer, and DoWork pauses it for the length of a pass
 * and rearms it in finally. The lastChecked field carries the cutoff from one pass to the next,
 * and Start must run before DoWork because DoWork calls timer.Change.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Microsoft.Extensions.Logging;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace TellaVio.Web.Libs.Workers
{
    public class AssetTimeoutWorker
    {
        /// <summary>
        /// Timer period in milliseconds (60000 ms = 60 s), also used as the upper bound for the
        /// random first delay.
        /// </summary>
        public const int TIMERMS_THRESHOLD = 60000;
        public const string PROCESSORID = "ASSET TIMEOUT WORKER";

        private IAssetRepository assetRepo;
        private readonly IReaderRepository readerRepo;
        private readonly IApplicationSettingRepository appSettingRepo;
        private readonly IDataCache dataCache;
        private readonly IServerStatusRepository serverStatusRepository;
        private readonly IEventRepository eventRepository;
        private readonly ILocationHistoryRepository locationHistoryRepository;
        private readonly AlertingActionHandler alertingActionHandler;
        private readonly ILogger<AssetTimeoutWorker> logger;

        /// <summary>
        /// Starts ten years before construction, so the first query passes a cutoff far in the
        /// past; after each enabled pass that gets the list it moves to the time of that pass.
        /// </summary>
        private DateTimeOffset lastChecked = DateTimeOffset.Now.AddYears(-10);
        private System.Threading.Timer timer;

        
        public AssetTimeoutWorker(IAssetRepository assetRepo, IReaderRepository readerRepo, IApplicationSettingRepository appSettingRepo, 
                IDataCache dataCache, IServerStatusRepository serverStatusRepository, IEventRepository eventRepository, 
                ILocationHistoryRepository locationHistoryRepository, AlertingActionHandler alertingActionHandler, ILogger<AssetTimeoutWorker> logger)
        {
            this.assetRepo = assetRepo;
            this.readerRepo = readerRepo;
            this.alertingActionHandler = alertingActionHandler;
            this.appSettingRepo = appSettingRepo;
            this.dataCache = dataCache;
            this.serverStatusRepository = serverStatusRepository;
            this.eventRepository = eventRepository;
            this.locationHistoryRepository = locationHistoryRepository;
            this.logger = logger;
        }

        public void Start()
        {            
            logger.LogInformation("CleanUpWorker.Start");
            Random rnd = new Random();
            // Next(5000, 60000) returns 5000..59999, so the first pass comes 5 to 60 seconds after
            // Start and later passes follow every 60 s.
            int randomStart = rnd.Next(5000, TIMERMS_THRESHOLD);
            this.timer = new System.Threading.Timer(DoWork, null, randomStart, TIMERMS_THRESHOLD);
        }

        public void Stop()
        {

        }
        /// <summary>
        /// As an async void timer callback it has no caller to receive exceptions, so every failure
        /// ends in the catch below and the timer is rearmed in finally.
        /// </summary>
        public async void DoWork(object? state)
        {
            try
            {
                // Change(-1, -1) disables the timer while the awaits below run, so a slow pass
                // cannot overlap the next tick.
                timer.Change(-1, -1);

                var appSetting = await dataCache.GetApplicationSetting();
                logger.LogDebug($"AssetTimeoutWorker.DoWork. Enable Asset Unseen? {appSetting.EnableAssetUnseen}");
                
                if (appSetting.EnableAssetUnseen)
                {
                    List<Asset> unseenAssets = await this.assetRepo.GetUnseenExceeded(this.lastChecked);
                    logger.LogDebug($"AssetTimeoutWorker.DoWork. Got {unseenAssets.Count} assets");
                    // Set only after the query returns; if the query throws, the cutoff stays put
                    // and the next pass asks for the same window again.
                    this.lastChecked = DateTimeOffset.Now;

                    foreach (var asset in unseenAssets)
                    {

                        // Assets with no alerting action get no alert here, but they are still
                        // marked notified at the end of the pass.
                        if (asset.AlertingActionID != null)
                        {
                            // The RFID tag is preferred and the ValleVik ID is used only when the RFID
                            // tag is blank.
                            var assetTag = string.IsNullOrWhiteSpace(asset.RfidTag) ? asset.ValleVikID : asset.RfidTag;
                            logger.LogDebug($"AssetTimeoutWorker.DoWork. Processing unseen asset with tag {assetTag} and lastObservedTime of {asset.LastObservedTime}");

                            if (string.IsNullOrWhiteSpace(assetTag))
                            {
                                logger.LogError("Unable to take action on Asset Timeout for asset with name {0} because this asset has no RFID value associated with it.", asset.Name);
                            }
                            else
                            {
                                // Only company, time and tag are filled in; if CompanyID is null,
                                // .Value throws, the outer catch ends the pass and
                                // AddUnseenNotified is skipped for the whole batch.
                                TagObservation tagObservation = new TagObservation()
                                {
                                    CompanyID = asset.CompanyID.Value,
                                    Received = DateTimeOffset.Now,
                                    TagID = assetTag,
                                };


                                var alertingAction = await dataCache.GetAlertingAction(asset.AlertingActionID.Value);
                                // No reader saw the asset, so null is passed as the reader, with
                                // "Asset Unseen Timeout" as the cause.
                                await alertingActionHandler.RunAlertingAction(alertingAction, tagObservation, null, "Asset Unseen Timeout");
                            }

                        }
                    }

                    if (unseenAssets.Count > 0)
                    {
                        // IDs come from every fetched asset, including those skipped for a missing
                        // action or tag.
                        long[] assetIds = unseenAssets.Select(p => p.ID.Value).ToArray();
                        logger.LogDebug("AssetTimeoutWorker.DoWork. AddUnseenNotified on ids " + string.Join(',', assetIds) + " ");
                        await this.assetRepo.AddUnseenNotified(assetIds);
                    }

                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Got error in CleanUpWorker.DoWork-" + ex.Message);
            }
            finally
            {
                // Rearms with a 60 s delay and period after every pass, including failed ones and
                // ones with the setting off.
                timer.Change(TIMERMS_THRESHOLD, TIMERMS_THRESHOLD);
            }
        }
    }
}
