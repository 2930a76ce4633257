/*
 * Takes sensor readings queued in the data cache and stores them, updating fixed tags or assets on
 * the way. The timer works like the other workers: a first tick after ten seconds, then each drain
 * runs with the timer paused and re-arms it for two seconds later. ProcessReport picks a branch by
 * tag kind. Fixed tags get a battery insert or update. Assets with a nearest fixed tag update
 * movement state kept in the cache, and may close a location history entry and flag a new one.
 * Assets without one get only a battery update. Every reading is inserted, and it is copied to the
 * cache when the application setting allows.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;

using TellaVio.Repository.Interfaces;

using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.TagProcessing;

namespace TellaVio.Web.Libs.Workers
{
   public class SensorReadingWorker
   {
      private readonly IDataCache dataCache;
      private readonly ConfigSettings configSettings;
      private readonly IAssetRepository assetRepository;
      private readonly ILocationHistoryRepository locationHistoryRepository;
      private readonly IFixedValleVikRepository fixedValleVikRepository;
      private readonly IEventRepository eventRepository;
      private readonly ILocationRepository locationRepository;
      private readonly ISensorReadingRepository sensorReadingRepository;
      private readonly IReaderRepository readerRepository;
      private readonly ILogger<SensorReadingWorker> logger;
      private System.Threading.Timer timer;

      public SensorReadingWorker(IDataCache dataCache, ConfigSettings configSettings,
                                 IAssetRepository assetRepository,
                                 ILocationHistoryRepository locationHistoryRepository,
                                 IFixedValleVikRepository fixedValleVikRepository,
                                 IEventRepository eventRepository,
                                 ILocationRepository locationRepository,
                                 ISensorReadingRepository sensorReadingRepository, IReaderRepository readerRepository, ILogger<SensorReadingWorker> logger)
      {
         this.dataCache = dataCache;
         this.configSettings = configSettings;
         this.assetRepository = assetRepository;
         this.locationHistoryRepository = locationHistoryRepository;
         this.fixedValleVikRepository = fixedValleVikRepository;
         this.eventRepository = eventRepository;
         this.locationRepository = locationRepository;
         this.sensorReadingRepository = sensorReadingRepository;
         this.readerRepository = readerRepository;
         this.logger = logger;
      }
      public void Start()
      {
         timer = new System.Threading.Timer(DoWork, null, 10000, 2000);
      }
      public async void DoWork(object state)
      {
         try
         {
            // Disables the timer, so a tick cannot start while this drain runs.
            timer.Change(-1, -1);
            for (var item = await dataCache.GetNextSensorReading(); item != null; item = await dataCache.GetNextSensorReading())
            {
               await ProcessReport(item);
            }
         }
         catch (System.Exception ex)
         {
            logger.LogError("SensorReadingWorker error:{0}", ex.FullMessage());
         }
         finally
         {
            // Re-armed even after an error, so the queue keeps being polled.
            timer.Change(2000, 2000);
         }
      }
      
      private async System.Threading.Tasks.Task ProcessReport(SensorReading sr)
      {
         // Fixed takes precedence when both checks are true. A reading that is neither skips
         // straight to the insert below.
         var isFixed = sr.IsFixedTag();
         var isAsset = sr.IsAssetTag();
         logger.LogInformation($"SensorREadingWorker.ProcessReport. isFixed={isFixed},isAsset={isAsset}. SR={sr.ValleVikID}");
         if (isFixed)
         {
            logger.LogInformation("SRW.SensorReading. Fixed. SR=" + sr.ValleVikID);
            var fixedTag = await this.dataCache.GetFixedValleVik(sr.CompanyID.Value, sr.ValleVikID);
            // A fixed tag unknown to the cache gets an insert; a known one gets an update and a
            // cache refresh for that tag.
            if (fixedTag == null)
            {
               logger.LogInformation("SRW.SensorReading. Insert Fixed. SR=" + sr.ValleVikID + ". ");
               await fixedValleVikRepository.InsertBatteryLevel(sr.CompanyID.Value, sr);
               logger.LogInformation("SRW.SensorReading. Insert Fixed Complete. SR=" + sr.ValleVikID + ". ");
            }
            else
            {
               logger.LogInformation("SRW.SensorReading. Update Fixed. SR=" + sr.ValleVikID + ". ");
               await fixedValleVikRepository.UpdateBatteryLevel(sr.CompanyID.Value, sr);
               await dataCache.UpdateFixedValleVik(fixedTag.CompanyID.Value, fixedTag.ValleVikID);
            }
         }
         else if (isAsset)
         {
            // The literal "000000" is treated the same as a missing nearest fixed tag.
            if (sr.NearestFixed != null && sr.NearestFixed != "000000")
            {
               logger.LogInformation("SRW.SensorReading. Update Fixed. SensorReading=" + Environment.NewLine);
               var tmc = await this.dataCache.GetTagMovementCount(sr.ValleVikID, sr.CompanyID.Value);
               if(tmc == null)
               {
                  // With no cached record, a new one is built for this tag and company.
                  tmc = new TagMovementCount() { TID = sr.ValleVikID, CID = sr.CompanyID.Value };
               }

               bool updateLocationHistory = false;
               bool updateTimeLeft = false;
               // Read before LLHID is overwritten at the history step, so it still holds the
               // previous location.
               var lastSavedLocation = tmc.LLHID;
               var fixedValleVik = await dataCache.GetFixedValleVik(sr.CompanyID.Value, sr.NearestFixed);
               Location location = null;
               // An unknown fixed tag, or one without a LocationID, leaves location null.
               if (fixedValleVik != null)
               {
                  if (fixedValleVik.LocationID.HasValue)
                  {
                     location = await this.dataCache.GetLocation(fixedValleVik.LocationID.Value);
                  }
               }
               // The same nearest fixed tag reported twice in a row changes nothing here.
               if(tmc.LLH != sr.NearestFixed)
               {
                  logger.LogInformation($"SRW.SensorReading. Update Location History!");
                  // For example, LLHID 5 and a new fixed tag at location 8 gives true, and time
                  // left is set for location 5. If the new location is null, the result is false
                  // and LLHID becomes null.
                  updateTimeLeft = lastSavedLocation.HasValue && location != null && lastSavedLocation != location.ID.Value;
                  tmc.LLH = sr.NearestFixed;
                  tmc.LLHID = location?.ID;
                  // Saved before the repository calls, so the cache moves on even if they throw.
                  await dataCache.SetTagMovementCount(tmc);
                  updateLocationHistory = true;
               }

               if (updateTimeLeft)
               {
                  logger.LogInformation("SRW.SensorReading. UpdateTimeLeft TagID={0}. Location={1}", sr.ValleVikID, lastSavedLocation);
                  await locationHistoryRepository.UpdateTimeLeft(sr.CompanyID.Value, sr.ValleVikID, lastSavedLocation.Value);
               }
               var updates = await assetRepository.Update(sr.CompanyID.Value, sr, updateLocationHistory);
               // Zero updated rows means no asset matches this tag, so a not-provisioned event is
               // logged by the reading's ID.
               if (updates == 0)
               {
                  var error = string.Format("ValleVik with ID {0} is not in the database", sr.ValleVikID);
                  logger.LogInformation(error);                  
                  await eventRepository.InsertTagNotProvisioned(sr.ValleVikID, null, sr.CompanyID.Value);
               }
            }
            else
            {
               if (sr.NearestFixed == null || sr.NearestFixed == "000000")
               {
                  // BatteryVolts must have a value here; otherwise .Value throws and the drain
                  // ends.
                  await assetRepository.UpdateBatteryLevel(sr.ValleVikID, sr.BatteryVolts.Value);
               }
            }
         }

         logger.LogInformation("SRW.Insert1=" + sr.ValleVikID);
         // Runs for every branch, after the branch-specific updates.
         await sensorReadingRepository.Insert(sr.CompanyID.Value, sr, "Web Server");
         logger.LogInformation("SRW.Insert2=" + sr.ValleVikID);
         var appsetting = await dataCache.GetApplicationSetting();
         // The application setting is read for each reading, so toggling it takes effect on the
         // next item.
         if (appsetting.EnableGlobalSensorReadingMessages)
         {
            await dataCache.AddGlobalSensorReading(sr);
         }
      }
      public async System.Threading.Tasks.Task Stop()
      {
      }
   }
}
