/*
 * Takes sensor statistics queued in the data cache and inserts each into the repository, tagged
 * with this machine's name. Start arms a timer whose first tick comes after ten seconds. Each tick
 * pauses the timer, drains items until the cache returns null, and re-arms it in finally.
 */
using TellaVio.Entities;

using TellaVio.Repository.Interfaces;

using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;

namespace TellaVio.Web.Libs.Workers
{
   public class SensorStatWorker
   {
      private readonly IDataCache dataCache;
      private readonly ConfigSettings configSettings;
      private readonly ISensorStatRepository sensorStatRepository;
      private readonly ILogger<SensorStatWorker> logger;
      private System.Threading.Timer timer;

      public SensorStatWorker(
                             IDataCache dataCache,
                             ConfigSettings configSettings,
                             ISensorStatRepository sensorStatRepository,
                           ILogger<SensorStatWorker> logger)
      {
         this.dataCache = dataCache;
         this.configSettings = configSettings;
         this.sensorStatRepository = sensorStatRepository;
         this.logger = logger;
      }

      public void Start()
      {
         // The delay is 10000 ms and the period is 2000 ms; DoWork replaces the period once it
         // runs.
         timer = new System.Threading.Timer(DoWork, null, 10000, 2000);
      }
      public async void DoWork(object state)
      {
         try
         {
            // An exception ends this drain; that item is not retried here.
            timer.Change(-1, -1);
            for (var item = await dataCache.GetNextSensorStat(); item != null; item = await dataCache.GetNextSensorStat())
            {
               await ProcessReport(item);
            }
         }
         catch (System.Exception ex)
         {
            logger.LogError("TagMovementWorker error:{0}", ex.FullMessage());
         }
         finally
         {
            timer.Change(2000, 2000);
         }
      }
      private async System.Threading.Tasks.Task ProcessReport(SensorStat sr)
      {
         // CompanyID must have a value; otherwise .Value throws and the drain ends.
         await this.sensorStatRepository.Insert(sr.CompanyID.Value, sr, Environment.MachineName);
      }
      public async System.Threading.Tasks.Task Stop()
      {
      }
   }
}
