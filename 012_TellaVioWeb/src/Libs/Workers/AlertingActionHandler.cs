/*
 * Carries out the steps an alerting action configures, either for a tag observation or, when no
 * observation is given, for a reader event. It also provides the ack filter and plug-in runner
 * that AlarmIndicationWorker uses. RunAlertingAction checks the cache's ack filter first, then in
 * order logs an alarm, auto-acks, emails with a per-tag or per-reader throttle, records a check-in
 * or check-out, and runs plug-in actions. Each of the first three steps catches and logs its own
 * errors, so a failure in one does not skip the next. AlarmAckRejects scans the cached acks for a
 * matching tag and event kind, and ExecutePlugInActions resolves a pipe-separated id list to
 * cached custom actions and hands each to a caller-supplied delegate.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Plugin;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Caching;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.Handlers;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace TellaVio.Web.Libs.Workers
{
    public class AlertingActionHandler
    {
        private readonly IDataCache dataCache;
        private readonly ConfigSettings configSettings;
        private readonly IAlarmAckRepository alarmAckRepository;
        private readonly SmtpEmailHandler smtpEmailHandler;
        private readonly CloudEmailHandler cloudEmailHandler;
        private readonly IAlarmRepository alarmRepository;
        private readonly IAssetRepository assetRepository;
        private readonly IReaderRepository readerRepository;
        private readonly ILogger<AlertingActionHandler> logger;
        private List<Reader> readers = null;

        public AlertingActionHandler(IDataCache dataCache,
            ConfigSettings configSettings,
            IAlarmAckRepository alarmAckRepository,
            SmtpEmailHandler smtpEmailHandler,
            CloudEmailHandler cloudEmailHandler,
            IAlarmRepository alarmRepository,
            IAssetRepository assetRepository,
            IReaderRepository readerRepository,
            ILogger<AlertingActionHandler> logger)
        {
            this.dataCache = dataCache;
            this.configSettings = configSettings;
            this.alarmAckRepository = alarmAckRepository;
            this.smtpEmailHandler = smtpEmailHandler;
            this.cloudEmailHandler = cloudEmailHandler;
            this.alarmRepository = alarmRepository;
            this.assetRepository = assetRepository;
            this.readerRepository = readerRepository;
            this.logger = logger;
        }

        /// <summary>
        /// tao may be null, in which case the reader describes the event and must be non-null;
        /// whichever object is used must have a CompanyID value, or .Value throws.
        /// </summary>
        public async Task RunAlertingAction(AlertingAction alertingAction, TagObservation tao, Reader reader, string eventType)
        {
            var isAlarmAckFiltered = await dataCache.AlarmAckFilters(tao?.TagID);
            var companyId = tao == null ? reader.CompanyID.Value : tao.CompanyID.Value;
            if (isAlarmAckFiltered)
            {
                logger.LogInformation("Alarm Ack Filtered tag {0}", tao.TagID);
                return;
            }
            var applicationSetting = await dataCache.GetApplicationSetting();
            // Null flags count as off; adminPopupAlert matters here only as a second trigger for
            // inserting the alarm.
            bool logAlarm = alertingAction.LogAlarm ?? false;
            bool adminPopupAlert = alertingAction.AdminPopupAlert ?? false;

            bool autoack = alertingAction.AutoAck ?? false;
            bool checkin = alertingAction.Checkin ?? false;
            bool checkout = alertingAction.Checkout ?? false;
            bool changelocation = alertingAction.ChangeLocation ?? false;
            bool sendEmail = alertingAction.SmtpEmail ?? false;

            if (logAlarm || adminPopupAlert)
            {
                try
                {
                    long? alarmid = null;
                    // An observation uses the insert that takes eventType, and a reader event uses
                    // the reader overload.
                    if (tao != null)
                    {

                        alarmid = (await alarmRepository.Insert(tao, eventType, alertingAction));
                    }
                    else
                    {
                        alarmid = (await alarmRepository.Insert(reader, alertingAction));
                    }
                    if (applicationSetting.EnableGlobalAlarmMessages && alarmid.HasValue)
                    {
                        var alarm = (await alarmRepository.Get(companyId, alarmid.Value));
                        await dataCache.AddGlobalAlarm(alarm);
                    }

                }
                catch (Exception ex)
                {
                    logger.LogError("AlertingActionWorker. Alarm Insert error - " + ex.Message);
                }
            }

            // Auto-ack applies only to observations and records an "Asset Moved" ack with an empty
            // message. AlarmAckRejects below matches only "Low Battery" and "Sensor Threshold
            // Exceeded" acks, so this ack never makes it return true.
            if (autoack && tao != null)
            {
                string messgagestring = "";
                try
                {
                    var alarmackid = await alarmAckRepository.Insert("Asset Moved",
                        messgagestring,
                        tao.TagID,
                        companyId);
                    var alarmack = await alarmAckRepository.Get(tao.CompanyID.Value, alarmackid);
                    await dataCache.AddAlarmAck(alarmack);

                }
                catch (Exception ex)
                {
                    logger.LogError("NewTagReadHandler.handleMovedAsset Alarmack Insert error - " + ex.Message);
                }
            }
            if (sendEmail)
            {
                try
                {
                    bool sentRecently;
                    // The throttle key is the tag id for an observation and the reader name
                    // otherwise; a recent send skips the email and is only logged.
                    if (tao != null)
                    {
                        sentRecently = await dataCache.EmailRecentlySent(tao.TagID);
                    }
                    else
                    {
                        sentRecently = await dataCache.EmailRecentlySent(reader.Name);
                    }
                    if (sentRecently)
                    {
                        logger.LogInformation("Email recently sent for {0} so disgarding.", (tao == null ? reader.Name : tao.TagID));
                    }
                    else
                    {
                        // For example, eventType "Moved", Direction "In" and tag "T1" give the
                        // subject "TellaVio! Event Notification - Moved" and the body "TellaVio!
                        // Event Notifications - Moved<BR> Event Details: Direction:In<BR> Tag ID:
                        // T1<BR>" inside the styled span.
                        var blueBegin = "<span style='font-size:11.0pt;font-family:\"Calibri\",\"sans-serif\";color:#1F497D'>";
                        var blueEnd = "</span>";
                        var emailSubject = "";
                        var emailMessage = "";
                        if (tao != null)
                        {
                            var direction = "Direction:" + tao.Direction;
                            emailSubject = $"TellaVio! Event Notification - {eventType}";
                            emailMessage = $"{blueBegin}TellaVio! Event Notifications - {eventType}<BR> Event Details: {direction}<BR> Tag ID: {tao.TagID}<BR>{blueEnd}";
                        }
                        else
                        {
                            emailSubject = "TellaVio! Event Notification - Reader Disconnected";
                            emailMessage = $"{blueBegin} TellaVio! Event Notifications - Reader {reader.Name} Disconnected <BR>{blueEnd}";
                        }

                        // CLOUD selects the cloud handler, and any other EmailMethod goes through
                        // SMTP.
                        if (applicationSetting.EmailMethod == EmailMethod.CLOUD)
                        {
                            await cloudEmailHandler.SendEmailAlert(emailSubject, emailMessage);
                        }
                        else
                        {
                            await smtpEmailHandler.SendEmail(emailSubject, emailMessage);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError("NewTagReadHandler.handleMovedAsset E-mail error - " + ex.Message);
                }
            }

            // AddCheckout receives checkout as its flag, so with both flags set the asset is
            // checked out, and with only checkin it is checked in. The location comes from the
            // reader and antenna and must exist with an ID, or the .Value read throws outside any
            // catch.
            if ((checkin || checkout) && tao != null)
            {
                var location = await dataCache.GetLocation(reader, tao.AntennaID);
                await AddCheckout(tao.CompanyID.Value, tao.TagID, checkout, location.ID.Value);
            }

            // Plug-in actions run only for observations and receive the observation.
            if (tao != null)
            {
                await ExecutePlugInActions(alertingAction, (msg) =>
                {
                    msg.DoAction(tao);
                });
            }
        }

        /// <summary>
        /// Adds a checkin or checkout
        /// </summary>
        private async Task AddCheckout(long companyId, string tag, bool checkingOut, long locationId)
        {
            logger.LogDebug("Checking out asset for tag " + tag + " checking out? " + checkingOut.ToString());
            // Both branches pass the location id and an empty email status; only the status text
            // differs. Errors are logged and not rethrown, so RunAlertingAction continues to the
            // plug-ins.
            if (checkingOut)
            {
                string emailstatus = "";
                try
                {

                    await assetRepository.UpdateCheckin(
                        companyId,
                        tag,
                        locationId,
                        "Checked Out",
                        emailstatus);
                }
                catch (Exception ex)
                {
                    logger.LogError("CheckinCheckoutRunner.addCheckout checkingout error - {0}", ex.Message);
                }
            }
            else
            {
                try
                {
                    await assetRepository.UpdateCheckin(
                      companyId,
                      tag,
                      locationId,
                      "Checked In",
                      "");
                }
                catch (Exception ex)
                {
                    logger.LogError("CheckinCheckoutRunner.addCheckout !checkingout error - {0}", ex.Message);
                }
            }


        }
        /// <summary>
        /// All ids are resolved before any action runs, and both phases catch per item. For
        /// example, "3|x|7" looks up 3 and 7, while "x" fails Convert.ToInt64 and is logged and
        /// skipped; an empty segment from "3||7" fails the same way.
        /// </summary>
        public async Task ExecutePlugInActions(AlertingAction action, Action<ICustomAction> actionCall)
        {
            if (string.IsNullOrWhiteSpace(action.PluginActions))
            {
                return;
            }

            string[] actionStrings = action.PluginActions == null ? new string[] { } : action.PluginActions.Split('|');
            List<ICustomAction> customActions = new List<ICustomAction>();

            foreach (var actionString in actionStrings)
            {
                try
                {
                    long actionLongId = Convert.ToInt64(actionString);
                    ICustomAction customAction = await dataCache.GetCustomAction(actionLongId);
                    // A null result is dropped without a log entry.
                    if (customAction != null)
                    {
                        customActions.Add(customAction);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError("Got error in constructing custom actions {0}", ex.FullMessage());
                }
            }

            foreach (ICustomAction ca in customActions)
            {
                try
                {
                    logger.LogDebug("Running Custom Action {0}", ca.Name);
                    // actionCall is a synchronous delegate, so each action finishes before the
                    // next starts; an exception from one is logged and the rest still run.
                    actionCall(ca);
                }
                catch (Exception ex)
                {
                    logger.LogError("Got error in executing Custom Action {0} - {1}", ca.Name, ex.FullMessage());
                }
            }
        }


        /// <summary>
        /// Returns true at the first cached ack for the same tag (an exact, case-sensitive match)
        /// that is either a "Low Battery" ack while threshold_type is "Battery Lower (V)", or a
        /// "Sensor Threshold Exceeded" ack whose ThresholdType equals threshold_type. "Battery
        /// Upper (V)" is not covered by the low-battery case and is rejected only through the
        /// second match.
        /// </summary>
        public async Task<bool> AlarmAckRejects(string tagId, string threshold_type)
        {
            var alarmackList = await dataCache.GetAlarmAcks();
            foreach (Entities.AlarmAck c in alarmackList)
            {
                if (c.Tag == tagId)
                {
                    if (c.EventType.Equals("Low Battery") && threshold_type.Equals("Battery Lower (V)"))
                    {
                        return true;
                    }
                    if (c.EventType.Equals("Sensor Threshold Exceeded") && c.ThresholdType.Equals(threshold_type))
                    {
                        return true;
                    }

                }

            }

            return false;
        }

        public async Task Stop()
        {
        }

        /// <summary>
        /// Accepts a certificate only when there are no SSL policy errors and logs the errors
        /// otherwise; its signature matches RemoteCertificateValidationCallback.
        /// </summary>
        private bool CertificateValidationCallBack(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
            {
                this.logger.LogError("Warning validation of SMTP host e-mail certificates gives: " + sslPolicyErrors.ToString());
            }
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }

}
