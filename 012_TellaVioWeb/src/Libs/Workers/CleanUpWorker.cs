/*
 * Purges aged data once a day. A single timer fires 5 s after Start and then every 24 h. Each pass
 * asks the alarm, sensor-reading, server-status, event, location-history, GPS-history and audit
 * repositories to delete old rows, then asks the file-data repository to remove unassociated
 * entries. The steps run one after another in that fixed order.
 */
using System;
using System.Threading;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs.Workers
{
	public class CleanUpWorker
	{
		/// <summary>
		/// 86,400,000 ms, which fits in an int whose maximum is about 2.1 billion.
		/// </summary>
		public const int TIMERMS_1DAY = 24 * 60 * 60 * 1000;
		public const string PROCESSORID = "CLEANUPWORKER";
		
		private IAssetRepository assetRepo;
		private readonly IReaderRepository readerRepo;
		private readonly IApplicationSettingRepository appSettingRepo;
		private readonly IDataCache dataCache;
		private readonly IAlarmRepository alarmRepository;
		private readonly ISensorReadingRepository sensorReadingRepository;
		private readonly IServerStatusRepository serverStatusRepository;
		private readonly IEventRepository eventRepository;
		private readonly IFileDataRepository fileDataRepository;
		private readonly ILocationHistoryRepository locationHistoryRepository;
		private readonly IGpsLocationHistoryRepository gpsLocationHistoryRepository;
		private readonly IAuditRepository auditRepository;
		private readonly ILogger<CleanUpWorker> logger;

		private Timer timer;

		public CleanUpWorker(IAssetRepository assetRepo, IReaderRepository readerRepo, IApplicationSettingRepository appSettingRepo, IDataCache dataCache, IAlarmRepository alarmRepository, ISensorReadingRepository sensorReadingRepository, IServerStatusRepository serverStatusRepository, IEventRepository eventRepository, IFileDataRepository fileDataRepository, ILocationHistoryRepository locationHistoryRepository, IGpsLocationHistoryRepository gpsLocationHistoryRepository, IAuditRepository auditRepository, ILogger<CleanUpWorker> logger)
		{
			this.assetRepo = assetRepo;
			this.readerRepo = readerRepo;
			this.appSettingRepo = appSettingRepo;
			this.dataCache = dataCache;
			this.alarmRepository = alarmRepository;
			this.sensorReadingRepository = sensorReadingRepository;
			this.serverStatusRepository = serverStatusRepository;
			this.eventRepository = eventRepository;
			this.fileDataRepository = fileDataRepository;
			this.locationHistoryRepository = locationHistoryRepository;
			this.gpsLocationHistoryRepository = gpsLocationHistoryRepository;
			this.auditRepository = auditRepository;
			this.logger = logger;
		}

		public void Start()
		{
			logger.LogInformation("CleanUpWorker.Start");
			// The first pass runs 5,000 ms after Start, then once every TIMERMS_1DAY. The timer is
			// not paused during a pass, so the next pass is due one day after the previous one
			// fired, not one day after it finished.
			timer = new Timer(DoWork, null, 5000, TIMERMS_1DAY);
		}

		public void Stop()
		{
			
		}

		public async void DoWork(Object state)
		{
			try
			{
				// Each step is awaited before the next one starts. An exception in any step skips
				// every step after it until the next day's pass. For example, a failure in
				// eventRepository leaves location, GPS-history, audit and file data untouched.
				await alarmRepository.DeleteOld();
				await sensorReadingRepository.DeleteOld();
				await serverStatusRepository.DeleteOld();
				await eventRepository.DeleteOld();
				await locationHistoryRepository.DeleteOld();
				await gpsLocationHistoryRepository.DeleteOld();
				await auditRepository.DeleteOld();
				await fileDataRepository.RemoveUnassociated();
			}
			catch (Exception exception)
			{
				// Errors are only logged, and the timer keeps its daily schedule.
				logger.LogError(exception, "Got error in CleanUpWorker.DoWork-" + exception.Message);
			}
		}
	}
}
