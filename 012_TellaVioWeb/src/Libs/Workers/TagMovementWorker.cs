using System;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.TagProcessing;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs.Workers
{
	public class TagMovementWorker
	{
		private readonly IDataCache dataCache;
		private readonly ConfigSettings configSettings;
		private readonly IAssetRepository assetRepository;
		private readonly IEventRepository eventRepository;
		private readonly ILocationRepository locationRepository;
		private readonly IReaderRepository readerRepository;
		private readonly ILocationHistoryRepository locationHistoryRepository;
		private readonly AlertingActionHandler alertingActionHandler;
		private readonly ILogger<TagMovementWorker> logger;
		private Timer timer;

        public TagMovementWorker(IDataCache dataCache
			, ConfigSettings configSettings
			, IAssetRepository assetRepository
			, IEventRepository eventRepository
			, ILocationRepository locationRepository
			, IReaderRepository readerRepository
			, ILocationHistoryRepository locationHistoryRepository
			, AlertingActionHandler alertingActionHandler
			, ILogger<TagMovementWorker> logger)
		{
			this.dataCache = dataCache;
			this.configSettings = configSettings;
			this.assetRepository = assetRepository;
			this.eventRepository = eventRepository;
			this.locationRepository = locationRepository;
			this.readerRepository = readerRepository;
			this.locationHistoryRepository = locationHistoryRepository;
            this.alertingActionHandler = alertingActionHandler;
			this.logger = logger;
		}

		public void Start()
		{
			// First run after 10 seconds, then every 2 seconds while not paused.
			this.timer = new Timer(DoWork, null, 10000, 2000);
		}

		/// <summary>
		/// async void because it is a timer callback; all exceptions must be caught here or they
		/// would escape unobserved.
		/// </summary>
		public async void DoWork(object state)
		{
			try
			{
				//stop the timer
				timer.Change(-1, -1);

				//Get our Tag Movement
				TagMovement tm = await dataCache.GetNextTagMovement();
				while (tm != null)
				{
					logger.LogInformation("Processing TagMovement - " + tm.ToString());

					//Process it
					try { await ProcessTagMovement(tm); }
					catch (Exception ex) { this.logger.LogError("TagMovementWorker error processing tag " + tm.TagID + ":" + ex.FullMessage()); }

					//Pop the next
					tm = await dataCache.GetNextTagMovement();
				}
			}
			catch (Exception ex) { this.logger.LogError("TagMovementWorker error:{0}", ex.FullMessage()); }
			finally
			{
				//restart the timer
				timer.Change(2000, 2000);
			}
		}

		/// <summary>
		/// THis is our main function for processing TagMovements. A TagMovement is a ValleVikMessage (an ET2 with a header value with an 8) that has been re-hydrated
		/// and is available for processing in the TagMovement Q
		/// </summary>
		/// <param name="tm"></param>
		/// <returns>Task</returns>
		private async Task ProcessTagMovement(TagMovement tm)
		{
			//Get the application settings because they will determine the handling of this thing
			var applicationSetting = await this.dataCache.GetApplicationSetting();

			if(applicationSetting.EnableGlobalTagMovementMessages)
			{
				logger.LogInformation("Adding Global Tag Movement: " + tm.ToString());
                await this.dataCache.AddGlobalTagMovement(tm);
            }
			else
			{
				logger.LogInformation("Ignoring global tagMovement because global tag mov dislabed");
			}

			//Get the TID for this tag and see if we have had "enough" counts on this thing...
			TagMovementCount tmc = await dataCache.GetTagMovementCount(tm.TagID, tm.CompanyID.Value);
			if (tmc == null) tmc = new TagMovementCount() { TID = tm.TagID };

			//Get our lastMoveMins
			double lastMoveMins = (DateTime.Now - tmc.LMR).TotalMinutes;
			tmc.LMR = DateTime.Now;

			//Is this the same as LFX? If so, inc the LFXC by 1. Otherwise, set LFXC to 1 and LFX to this tm.
			if (tmc.LFX != tm.NearestFixed || lastMoveMins > 20)
			{
				tmc.LFXC = 1;
				tmc.LFX = tm.NearestFixed;
				tmc.CID = tm.CompanyID.Value;
			}
			else
			{
				tmc.LFXC += 1;
				tmc.CID = tm.CompanyID.Value;
			}

			logger.LogInformation("tmc.lfxc=" + tmc.LFXC.ToString() + " and nfix thresh=" + configSettings.TagMovementNearestFixedThreshold.ToString());
			//Only save this TagMovement if lfxc<locationHistory or if its -1
			if ((configSettings.TagMovementNearestFixedThreshold == -1) ||
				(tmc.LFXC <= configSettings.TagMovementNearestFixedThreshold))
			{
				/*
				Changes in location = different fixed +  change in location.
				IF the lastMove is less than changeInLocationTimeThreshold and the lastMoveFixed != fixed, we ignore this...due to jumping fixed readers have the asset moving...
				--we have to solve this by provisioning them all the same fixed and with the locations correctly.
				 */
				//Get the Fixed ValleVik
				bool updateLocationHistory = false;
				// The history threshold matches the processing threshold so LFXC can reach it.
				// With -1 the threshold is 4 and counting is unbounded.
				int locationHistoryUpdateThreshold = configSettings.TagMovementNearestFixedThreshold == -1 ? 4 : configSettings.TagMovementNearestFixedThreshold; ;
				bool updateTimeLeft = false;
				// Captured before LLHID is overwritten below, so UpdateTimeLeft targets the
				// location being left.
				long? lastSavedLocation = tmc.LLHID;

				FixedValleVik fixedTag = await dataCache.GetFixedValleVik(tm.CompanyID.Value, tm.NearestFixed);

				//THis should come from the fixedValleVikDB. 
				Location location = null;
				if (fixedTag != null) 
				{   
					if (fixedTag.LocationID != null)
					{
						location = await this.dataCache.GetLocation(fixedTag.LocationID.Value);
					}
				}
				
				logger.LogInformation($"tmc.LLH={tmc.LLH},tmc.LFX={tmc.LFX}, tmc.LFXC={tmc.LFXC}, locationHistoryUpdateThresh={locationHistoryUpdateThreshold}");
				// Fires exactly once per run at a new fixed reader: only when the count equals the
				// threshold, and only if this fixed differs from the last one written to history.
				if (tmc.LLH != tmc.LFX && tmc.LFXC == locationHistoryUpdateThreshold)
				{
					logger.LogInformation("*******************UPDATE LOCATION HISTORY!");
					updateLocationHistory = true;
					// Closes the previous history entry only when both the last saved location and
					// the new location are known and differ; a null on either side skips it.
					updateTimeLeft = ((lastSavedLocation != null && location != null) && (lastSavedLocation != location.ID.Value));
					tmc.LLH = tmc.LFX;
					tmc.LLHID = location?.ID;
				}

				// Saved before the repository calls so the count persists even if a later call
				// throws.
				await dataCache.SetTagMovementCount(tmc);

				logger.LogInformation($"TagMovementWorker.Updating Tag Position={tm.TagID},loc={location?.Name}, updateLocationHistory={updateLocationHistory}");

				if (updateTimeLeft)
				{
					logger.LogInformation("TagMovementWorker. UpdateTimeLeft TagID={0}. Location={1}", tm.TagID, lastSavedLocation);
					await this.locationHistoryRepository.UpdateTimeLeft(tm.CompanyID.Value, tm.TagID, lastSavedLocation.Value);
				}

				//this will update the ValleVik table with tag position and event if time is configured
				int count = await assetRepository.UpdateTagPosition(tm.CompanyID.Value, tm, fixedTag, location, updateLocationHistory);
				// Zero rows updated means the tag is not provisioned; it is blacklisted and an
				// event is raised instead of inserting it.
				if (count == 0)
				{
					//The ValleVik is not provisioned, so we don't insert it. Add this to our blacklist and generate an error
					logger.LogInformation("ValleVik with ID {0} is not in the database", tm.TagID);
					await this.dataCache.AddTagToBlacklist(tm.TagID,tm.CompanyID.Value);
					await eventRepository.InsertTagNotProvisioned(null, tm.TagID, tm.CompanyID.Value);
				}
				else
				{
					//Create an event for this tagMovement
					long? eventID = await eventRepository.Insert(tm);

					//add this event to our global event registry
					if (applicationSetting.EnableGlobalEventMessages && eventID != null)
					{
						Event evt = await this.eventRepository.Get(tm.CompanyID.Value, eventID.Value);
						await dataCache.AddGlobalEvent(evt);
					}

					//Do we have an alerting action for asset movement?
					//To get this...we need to get our reader for this tag movement and see if it has an alerting action
					Reader reader = null;
					// A ReaderID of -1 is treated like null, so the gateway ID is tried instead.
					if(tm.ReaderID != null && tm.ReaderID != -1)
					{
						reader = await dataCache.GetReader(tm.ReaderID.Value);
			        }
					else if(!string.IsNullOrWhiteSpace(tm.GatewayID))
					{
						reader = await this.dataCache.GetReader(tm.GatewayID);
					}
					//Do we have an alerting action?
					if (reader?.AssetMovedAlertingActionID != null)
					{
						//Get the alerting action
						var aa = await this.dataCache.GetAlertingAction(reader.AssetMovedAlertingActionID.Value);

						//Run it
						await this.alertingActionHandler.RunAlertingAction(aa, tm, null, "Asset Moved");
					}
				}
			}
			else
			{
				//We didn't run UpdateTagPosition so be sure to at least save the tag movement count
				await dataCache.SetTagMovementCount(tmc);
			}
		}

		public async Task Stop() { }
	}
}
