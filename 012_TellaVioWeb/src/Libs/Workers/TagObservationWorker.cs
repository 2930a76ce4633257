/*
 * Drains tag sightings from the data cache on a timer and decides, for each sighting, whether to
 * write the tag's location to the database. Start arms the timer, and each DoWork tick stops it,
 * calls ProcessTag until GetNextTagObservation returns null, then re-arms it, so ticks don't
 * overlap. ProcessTag resolves the sighting's reader and location, then checks three in-memory
 * dictionaries keyed by tag ID: last seen, last written and last saved location. From these it
 * chooses between a full move, with a history row, time-left close-out and alerting, and a plain
 * heartbeat refresh. The dictionaries are unsynchronized instance state, so their consistency
 * rests on DoWork handling one sighting at a time.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.Extensions;
using Microsoft.Extensions.Logging;
using Serilog;
using System.Dynamic;

namespace TellaVio.Web.Libs.Workers;

public class TagObservationWorker {
    private Microsoft.Extensions.Logging.ILogger<TagObservationWorker> _logger;
    /// <summary>
    /// Dictionary of tags last seen, for determining whether to save this sighting or not
    /// </summary>
    private Dictionary<string, DateTimeOffset> tagObservationLastSeen = new Dictionary<string, DateTimeOffset>();
    /// <summary>
    /// Time of the last database write for each tag. When nothing else forces an update, this
    /// drives the 300-second heartbeat write.
    /// </summary>
    private Dictionary<string, DateTimeOffset> tagObservationLastUpdated = new Dictionary<string, DateTimeOffset>();
    /// <summary>
    /// Location ID last written for each tag. A different current location triggers a move and
    /// closes out the time spent at the old location.
    /// </summary>
    private Dictionary<string, long> lastSavedTagLocation = new Dictionary<string, long>();
    private IDataCache dataCache;
    private ConfigSettings configSettings;
    private System.Threading.Timer timer;
    private IAssetRepository assetRepository;
    private ILocationHistoryRepository locationHistoryRepository;
    private IEventRepository eventRepository;
    private IEmployeeLocationHistoryRepository employeeLocationHistoryRepository;
    private IEmployeeRepository employeeRepository;
    private ILocationRepository locationRepository;   
    private IReaderRepository readerRepository;
    private AlertingActionHandler alertingActionHandler;
 
    public TagObservationWorker(
   IDataCache dataCache,
   ConfigSettings configSettings,
   IAssetRepository assetRepository,
   ILocationHistoryRepository locationHistoryRepository,
   IEventRepository eventRepository,
   IEmployeeLocationHistoryRepository employeeLocationHistoryRepository,
   IEmployeeRepository employeeRepository,
   ILocationRepository locationRepository,
   IReaderRepository readerRepository,
   AlertingActionHandler alertingActionHandler,
   Microsoft.Extensions.Logging.ILogger<TagObservationWorker> logger
        ) {
        this.dataCache = dataCache;
        this.configSettings = configSettings;
        this.assetRepository = assetRepository;
        this.locationHistoryRepository = locationHistoryRepository;
        this.eventRepository = eventRepository;
        this.employeeLocationHistoryRepository = employeeLocationHistoryRepository;
        this.employeeRepository = employeeRepository;
        this.locationRepository = locationRepository;
        this.readerRepository = readerRepository;
        this.alertingActionHandler = alertingActionHandler;
        this._logger= logger;
    }

    /// <summary>
    /// The first tick comes after 10 seconds and then every 2 seconds. DoWork dereferences timer,
    /// so Start must run before DoWork is called.
    /// </summary>
    public void Start() {
        timer = new System.Threading.Timer(DoWork, null, 10000, 2000);
    }

    /// <summary>
    /// This is async void because the Timer callback must return void, and every exception is
    /// caught here so that none escapes. Change(-1, -1) stops further ticks while the queue drains,
    /// and the finally block restarts the timer 2 seconds later whatever happened.
    /// </summary>
    public async void DoWork(object? state) {
        try {
            timer.Change(-1, -1);
            // Retrieves all the unprocessed messages from the queue and pass them to the function to write to the database
            TagObservation current = await dataCache.GetNextTagObservation();
            while (current != null) {
                await ProcessTag(current);
                // Goes to check for another TagObservation in the queue
                current = await dataCache.GetNextTagObservation();
            }
        } catch (Exception e) {
            // A failed sighting ends this drain, and the remaining queued sightings wait for the
            // next tick.
            _logger.LogError("TagObservationWorker error:{0}", e.FullMessage());
        }
        finally {
            timer.Change(2000, 2000);
        }
    }
    /// <summary>
    /// Two flags drive the work. updateAssetLocation writes the tag's current location, and
    /// updateLocationHistory also adds a history row and allows the alerting action to run. A move
    /// sets both flags, while a heartbeat sets only the first.
    /// </summary>
    private async Task ProcessTag( TagObservation msg ) {
       

        // CASES WHERE IN OUR OPINION THE ASSET SHOULD BE UPDATED WITH THE NEW LOCATION
        bool updateAssetLocation = false;
        bool updateLocationHistory = false;

        // ReaderID.Value throws when the sighting has no reader ID, and that exception ends the
        // current drain in DoWork.
        Reader? reader = await  dataCache.GetReader(msg.ReaderID.Value);
        if (reader == null) {
             _logger.LogError("TagObservationWorker. TagID " + msg.TagID + ". Reader null so returning.");
            return;
        }
        
        Location? location = await dataCache.GetLocation(reader, msg.AntennaID);
        if (location == null) {
            _logger.LogError("TagObservationWorker. TagID " + msg.TagID + ". Location null so returning.");
            return;
        }

        // The previous last-seen time is read before it is overwritten so the gap can be measured.
        // The entry is refreshed even when nothing is written to the database.
        DateTimeOffset? tagLastSeen = GetTagObservationLastSeen(msg.TagID);
        UpdateTagObservationLastSeen(msg.TagID);
      
       

        // A tag never seen by this instance, or silent for more than an hour, counts as new.
        // Example: a tag last seen 3,700 seconds ago gives true, and one seen 3,500 seconds ago
        // gives false.
        bool beaconLastSay = (tagLastSeen == null);
        if (tagLastSeen != null) {

            double seconds = (DateTimeOffset.Now - tagLastSeen.Value).TotalSeconds;
            _logger.LogDebug(string.Format("##*TagObservationWorker. beaconOld? seconds={0}", seconds));
            beaconLastSay = (seconds > 3600);
        }


         if (beaconLastSay) {
            updateAssetLocation = true;
            updateLocationHistory = true;
        }
        // IT'S NEW TO US
        long? lastSavedLocation = GetLastSavedTagLocation(msg.TagID);
        // A missing entry compares unequal to the current ID, so a first sighting also counts as a
        // move. UpdateTimeLeft needs an earlier location, so it stays false in that case. Example:
        // saved location 7 with current location 9 makes both true, and saved 9 with current 9
        // makes both false.
        bool wereNotTheLastReader = !(lastSavedLocation == location.ID.Value);
        bool UpdateTimeLeft = lastSavedLocation.HasValue && !(lastSavedLocation == location.ID.Value);
        if (wereNotTheLastReader) {
            _logger.LogDebug(string.Format("*#TagObservationWorker. lastSavedLocation was {0} and curent is {1}", lastSavedLocation, location.ID));
            updateAssetLocation = true;
            updateLocationHistory = true;
        }

        // Heartbeat path: when there is no move, the database is refreshed only if the last write
        // is more than 300 seconds old. Within this class the last-updated and saved-location
        // entries are set and rolled back together, so a tag with no last-updated entry was
        // already treated as a move above.
        if (!updateAssetLocation) {

            DateTimeOffset? tagLastUpdated = GetTagObservationLastUpdated(msg.TagID);
            if (tagLastUpdated != null) {
                double secondsSinceLastUpdate = (DateTimeOffset.Now - tagLastUpdated.Value).TotalSeconds;
                _logger.LogDebug(string.Format("*#TagObservationWorker. tagLastUpdated? seconds={0}", secondsSinceLastUpdate));
                if (secondsSinceLastUpdate > 300) // LAST SEEN IN DATABASE SHOULD ALWAYS BE NOT MORE THAN 300 SECONDS AGO
                {
                    _logger.LogDebug("TagObserationWorker. TagID " + msg.TagID + ". tag hasn't been updated in a while so updateAssetLocation.");
                    updateAssetLocation = true;
                }
            }
        }

        if (updateAssetLocation) {
         
            // The caches are updated before any repository call; a failed write below puts them
            // back, so the next read of the tag retries it.
            DateTimeOffset? previousLastUpdated = GetTagObservationLastUpdated(msg.TagID);
            AddLastSavedTagLocation(msg.TagID, location.ID.Value);
            UpdateTagObservationLastUpdated(msg.TagID);
            try {

            // The alerting action comes from the antenna when one is found, and otherwise from the
            // reader's asset-moved action. It runs only for a move that writes history.
            Antenna? antenna = await dataCache.GetAntenna(reader.ID.Value, msg.AntennaID);
            AlertingAction? alertingAction = null;
            Employee? employee = await dataCache.GetEmployeeByRfid(msg.CompanyID.Value, msg.TagID);
            if (antenna != null) {
                alertingAction = await dataCache.GetAlertingAction(antenna.AlertingActionID);
            } else if (reader.AssetMovedAlertingActionID.HasValue) {
                alertingAction = await dataCache.GetAlertingAction(reader.AssetMovedAlertingActionID.Value);
            }

            // Closes the stay at the previously saved location before the new location is
            // recorded.
            if (UpdateTimeLeft) {
                _logger.LogInformation("TagObservationWorker. UpdateTimeLeft TagID={0}. Reader={1}. Location={2}", msg.TagID, reader.Name, lastSavedLocation);
                await locationHistoryRepository.UpdateTimeLeft(msg.CompanyID.Value, msg.TagID, lastSavedLocation.Value);
            }

            // CHECK FOR BLACK LISTING
            _logger.LogInformation($"TagObservationWorker. UPDATING LOCATION.. TagID={{0}}. Reader={{1}}. Location={{2}}. Reader.UpdateLocation={reader.UpdateLocation}", msg.TagID, reader.Name, location?.Name);
            bool assetMovedFlag = reader.UpdateLocation;
            int updateCount = 0;
            // For an employee's tag, updateCount is set to 1 so the tag is never blacklisted. The
            // employee's last seen is written with the reader's own LocationID, not the antenna's
            // location. Otherwise the asset repository returns how many assets matched the tag.
            if (employee != null) {
                // EMPLOYEE TAG MOVED
                updateCount = 1; 
                     _logger.LogInformation("TagObservationWorker.ProcessTag 1. Employee not null with tag "+msg.TagID);
                await employeeRepository.UpdateLastSeen(employee.ID.Value, reader.LocationID);
                if (updateLocationHistory) {
                    await employeeLocationHistoryRepository.Insert(msg.CompanyID.Value, employee.ID.Value, location.ID.Value);
                }
                _logger.LogInformation("TagObservationWorker.ProcessTag 2. Employee not null with tag " + msg.TagID);

            } else {
                // ASSET TAG MOVED
                // ALSO UPDATE THE ASSET ASSIGNMENT HISTORY TABLE IF IT HAS CHANGED OR TIMED OUT 
                updateCount = await assetRepository.UpdateLocationByTagID(
                    msg.CompanyID.Value,
                    msg.TagID,
                    location,
                    reader,
                    assetMovedFlag,
                    false,
                    updateLocationHistory,
                    "Web Server"
                );
            }

            // A count of zero means no employee or asset owns the tag, so the tag is blacklisted
            // in the cache and a not-provisioned event is recorded.
            if (updateCount == 0) {
                _logger.LogError("Tag with ID {0} is not in the database", msg.TagID);
                await dataCache.AddTagToBlacklist(msg.TagID, msg.CompanyID.Value);
                await eventRepository.InsertTagNotProvisioned(null, msg.TagID, msg.CompanyID.Value);
            } else if (updateLocationHistory && alertingAction != null) {
                _logger.LogInformation("TagObservationWorker.. running alerting action. TagID={0}. Reader={1}. Location={2}", msg.TagID, reader.Name, location?.Name);
                await alertingActionHandler.RunAlertingAction(alertingAction, msg, reader, "Asset Moved");
            }
            } catch {
                // Restores all three dictionaries, including the last-seen entry refreshed
                // earlier, to their values before this sighting and then rethrows to DoWork. The
                // next sighting of the tag is then judged as if this one never happened.
                if (tagLastSeen.HasValue) tagObservationLastSeen[msg.TagID] = tagLastSeen.Value; else RemoveTagObservationLastSeen(msg.TagID);
                if (lastSavedLocation.HasValue) AddLastSavedTagLocation(msg.TagID, lastSavedLocation.Value); else RemoveLastSavedTagLocation(msg.TagID);
                if (previousLastUpdated.HasValue) tagObservationLastUpdated[msg.TagID] = previousLastUpdated.Value; else RemoveTagObservationLastUpdated(msg.TagID);
                throw;
            }


        }
        else {
            _logger.LogDebug("***********TagObserationWorker. TagID " + msg.TagID + ". No need to update database.");
        }
    }
    
    public async Task Stop() {
    }

    #region CACHE GETTERS AND SETTERS

    /// <summary>
    /// Lookup helpers return null for an unknown tag instead of throwing.
    /// </summary>
    public long? GetLastSavedTagLocation(string tagId) {
        if (lastSavedTagLocation.ContainsKey(tagId)) {
            return lastSavedTagLocation[tagId];
        }
        return null;
    }

    public void AddLastSavedTagLocation(string tagId, long location) {
        lastSavedTagLocation[tagId] = location;
    }

    public void RemoveLastSavedTagLocation(string tagId) {
        if (lastSavedTagLocation.ContainsKey(tagId)) {
            lastSavedTagLocation.Remove(tagId);
        }
    }

    /// <summary>
    /// Used only by the rollback, to drop an entry that did not exist before the sighting.
    /// </summary>
    private void RemoveTagObservationLastSeen(string tagId) {
        if (tagObservationLastSeen.ContainsKey(tagId)) {
            tagObservationLastSeen.Remove(tagId);
        }
    }

    private void UpdateTagObservationLastSeen(string tagId) {
        // Gaps are measured by subtracting this value from DateTimeOffset.Now. DateTimeOffset
        // subtraction compares instants, so a change in the local offset doesn't distort the gap.
        tagObservationLastSeen[tagId] = DateTimeOffset.Now;
    }

    private DateTimeOffset? GetTagObservationLastSeen(string tagId) {
        if (tagObservationLastSeen.ContainsKey(tagId)) {
            return tagObservationLastSeen[tagId];
        }
        return null;
    }

    private void RemoveTagObservationLastUpdated(string tagId) {
        if (tagObservationLastUpdated.ContainsKey(tagId)) {
            tagObservationLastUpdated.Remove(tagId);
        }
    }

    private void UpdateTagObservationLastUpdated(string tagId) {
        tagObservationLastUpdated[tagId] = DateTimeOffset.Now;
    }

    private DateTimeOffset? GetTagObservationLastUpdated(string tagId) {
        if (tagObservationLastUpdated.ContainsKey(tagId)) {
            return tagObservationLastUpdated[tagId];
        }
        return null;
    }
    #endregion
}
