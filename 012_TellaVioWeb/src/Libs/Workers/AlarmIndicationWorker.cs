/*
 * Drains queued alarm indications from the data cache on a timer, recording each as an event and
 * running the reader's configured alerting action for it. On each tick, DoWork pauses the timer,
 * processes indications one by one until the cache returns null, and re-arms the timer in finally
 * to keep runs from overlapping. ProcessReport inserts the event, finds the reader, and asks
 * AlertingActionHandler whether a cached ack rejects the alarm. It then picks the reader's
 * low-battery or sensor-threshold action id, and handleThresholdEvent applies each flag that
 * action enables.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.Handlers;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.Web.Libs.Workers
{
    public class AlarmIndicationWorker
    {
        private readonly IDataCache dataCache;
        private readonly ConfigSettings configSettings;
        private readonly IAssetRepository assetRepository;
        private readonly AlertingActionHandler alertingActionHandler;
        private readonly SmtpEmailHandler smptEmailHandler;
        private readonly CloudEmailHandler cloudEmailHandler;
        private readonly IAlarmRepository alarmRepository;
        private readonly IAlarmAckRepository alarmAckRepository;
        private readonly IEventRepository eventRepository;
        private readonly IFixedValleVikRepository fixedValleVikRepository;
        private readonly ILocationRepository locationRepository;
        private readonly ISensorReadingRepository sensorReadingRepository;
        private readonly IReaderRepository readerRepository;
        private readonly ILogger<SensorReadingWorker> logger;
        /// <summary>
        /// Set by Start; DoWork pauses and re-arms the timer through this field, so DoWork must not
        /// be called before Start.
        /// </summary>
        private Timer timer;

        public AlarmIndicationWorker(IDataCache dataCache,
            ConfigSettings configSettings,
            IAssetRepository assetRepository,
            AlertingActionHandler alertingActionHandler,
            SmtpEmailHandler smptEmailHandler,
            CloudEmailHandler cloudEmailHandler,
            IAlarmRepository alarmRepository,
            IAlarmAckRepository alarmAckRepository,
            IEventRepository eventRepository,
            IFixedValleVikRepository fixedValleVikRepository,
            ILocationRepository locationRepository,
            ISensorReadingRepository sensorReadingRepository,
            IReaderRepository readerRepository,
            ILogger<SensorReadingWorker> logger)
        {
            this.dataCache = dataCache;
            this.configSettings = configSettings;
            this.assetRepository = assetRepository;
            this.alertingActionHandler = alertingActionHandler;
            this.smptEmailHandler = smptEmailHandler;
            this.cloudEmailHandler = cloudEmailHandler;
            this.alarmRepository = alarmRepository;
            this.alarmAckRepository = alarmAckRepository;
            this.eventRepository = eventRepository;
            this.fixedValleVikRepository = fixedValleVikRepository;
            this.locationRepository = locationRepository;
            this.sensorReadingRepository = sensorReadingRepository;
            this.readerRepository = readerRepository;
            this.logger = logger;
        }

        public void Start()
        {
            // Start after 10 seconds, run every 4 seconds.
            timer = new Timer(DoWork, null, 10000, 4000);
        }

        /// <summary>
        /// This is async void because it is the TimerCallback; the timer does not await it, so only
        /// the pause below and the re-arm in finally keep runs from overlapping.
        /// </summary>
        public async void DoWork(object state)
        {
            try
            {
                // Ensure that the jobs get run only in 1 instance - this is important
                timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

                // Indications are taken one at a time, and each is fully processed before the next
                // is fetched.
                var entity = await dataCache.GetNextAlarmIndication();
                while (entity != null)
                {
                    await ProcessReport(entity);

                    entity = await dataCache.GetNextAlarmIndication();
                }

            }
            catch (Exception e)
            {
                // Only a failure in fetching reaches here, and it ends this drain early;
                // ProcessReport handles its own errors, so one bad indication does not stop the
                // loop.
                logger.LogError("TagMovementWorker error:{0}", e.FullMessage());
            }
            finally
            {
                // The next run starts 4 s after this drain finishes, not 4 s after it began,
                // whether or not it threw.
                timer.Change(4000, 4000);
            }
        }

        private async Task ProcessReport(AlarmIndication entity)
        {
            try
            {
                var applicationSetting = await dataCache.GetApplicationSetting();

                bool FahrenheitFormat=true;

                // The match is exact and case-sensitive: only "Fahrenheit" enables the rewrite,
                // and any other value, null included, leaves the text untouched.
                FahrenheitFormat = (applicationSetting.TemperatureFormat == "Fahrenheit");

                if (FahrenheitFormat)
                {
                    if (!string.IsNullOrEmpty(entity.AlarmText))
                    {
                        entity.AlarmText = TemperatureDisplayHelper.fixReport(false, entity.Message);
                    }
                    if (!string.IsNullOrEmpty(entity.ThresholdType))
                    {
                        entity.ThresholdType = TemperatureDisplayHelper.fixReport(false, entity.ThresholdType);
                    }
                }

                logger.LogInformation("AlarmIndicationWorker.GotAlarm=" + entity.TagID + ",ThresholdType=" + entity.ThresholdType + ",Message=" + entity.Message);


                // Add event in database
                long? idEventInserted = await eventRepository.Insert(entity);
                // The code treats a missing event id as an unprovisioned tag: that is recorded and
                // the indication gets no alerting.
                if (!idEventInserted.HasValue)
                {
                    await eventRepository.InsertTagNotProvisioned(entity.TagID, null, entity.CompanyID);
                    return;
                }

                Reader reader;
                // ReaderID is preferred and GatewayID is the fallback lookup key. If the cache
                // returns null here, the action-id reads below throw and the catch logs it.
                if (entity.ReaderID.HasValue)
                {
                    reader = await dataCache.GetReader(entity.ReaderID.Value);
                }
                else
                {
                    reader = await dataCache.GetReader(entity.GatewayID);
                }


                // The ack check runs after the event insert, so an acknowledged alarm is still
                // recorded as an event but triggers no alerting action.
                bool rejectByDeviceEventAckFilter = await alertingActionHandler.AlarmAckRejects(entity.TagID, entity.ThresholdType);

                if (rejectByDeviceEventAckFilter)
                {
                    logger.LogInformation("Alerting Action rejected for Alarm Indication with Tag {0} due to Alarm Ack", entity.TagID);
                    return;
                }

                long? alertingActionId = null;
                // This is an exact string match: "Battery Lower (V)" and "Battery Upper (V)" use
                // the reader's low-battery action, and every other threshold type, null included,
                // uses the sensor-threshold action.
                if (entity.ThresholdType == "Battery Lower (V)" || entity.ThresholdType == "Battery Upper (V)")
                {
                    alertingActionId = reader.LowBatteryAlertingActionID;
                }
                else
                {
                    alertingActionId = reader.SensorThresholdAlertingActionID;
                }

                if (alertingActionId.HasValue)
                {
                    var alertingAction = await dataCache.GetAlertingAction(alertingActionId.Value);
                    await handleThresholdEvent(entity, alertingAction);
                    return;
                }

            }
            catch (Exception e)
            {
                logger.LogError("AlarmIndication.ProcessReport error:{0}", e.FullMessage());

            }

            return;
        }
        /// <summary>
        /// Applies the action's flags in a fixed order: alarm log, email, auto-ack, check in, check
        /// out, plug-ins; a null flag counts as off. Nothing here catches, so an exception skips
        /// the remaining steps and is logged by ProcessReport.
        /// </summary>
        private async Task handleThresholdEvent(AlarmIndication alarmIndication, AlertingAction alertingAction)
        {
            var applicationSetting = await dataCache.GetApplicationSetting();
            if (alertingAction.LogAlarm.HasValue && alertingAction.LogAlarm.Value == true)
            {
                // Log alarm in database
                long? alarmInsertionId = (await alarmRepository.Insert(alarmIndication, alertingAction));
                // The alarm is read back by its new id so the cache holds the stored row; this is
                // skipped when global messages are off or the insert gave no id.
                if (applicationSetting.EnableGlobalAlarmMessages && alarmInsertionId.HasValue)
                {
                    var alarm = (await alarmRepository.Get(alarmIndication.CompanyID, alarmInsertionId.Value));
                    await dataCache.AddGlobalAlarm(alarm);
                }

            }

            // For example, ThresholdType "Battery Lower (V)" and tag "T1" give "Threshold Battery
            // Lower (V) has been exceeded for tag T1:" followed by a newline and the AlarmText.
            // CLOUD selects the cloud handler, and any other EmailMethod goes through SMTP.
            if (alertingAction.SmtpEmail.HasValue && alertingAction.SmtpEmail.Value == true)
            {
                // Send alert(s)
                string alertText = string.Format("Threshold {0} has been exceeded for tag {1}:{2}{3}",
                    alarmIndication.ThresholdType,
                    alarmIndication.TagID,
                    System.Environment.NewLine,
                    alarmIndication.AlarmText
                    );
                if (applicationSetting.EmailMethod == EmailMethod.CLOUD)
                {
                    await cloudEmailHandler.SendEmailAlert("TellaVio Event Notification - Threshold Exceeded", alertText);
                }
                else
                {
                    await this.smptEmailHandler.SendEmail("TellaVio Event Notification - Threshold Exceeded", alertText);

                }

            }

            // The threshold type is stored as the ack message, and AlarmAckRejects matches against
            // it, in the cache, for later indications.
            if (alertingAction.AutoAck.HasValue && alertingAction.AutoAck.Value == true)
            {
                // AutoAck
                var alarmAckId = await alarmAckRepository.Insert("Sensor Threshold Exceeded", alarmIndication.ThresholdType, alarmIndication.TagID, alarmIndication.CompanyID);
                // The ack is re-read by the id the insert returned, so the cache receives the
                // stored row rather than a locally built object.
                await dataCache.AddAlarmAck(await alarmAckRepository.Get(alarmIndication.CompanyID, alarmAckId));
            }

            // Check in and check out are separate flags; with both set, UpdateCheckin runs twice
            // and the "Checked Out" call comes last. No location is passed.
            if (alertingAction.Checkin.HasValue && alertingAction.Checkin.Value == true)
            {
                // Checkin
                await assetRepository.UpdateCheckin(alarmIndication.CompanyID, alarmIndication.TagID, null, "Checked In", null);
            }

            if (alertingAction.Checkout.HasValue && alertingAction.Checkout.Value == true)
            {
                // Check Out
                await assetRepository.UpdateCheckin(alarmIndication.CompanyID, alarmIndication.TagID, null, "Checked Out", null);
            }

            await alertingActionHandler.ExecutePlugInActions(alertingAction, e =>
            {
                e.DoAction(alarmIndication);
            });

            return;
        }

        public async Task Stop()
        {
        }
    }
}
