/*
 * Runs two timer loops against the LoRaWAN server that reschedule themselves after each pass. The
 * registration pass loads assets and readers of fixed model names. It registers each one with the
 * server, using the organization, application and device-profile IDs held by the shared status
 * object, then flags it registered in its repository. The gateway pass lists the organization's
 * gateways and writes each one's last-seen time onto the matching reader. Start must be called
 * before either loop runs, and both loops skip their work until the status object reports the
 * server set up.
 */
using System;
using System.Threading;
using TellaVio.Entities;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs.Workers
{
	/// <summary>
	/// Registers unregistered ValleVik GPS tags and gateways with the LoRaWAN server every 20 s, and
	/// copies gateway last-seen times onto readers every 5 min.
	/// </summary>
	public class ChirpstackRegisterWorker
	{
		/// <summary>
		/// 20,000 ms, used both as the first delay after Start and as the delay re-armed after each
		/// registration pass ends.
		/// </summary>
		public const int TIMERMS = 20*1000;
		/// <summary>
		/// 300,000 ms, used the same way for the gateway pass.
		/// </summary>
		public const int UPDATEGATEWAYSTIMEMS = 5 * 60 * 1000; //Update gateway every 5 mins
		/// <summary>
		/// Passed as it stands, without the lower-casing applied to per-asset keys.
		/// </summary>
		public const string VTAGGPSAPPKEY = "VALLEVIK_GPS_APP_KEY_PLACEHOLDER";
		/// <summary>
		/// Given to every repository Update in this class as the identity of the writer.
		/// </summary>
		public const string PROCESSORID = "VAGGPSPROCESSOR";
		
		private IAssetRepository assetRepo;
		private readonly IReaderRepository readerRepo;
		private readonly IApplicationSettingRepository appSettingRepo;
		private readonly IDataCache dataCache;
		private readonly ChirpstackClient chirpstackClient;
		private readonly ChirpstackStatus chirpstackStatus;
		private readonly ILogger<ChirpstackRegisterWorker> logger;

		private Timer gatewayTimer;
		private Timer timer;

		public ChirpstackRegisterWorker(IAssetRepository assetRepo, IReaderRepository readerRepo, IApplicationSettingRepository appSettingRepo, IDataCache dataCache, ChirpstackClient chirpstackClient, ChirpstackStatus chirpstackStatus, ILogger<ChirpstackRegisterWorker> logger)
		{
			this.assetRepo = assetRepo;
			this.readerRepo = readerRepo;
			this.appSettingRepo = appSettingRepo;
			this.dataCache = dataCache;
			this.chirpstackClient = chirpstackClient;
			this.chirpstackStatus = chirpstackStatus;
			this.logger = logger;
			logger.LogInformation("ChirpstackRegisterWorker.ctl");
		}

		public void Start()
		{
			logger.LogInformation("ChirpstackRegisterWorker.chirpstack worker.Start");
			// Both callbacks read these timer fields, so they can only run correctly once Start
			// has assigned them.
			timer = new Timer(DoWork, null, TIMERMS, TIMERMS);
			gatewayTimer = new Timer(GatewayTimerWorker, null, UPDATEGATEWAYSTIMEMS, UPDATEGATEWAYSTIMEMS);
		}

		public void Stop()
		{
			
		}

		public async void GatewayTimerWorker(Object state)
		{
			try
			{
				logger.LogInformation($"***************ChirpstackRegisterWorker.GatewayTimerWorker started");
				// Disabling the timer stops a slow pass from being re-entered. The finally block
				// re-arms it, even after the early return below, so the next pass starts 300,000
				// ms after this one ends rather than after it began.
				gatewayTimer.Change(-1, -1);
				
				//If the the chirpstack was not setup, just return 
				if(!await chirpstackStatus.CheckChirpstackSetup()) return;
				
				var gateways = await chirpstackClient.GetGateways(chirpstackStatus.OrganizationID);
				foreach (var gateway in gateways)
				{
					var deviceID = gateway.id;
					var lastSeen = gateway.lastSeenAt;
					
					// The lookup is not scoped to a company. A gateway with no matching reader is
					// ignored.
					var reader = await readerRepo.GetByValleVikGPSGatewayID(null, deviceID);
					if (reader != null)
					{
						reader.LastSeen = lastSeen;
						await readerRepo.Update(reader.CompanyID,reader, PROCESSORID);
					}
				}
			}
			catch (Exception exception)
			{
				logger.LogError(exception, "Got error in GatewayTimerWorker:DoWork-" + exception.Message);
			}
			finally
			{
				logger.LogInformation($"***************ChirpstackRegisterWorker.GatewayTimerWorker DONE");
				gatewayTimer.Change(UPDATEGATEWAYSTIMEMS, UPDATEGATEWAYSTIMEMS);
			}
		}
		
		public async void DoWork(Object state)
		{
			try
			{
				// Same pause-and-re-arm scheme as the gateway pass: the next pass starts 20,000 ms
				// after this one's finally block runs.
				timer.Change(-1, -1);

				//If the the chirpstack setup was not setup, just return 
				if(!await chirpstackStatus.CheckChirpstackSetup()) 
				{
					logger.LogInformation("ChirpstackRegisterWorker.chirpstack not setup.");
					return;
				}
				
				// Only records whose type matches these exact strings are picked up.
				var assets = await assetRepo.GetUnRegisteredVTags(null!,"ValleVik GPS");
				var readers = await readerRepo.GetUnRegistered("JalreVex VGGPS200-1");
				
				foreach (var asset in assets)
				{
					// Each asset has its own try, so a failed registration is logged and the loop
					// moves on, and that asset stays unflagged.
					try
					{
						// The device is named by its EUI; an asset without its own app key gets VTAGGPSAPPKEY.
						var devEui = asset.ValleVikGpsDeviceID?.ToLower();
						// For example, "AB12" becomes "ab12". A null or whitespace EUI skips the
						// asset without touching it.
						var appKey = asset.ValleVikGpsAppKey?.ToLower();

						if (string.IsNullOrWhiteSpace(devEui)) continue;

						var device = new ChirpstackClient.Device()
						{
							applicationID = chirpstackStatus.ApplicationID,
							description = devEui,
							devEUI = devEui,
							deviceProfileID = chirpstackStatus.DeviceProfileID,
							name = devEui
						};

						await chirpstackClient.RegisterDevice(device, string.IsNullOrWhiteSpace(appKey) ? VTAGGPSAPPKEY : appKey);
						// The flag is set only after RegisterDevice returns without throwing.
						asset.DeviceRegistered = true;
						await assetRepo.Update(asset.CompanyID,asset, PROCESSORID);
					}
					catch (Exception exception)
					{
						logger.LogError($"Error in registering ValleVik GPS with cloud server:{exception.FullMessage()}");
					}
				}
				
				foreach (var reader in readers)
				{
					try
					{
						//Cant register a gateway without a gateway Id
						if (string.IsNullOrWhiteSpace(reader.ValleVikGpsGatewayID)) continue;
						
						var gatewayID = reader.ValleVikGpsGatewayID;
						// An "object already exists" error means the gateway is already on the
						// server, so it counts as success and the reader is still flagged. Any
						// other error is rethrown to the outer catch, where it is logged and the
						// reader stays unflagged.
						try
						{
							await chirpstackClient.RegisterGateway(reader.Name, gatewayID, chirpstackStatus.OrganizationID);
						}
						catch (Exception e)
						{
							if (!e.Message.Contains("object already exists"))
							{
								throw e;
							}
						}
						reader.DeviceRegistered = true;
						await readerRepo.Update(reader.CompanyID,reader, PROCESSORID);
					}
					catch (Exception e)
					{
						logger.LogError($"Register Gateway {reader.Name} error {e.FullMessage()}");
					}
				}
			}
			catch (Exception exception)
			{
				logger.LogError(exception, "Got error in ChirpstackRegisterWorker.DoWork-" + exception.Message);
			}
			finally
			{
				timer.Change(TIMERMS, TIMERMS);
			}
		}
	}
}
