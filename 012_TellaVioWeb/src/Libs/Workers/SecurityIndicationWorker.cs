/*
 * Takes security indications queued in the data cache and writes each tag's reader and location
 * onto its asset. Start arms a timer. Each tick pauses the timer, pulls items until the cache
 * returns null, then re-arms it in finally, so drains run one after another. ProcessMessage
 * resolves the reader and records it as the tag's last reader, which decides whether location
 * history is written. It takes the location from the nearest fixed tag, or else from the reader.
 * When no asset row matches, the tag is blacklisted and a not-provisioned event is stored.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;

using TellaVio.Repository.Interfaces;

using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;

namespace TellaVio.Web.Libs.Workers
{
   public class SecurityIndicationWorker
   {        
      private readonly IDataCache dataCache;
      private readonly ConfigSettings configSettings;
      private readonly IAssetRepository assetRepository;
      private readonly IEventRepository eventRepository;
      private readonly ILocationRepository locationRepository;
      private readonly IReaderRepository readerRepository;
      /// <summary>
      /// Created by Start; DoWork pauses and re-arms it, so Start must run before any tick.
      /// </summary>
      private System.Threading.Timer timer;
      private readonly ILogger<SecurityIndicationWorker> logger;
      public SecurityIndicationWorker(IDataCache dataCache, ConfigSettings configSettings,
         IAssetRepository assetRepository,
         IEventRepository eventRepository,
         ILocationRepository locationRepository,
         IReaderRepository readerRepository,
         ILogger<SecurityIndicationWorker> logger)
      {
         this.dataCache = dataCache;
         this.configSettings = configSettings;
         this.assetRepository = assetRepository;
         this.eventRepository = eventRepository;
         this.locationRepository = locationRepository;
         this.readerRepository = readerRepository;
         this.logger = logger;
      }

      public void Start()
      {
         // First tick after 10000 ms, then every 2000 ms until DoWork changes the schedule.
         timer = new System.Threading.Timer(DoWork, null, 10000, 2000);
      }
      /// <summary>
      /// An exception from any item ends this drain. That item is not retried here, and the next
      /// tick asks the cache for the next item again.
      /// </summary>
      public async void DoWork(object state)
      {
         try
         {
            // Passing -1 for both values disables the timer while the queue is being drained.
            timer.Change(-1, -1);
            for (var item = await dataCache.GetNextSecurityIndication(); item != null; item = await dataCache.GetNextSecurityIndication())
            {
               await ProcessMessage(item);
            }
         }
         catch (System.Exception ex)
         {
            logger.LogError("SecurityIndicationWorker error:{0}", ex.FullMessage());
         }
         finally
         {
            timer.Change(2000, 2000);
         }
      }

      private async System.Threading.Tasks.Task ProcessMessage(SecurityIndication msg)
      {
         logger.LogInformation("SecurityIndWorker - Processing tag " + msg.TagID + " ");
         var updateLocationHistory = false;
         Reader reader = null;
         string readerKey = null;
         // A numeric ReaderID wins over GatewayID. With neither set, reader and readerKey stay
         // null.
         if (msg.ReaderID.HasValue)
         {
            reader = await dataCache.GetReader(msg.ReaderID.Value);
            readerKey = msg.ReaderID.Value.ToString();
         }
         else if (!string.IsNullOrWhiteSpace(msg.GatewayID))
         {
            reader = await dataCache.GetReader(msg.GatewayID);
            readerKey = msg.GatewayID;
         }

         var lastReader = await dataCache.GetTagLastReader(msg.TagID);
         // String comparison by value. For example, last "7" and now "9" gives true, "7" and "7"
         // gives false, and null and "7" gives true.
         updateLocationHistory = lastReader != readerKey;
         // Stored before the asset update, so the new last reader is kept even if the update below
         // fails.
         await dataCache.SetTagLastReader(msg.TagID, readerKey);
         Location location = null;
         FixedValleVik fixedTag = null;
         // When a nearest fixed tag is set, the reader's location is ignored. An unknown fixed
         // tag, or one without a LocationID, leaves location null.
         if (msg.NearestFixedSet())
         {
            fixedTag = await dataCache.GetFixedValleVik(msg.CompanyID.Value, msg.NearestFixed);
            if (fixedTag != null)
            {
               if (fixedTag.LocationID.HasValue)
               {
                  location = await dataCache.GetLocation(fixedTag.LocationID.Value);
               }
            }
         }
         else if(reader != null && reader.LocationID.HasValue)
         {
            location = await dataCache.GetLocation(reader.LocationID.Value);
         }

         // CompanyID must have a value; otherwise .Value throws and the drain ends.
         var updates = await this.assetRepository.UpdateLocationByTagID(msg.CompanyID.Value, msg.TagID, location, reader, true, true, updateLocationHistory, "Web Server");
         // Zero updated rows is taken to mean no asset carries this tag.
         if (updates == 0)
         {
            this.logger.LogInformation("ValleVik with ID {0} is not in the database", msg.TagID);
            await dataCache.AddTagToBlacklist(msg.TagID, msg.CompanyID.Value);
            await this.eventRepository.InsertTagNotProvisioned(null, msg.TagID, msg.CompanyID.Value);
         }
      }

      public async System.Threading.Tasks.Task Stop()
      {
      }
   }
}
