/*
 * Gets tag reads from a TagObservationHandler on a timer and decides for each read whether to
 * write a new asset location and location history. Two in-memory dictionaries keyed by tag ID
 * carry state between passes: when each tag was last processed and which location ID was last
 * saved for it. A read leads to a save when the tag has no record from the last hour, or when the
 * location found from its reader and antenna differs from the saved one. The location actually
 * written is then refined from the nearest fixed beacon, the antenna or the reader, and that same
 * choice supplies the alerting action. If one tag fails, both dictionaries are restored for that
 * tag and the loop moves on.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using Microsoft.Extensions.Logging;
using ServiceStack;
using System;
using System.Collections.Generic;

namespace TellaVio.Web.Libs.Workers
{
    public class BatchBeaconWorker<T>  where T: TagObservation
    {
        private readonly TagObservationHandler<T> tagObservationHandler;
        private readonly AssetRepository assetRepository;
        private readonly EventRepository eventRepository;
        private readonly AlertingActionHandler alertingActionHandler;
        private readonly LocationHistoryRepository locationHistoryRepository;
        private readonly IDataCache dataCache;
        private readonly ILogger<BatchBeaconWorker<T>> logger;


        private System.Threading.Timer timer;
        /// <summary>
        /// Time each tag was last processed. It is set for every read whose reader and location
        /// resolve, even when nothing is saved, and is compared against a 3600-second window.
        /// </summary>
        private Dictionary<string, DateTimeOffset> tagObservationLastSeen = new Dictionary<string, DateTimeOffset>();
        /// <summary>
        /// Location ID last saved per tag. It holds the location looked up from reader and antenna,
        /// stored before the beacon, antenna or reader refinement replaces it.
        /// </summary>
        private Dictionary<string, long> lastSavedTagLocation = new Dictionary<string, long>();

        public BatchBeaconWorker(TagObservationHandler<T> tagObservationHandler, AssetRepository assetRepository, EventRepository eventRepository, 
            AlertingActionHandler alertingActionHandler, LocationHistoryRepository locationHistoryRepository, IDataCache dataCache, ILogger<BatchBeaconWorker<T>> logger)
        {
            this.tagObservationHandler = tagObservationHandler;
            this.assetRepository = assetRepository;
            this.eventRepository = eventRepository;
            this.alertingActionHandler = alertingActionHandler;
            this.locationHistoryRepository = locationHistoryRepository;
            this.dataCache = dataCache;
            this.logger = logger;
        }

        /// <summary>
        /// Returns null for a tag never saved, or one removed by rollback.
        /// </summary>
        public long? GetLastSavedTagLocation(string tagId)
        {
            if (lastSavedTagLocation.ContainsKey(tagId))
            {
                return lastSavedTagLocation[tagId];
            }
            return null;
        }

        /// <summary>
        /// The indexer adds a new key or overwrites the existing one.
        /// </summary>
        public void AddLastSavedTagLocation(string tagId, long location)
        {
            this.lastSavedTagLocation[tagId] = location;
        }

        public void RemoveLastSavedTagLocation(string tagId)
        {
            if (lastSavedTagLocation.ContainsKey(tagId))
            {
                lastSavedTagLocation.Remove(tagId);
            }
        }

        private void RemoveTagObservationLastSeen(string tagId)
        {
            if (tagObservationLastSeen.ContainsKey(tagId))
            {
                tagObservationLastSeen.Remove(tagId);
            }
        }

        private void UpdateTagObservationLastSeen(string tagId)
        {
            tagObservationLastSeen[tagId] = DateTimeOffset.Now;
        }

        private DateTimeOffset? GetTagObservationLastSeen(string tagId)
        {
            if (tagObservationLastSeen.ContainsKey(tagId))
            {
                return tagObservationLastSeen[tagId];
            }
            return null;
        }

        /// <summary>
        /// A timer callback that is async void, so all failures are caught and logged here and the
        /// timer, unless stopped, is restarted in finally.
        /// </summary>
        public async void DoWork(object? state)
        {
            try
            {
                // Pauses the timer for the whole pass so a slow pass cannot overlap the next tick.
                this.timer.Change(-1, -1);

                var tagReads = this.tagObservationHandler.GetTagReads();


                foreach (var tagRead in tagReads)
                {
                    // Both values are captured before any change so the catch can put them back if
                    // this tag fails part way through.
                    var previousLastSeen = GetTagObservationLastSeen(tagRead.TagID);
                    var previousSavedLocation = GetLastSavedTagLocation(tagRead.TagID);
                    try
                    {
                    logger.LogInformation("**********BatchBeaconWorker.DoWork Start for tag {0} at time {1}", tagRead.TagID, tagRead.Received);

                    bool updateAssetLocation = false;
                    bool updateLocationHistory = false;


                    // A null ReaderID makes .Value throw into the per-tag catch; an unknown reader
                    // or unresolved location leaves both dictionaries untouched.
                    var reader = await this.dataCache.GetReader(tagRead.ReaderID.Value);
                    if (reader != null)
                    {
                        var location = await this.dataCache.GetLocation(reader, tagRead.AntennaID);
                        if (location != null)
                        {
                            var lastSeenObservation = GetTagObservationLastSeen(tagRead.TagID);
                            // A tag with no record counts as old, so its first read always saves.
                            bool beaconOld = !lastSeenObservation.HasValue;

                            if (lastSeenObservation.HasValue)
                            {
                                double secs = (DateTimeOffset.Now - lastSeenObservation.Value).TotalSeconds;
                                logger.LogInformation($"*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*BatchBeaconWorker. beaconOld? Tag={tagRead.TagID}. seconds={secs}");
                                // Example: last seen 3601 s ago gives true and forces a save; 3599
                                // s ago gives false, so only a location change can trigger one.
                                beaconOld = secs > 3600;
                            }
                            

                            if (beaconOld)
                            {
                                updateAssetLocation = true;
                                updateLocationHistory = true;
                            }

                            var lastSavedLocation = GetLastSavedTagLocation(tagRead.TagID);
                            // Example: saved 7, current 9 makes both flags true; nothing saved
                            // makes savedLocationChanged true and updateTimeLeft false; saved 9,
                            // current 9 makes both false.
                            bool savedLocationChanged = (lastSavedLocation == null) || (lastSavedLocation != location.ID.Value);
                            bool updateTimeLeft = lastSavedLocation != null && lastSavedLocation != location.ID.Value;
                            logger.LogInformation($"*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*BatchBeaconWorker. Tag={tagRead.TagID}. lastSavedLocation was {lastSavedLocation} and curent is {location.ID}. savedLocationChanged={savedLocationChanged}, updateTimeLeft={updateTimeLeft}");

                            if (savedLocationChanged)
                            {
                                logger.LogInformation($"*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*#*BatchBeaconWorker.SavedLocationChanged.. Tag={tagRead.TagID}. lastSavedLocation was {lastSavedLocation} and curent is {location.ID}");
                                updateAssetLocation = true;
                                updateLocationHistory = true;
                            }
                            

                            // Stamped before the save, so a tag read again at the same location
                            // within the hour is skipped.
                            UpdateTagObservationLastSeen(tagRead.TagID);

                            if (updateAssetLocation)
                            {
                                // Stores the reader and antenna location ID, not the refined one
                                // chosen below, so the next comparison at the change check is
                                // against the same kind of lookup.
                                this.AddLastSavedTagLocation(tagRead.TagID, location.ID.Value);

                                
                                Antenna antenna = await dataCache.GetAntenna(reader.ID.Value, tagRead.AntennaID);
                                FixedValleVik fixedValleVik = null;
                                AlertingAction alertingAction = null;
                                // A blank value or "000000" counts as no nearest fixed beacon.
                                if (!string.IsNullOrWhiteSpace(tagRead.NearestFixed) && tagRead.NearestFixed != "000000")
                                {
                                    // In the beacon branch the location changes only if the beacon
                                    // has a LocationID; the alerting action always comes from the
                                    // reader's asset-moved setting.
                                    fixedValleVik = await dataCache.GetFixedValleVik(tagRead.CompanyID.Value, tagRead.NearestFixed);

                                    // Location privileges are on fixed beacon
                                    if (fixedValleVik != null)
                                    {
                                        if (fixedValleVik.LocationID.HasValue)
                                        {
                                            location = await dataCache.GetLocation(fixedValleVik.LocationID.Value);
                                        }
                                    }

                                    if (reader.AssetMovedAlertingActionID.HasValue)
                                    {
                                        alertingAction = await dataCache.GetAlertingAction((long)reader.AssetMovedAlertingActionID);
                                    }
                                }
                                else if (antenna != null)
                                {
                                    // In the antenna branch both the location and the alerting
                                    // action come from the antenna.
                                    location = await dataCache.GetLocation(antenna.LocationID);
                                    alertingAction = await dataCache.GetAlertingAction(antenna.AlertingActionID);
                                }
                                else
                                {
                                    // If the reader has no LocationID, the location stays as the
                                    // lookup result and no alerting action is chosen.
                                    if (reader.LocationID.HasValue)
                                    {
                                        location = await dataCache.GetLocation(reader.LocationID.Value);

                                        // uses reader location, if exists, else no location
                                        if (reader.AssetMovedAlertingActionID.HasValue)
                                        {
                                            alertingAction = await dataCache.GetAlertingAction((long)reader.AssetMovedAlertingActionID);
                                        }
                                    }
                                }
                                logger.LogInformation("Winner. UPDATING LOCATION.. TagID={0}. Reader={1}. Location={2}", tagRead.TagID, reader.Name, location?.Name);

                                if (updateTimeLeft)
                                {
                                    logger.LogInformation("TagBeaconWorker. UpdateTimeLeft TagID={0}. Reader={1}. Location={2}", tagRead.TagID, reader.Name, lastSavedLocation);
                                    // the last location changed from X to Y
                                    // we need to update time left on the history of X 
                                    await this.locationHistoryRepository.UpdateTimeLeft(tagRead.CompanyID.Value, tagRead.TagID, lastSavedLocation.Value);
                                }

                                // Both flags are always set together, so location history is
                                // requested on every save made here.
                                int updateResult = await this.assetRepository.UpdateLocationByTagID(tagRead.CompanyID.Value, tagRead.TagID, location, reader, true, false, updateLocationHistory, "Web Server");
                                // Zero updated rows means no asset has this tag: it is blacklisted
                                // in the cache and a not-provisioned event is recorded, while the
                                // dictionary entries set above stay in place.
                                if (updateResult == 0)
                                {
                                    logger.LogError("ValleVik with ID {0} is not in the database", tagRead.TagID);
                                    await this.dataCache.AddTagToBlacklist(tagRead.TagID, tagRead.CompanyID.Value);
                                    await this.eventRepository.InsertTagNotProvisioned(null, tagRead.TagID, tagRead.CompanyID.Value);
                                }
                                else if (updateLocationHistory && alertingAction != null)
                                {
                                    logger.LogInformation("BatchREadHandler.. running alerting action. TagID={0}. Reader={1}. Location={2}", tagRead.TagID, reader.Name, location?.Name);
                                    await alertingActionHandler.RunAlertingAction(alertingAction, tagRead, reader, "Asset Moved");
                                }
                                alertingAction = null;
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        // Rollback restores only the in-memory state; any database writes already
                        // made for this tag, such as UpdateTimeLeft, remain.
                        this.logger.LogError("BatchBeaconWorker.DoWork exception for tag {0} - {1}", tagRead.TagID, ex.FullMessage());
                        // Restoring or removing the entries makes the next read of this tag be
                        // judged as if the failed read never happened.
                        if (previousLastSeen.HasValue) tagObservationLastSeen[tagRead.TagID] = previousLastSeen.Value; else RemoveTagObservationLastSeen(tagRead.TagID);
                        if (previousSavedLocation.HasValue) AddLastSavedTagLocation(tagRead.TagID, previousSavedLocation.Value); else RemoveLastSavedTagLocation(tagRead.TagID);
                    }
                }
                
                var lostWinners = this.tagObservationHandler.GetLostWinners();
                foreach (var lostWinner in lostWinners)
                {
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-tag loop, such as from GetTagReads or
                // GetLostWinners.
                this.logger.LogError("TagObservationWorker.DoWork exception - {0}", ex.FullMessage());
            }
            finally
            {
                this.logger.LogDebug("TagObservationWorker.Done Working...");
                // After the first pass the period drops to 3000 ms; after Stop the field is null,
                // so the ?. leaves the timer stopped.
                this.timer?.Change(3000, 3000);
            }
        }

        public void Start()
        {
            // The first pass comes 30 s after Start; the 30000 ms period is replaced by 3000 ms at
            // the end of that pass.
            this.timer = new System.Threading.Timer(DoWork, null, 30000, 30000);

        }

        public void Stop()
        {
            // Nulling the field after Dispose is what keeps a pass still in progress from rearming
            // the timer in finally.
            this.timer.Dispose();
            this.timer = null;
        }

    }

}
