/*
 * Runs the reader pipeline on a one-shot timer that is rearmed only after a pass ends, so passes
 * never overlap. Each pass reloads the DataCache, detaches the drivers the load dropped, attaches
 * or reconnects readers, sends the tag reads and security indications buffered since the last
 * pass, and, when ProcessCommandsWithAms is set, calls LaunchCommands under commandLock. Driver
 * events arrive between passes. Their handlers fill in missing reader and company IDs from the
 * cache, then either upload at once through Upload or buffer in the two observation handlers.
 * Command responses go through the hub to HandleCommandResponse, which takes the same commandLock.
 * The attached map, locked on itself, is the set of drivers whose events are subscribed; Start
 * must run first and Stop detaches every driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PubSub;
using TellaVio.AlarmMonitoringService.Libs.Extensions;
using TellaVio.AlarmMonitoringService.Libs.Handlers;
using TellaVio.AlarmMonitoringService.Libs.Messages;
using TellaVio.Client.Interface;
using TellaVio.Devices.Interfaces;
using TellaVio.Entities;
using TellaVio.Entities.Libs;

namespace TellaVio.AlarmMonitoringService.Libs.Workers
{
    /// <summary>
    /// The reader pipeline. Every MainTasksTimerTicks: reloads the cache, connects each new reader
    /// (its driver from DeviceFactory) and reconnects readers that are down, uploads the winning
    /// tag reads and security indications, and runs the command handler. What the readers report
    /// between ticks goes to the web server as it comes: gateway position updates as tag movements,
    /// sensor readings, statistics and alarms; a batch-mode reader's reads as one batch; the other
    /// readers' reads and all security indications through the tag observation handlers.
    /// </summary>
    public class MainTasksWorker
    {
        /// <summary>
        /// A reader marked Down is retried only once this many seconds have passed since its last
        /// Connect call, because Connect stores that time in attached.
        /// </summary>
        private const int RECONNECT_SECONDS = 30;

        private readonly DataCache cache;
        private readonly CommandHandler commandHandler;
        private readonly IReaderRepository readerRepository;
        private readonly TagObservationHandler<TagObservation> tagObservationHandler;
        private readonly TagObservationHandler<SecurityIndication> securityIndicationHandler;
        private readonly ConfigSettings configSettings;
        private readonly ILogger<MainTasksWorker> logger;

        // Handle and LaunchCommands share the handler's gateway lists, so they never run at once.
        private readonly SemaphoreSlim commandLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keys are the drivers whose events are subscribed; values are when Connect last ran for
        /// each. ConnectReaders, Stop and the removal loop in DoWork all change it, and each locks
        /// it first.
        /// </summary>
        private readonly Dictionary<IReader, DateTime> attached = new Dictionary<IReader, DateTime>();
        /// <summary>
        /// Created in Start with no period; each pass schedules the next through Rearm, and after
        /// Stop sets it to null, Rearm does nothing.
        /// </summary>
        private Timer timer;

        public MainTasksWorker(DataCache cache, CommandHandler commandHandler, IReaderRepository readerRepository,
            TagObservationHandler<TagObservation> tagObservationHandler, TagObservationHandler<SecurityIndication> securityIndicationHandler,
            ConfigSettings configSettings, ILogger<MainTasksWorker> logger)
        {
            this.cache = cache;
            this.commandHandler = commandHandler;
            this.readerRepository = readerRepository;
            this.tagObservationHandler = tagObservationHandler;
            this.securityIndicationHandler = securityIndicationHandler;
            this.configSettings = configSettings;
            this.logger = logger;
        }

        public void Start()
        {
            // Gateway command responses come back here through the hub, and the async lambda lets
            // the handling wait for commandLock.
            Hub.Default.Subscribe<CommandResponseMessage>(async m => await HandleCommandResponse(m));
            Hub.Default.Subscribe<ReaderDisconnectedMessage>(async m => await HandleReaderDisconnected(m));
            // Created disarmed and then fired, so the field is assigned before the first callback
            // can read it; a callback that saw null would never rearm the timer.
            timer = new Timer(DoWork, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(0, Timeout.Infinite);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
            Hub.Default.Unsubscribe<CommandResponseMessage>();
            Hub.Default.Unsubscribe<ReaderDisconnectedMessage>();
            lock (attached)
            {
                // Detach removes each reader from attached, so the loop walks a copy of the keys.
                foreach (var reader in attached.Keys.ToList())
                {
                    Detach(reader);
                }
            }
        }

        private async void DoWork(object state)
        {
            try
            {
                // Disarms the timer for the whole pass. Rearm in the finally block schedules the
                // next pass, so a pass that runs longer than MainTasksTimerTicks does not overlap
                // the next one.
                timer?.Change(Timeout.Infinite, Timeout.Infinite);

                // Load returns the drivers of removed or changed readers. Each is detached before
                // ConnectReaders runs, so a changed reader's fresh driver is then attached as a
                // new one.
                foreach (var removed in await cache.Load())
                {
                    lock (attached)
                    {
                        Detach(removed);
                    }
                }
                ConnectReaders();

                // Reads that OnNewTags buffered since the last pass are sent in one call; an empty
                // list skips the request.
                var tagReads = tagObservationHandler.GetTagReads();
                if (tagReads.Count > 0)
                {
                    await readerRepository.AddTagObservations(tagReads.ToArray());
                }
                var securityIndications = securityIndicationHandler.GetTagReads();
                if (securityIndications.Count > 0)
                {
                    await readerRepository.AddSecurityIndications(securityIndications.ToArray());
                }

                // With the setting off, no commands are launched, but responses are still handled
                // through the hub subscription made in Start.
                if (configSettings.ProcessCommandsWithAms)
                {
                    await commandLock.WaitAsync();
                    try
                    {
                        await commandHandler.LaunchCommands();
                    }
                    finally
                    {
                        commandLock.Release();
                    }
                }
            }
            catch (Exception e)
            {
                // A failure ends only this pass; the finally block still rearms, and the next pass
                // starts again with the reload.
                logger.LogError("MainTasksWorker.DoWork exception - {0}", e.FullMessage());
            }
            finally
            {
                Rearm();
            }
        }

        /// <summary>The next pass starts MainTasksTimerTicks after this one ends, unless stopped.</summary>
        private void Rearm()
        {
            try
            {
                // Stop may dispose the timer between the null check and Change; the
                // ObjectDisposedException that then follows is ignored because the worker is
                // stopping.
                timer?.Change(configSettings.MainTasksTimerTicks, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Attaches and connects the readers new to the cache, and tries again, every
        /// RECONNECT_SECONDS, those that are down.
        /// </summary>
        private void ConnectReaders()
        {
            lock (attached)
            {
                foreach (var reader in cache.IReaders)
                {
                    // A driver not yet in attached, either new or the fresh driver of a changed
                    // reader, is subscribed and connected.
                    if (!attached.ContainsKey(reader))
                    {
                        Attach(reader);
                    }
                    else if (cache.GetConnectionStatus(reader) == "Down" && (DateTime.Now - attached[reader]).TotalSeconds >= RECONNECT_SECONDS)
                    {
                        // Example: a Down reader whose last Connect ran at t is retried on the
                        // first pass at or after t+30 s. Connect resets the time, so a reader that
                        // stays down is retried about every 30 seconds or more, depending on
                        // MainTasksTimerTicks.
                        logger.LogInformation("Reconnecting reader {0}", reader.Name);
                        Connect(reader, true);
                    }
                }
            }
        }

        private void Attach(IReader reader)
        {
            // The handlers are subscribed before Connect, so the first Connected event reaches
            // OnConnected.
            reader.Connected += OnConnected;
            reader.Disconnected += OnDisconnected;
            reader.NewTags += OnNewTags;
            if (reader is IGateway gateway)
            {
                gateway.NewCommandResponse += OnCommandResponse;
                gateway.NewSensorReading += OnSensorReading;
                gateway.NewSensorStatistics += OnSensorStatistics;
                gateway.NewAlarmIndication += OnAlarmIndication;
                gateway.NewSecurityIndication += OnSecurityIndication;
                gateway.NewInfoMessage += OnInfoMessage;
            }
            // Starts the reader as Down, so it counts as down until OnConnected records a
            // successful connect.
            cache.SetConnectionStatus(reader, false);
            logger.LogInformation("Connecting reader {0} ({1}) at {2}", reader.Name, reader.Description, cache.ReaderByIReader.TryGetValue(reader, out var r) ? r.IpAddress : "");
            // again is false because a driver that has never connected has nothing to disconnect
            // first.
            Connect(reader, false);
        }

        private void Detach(IReader reader)
        {
            // Callers hold the lock on attached.
            attached.Remove(reader);
            reader.Connected -= OnConnected;
            reader.Disconnected -= OnDisconnected;
            reader.NewTags -= OnNewTags;
            if (reader is IGateway gateway)
            {
                gateway.NewCommandResponse -= OnCommandResponse;
                gateway.NewSensorReading -= OnSensorReading;
                gateway.NewSensorStatistics -= OnSensorStatistics;
                gateway.NewAlarmIndication -= OnAlarmIndication;
                gateway.NewSecurityIndication -= OnSecurityIndication;
                gateway.NewInfoMessage -= OnInfoMessage;
            }
            // Failures are logged and swallowed, so one driver that fails does not stop the detach
            // loop in Stop or the removal loop in DoWork.
            try
            {
                reader.StopAutoMode();
                reader.Disconnect();
            }
            catch (Exception e)
            {
                logger.LogError("Disconnecting reader {0} failed: {1}", reader.Name, e.FullMessage());
            }
        }

        /// <summary>
        /// A reader that was connected before is disconnected first, which frees its device lock.
        /// </summary>
        private void Connect(IReader reader, bool again)
        {
            // Recorded before the attempt starts, so RECONNECT_SECONDS counts from the attempt,
            // not from its failure.
            attached[reader] = DateTime.Now;
            // Runs on the thread pool, so a slow device neither holds the attached lock nor delays
            // the pass. The status changes only through the driver's Connected and Disconnected
            // events.
            Task.Run(() =>
            {
                try
                {
                    if (again)
                    {
                        reader.Disconnect();
                    }
                    reader.Connect();
                }
                catch (Exception e)
                {
                    logger.LogError("Connecting reader {0} failed: {1}", reader.Name, e.FullMessage());
                }
            });
        }

        private void OnConnected(IDevice device, bool success, string reason)
        {
            var reader = (IReader)device;
            logger.LogInformation("Reader {0} connected: {1} {2}", reader.Name, success, reason);
            if (success)
            {
                // Auto mode starts only after a successful connect; a failed connect leaves the
                // reader Down for the retry rule in ConnectReaders.
                reader.StartAutoMode();
            }
            cache.SetConnectionStatus(reader, success);
        }

        private void OnDisconnected(IDevice device)
        {
            logger.LogInformation("Reader {0} disconnected", device.Name);
            // Only the status changes and the driver stays attached; ConnectReaders retries it
            // after RECONNECT_SECONDS, and ReaderReportingWorker sees the change from Up to Down
            // at its next report.
            cache.SetConnectionStatus((IReader)device, false);
        }

        private async Task HandleReaderDisconnected(ReaderDisconnectedMessage message)
        {
            try
            {
                // The message comes from ReaderReportingWorker when a reader it last reported as
                // Up is now Down, so the server hears of each such change once.
                await readerRepository.ReaderDisconnected(message.IReader.ID);
            }
            catch (Exception e)
            {
                logger.LogError("ReaderDisconnected of {0} failed: {1}", message.IReader.Name, e.FullMessage());
            }
        }

        private void OnCommandResponse(IGateway gateway, int commandHandle, bool success, bool final, string response, string failureMessage)
        {
            // The response is not handled here. It goes through the hub to HandleCommandResponse,
            // which takes commandLock before calling the command handler.
            Hub.Default.Publish(new CommandResponseMessage(gateway, commandHandle, success, final, response, failureMessage));
        }

        private async Task HandleCommandResponse(CommandResponseMessage message)
        {
            await commandLock.WaitAsync();
            try
            {
                await commandHandler.Handle(message);
            }
            finally
            {
                commandLock.Release();
            }
        }

        private long? CompanyOf(IReader reader)
        {
            // Null when the driver is no longer in the cache, for example after a reload dropped
            // it.
            return cache.ReaderByIReader.TryGetValue(reader, out var record) ? record.CompanyID : null;
        }

        private void OnNewTags(IReader reader, TagObservation[] tags)
        {
            foreach (var tag in tags)
            {
                // IDs the device already set are kept; only missing ones are filled in.
                tag.ReaderID = tag.ReaderID ?? reader.ID;
                tag.CompanyID = tag.CompanyID ?? CompanyOf(reader);
            }
            // A gateway's reads take this branch even when it is also in batch mode.
            if (reader is IGateway gateway)
            {
                Upload("tag movements", () => readerRepository.AddTagMovements(tags.Select(t => ToMovement(t, gateway)).ToArray()));
            }
            else if (reader.ProcessBatchMode)
            {
                Upload("batch tag observations", () => readerRepository.AddBatchTagObservations(tags));
            }
            else
            {
                foreach (var tag in tags)
                {
                    tagObservationHandler.AddTagRead(tag);
                }
            }
        }

        private void OnSecurityIndication(IGateway gateway, SecurityIndication securityIndication)
        {
            // Unlike the gateway's other events, security indications are buffered and sent in the
            // next pass.
            securityIndication.ReaderID = securityIndication.ReaderID ?? gateway.ID;
            securityIndication.CompanyID = securityIndication.CompanyID ?? CompanyOf(gateway);
            securityIndicationHandler.AddTagRead(securityIndication);
        }

        private void OnSensorReading(IGateway gateway, int sequenceNumber, SensorReading sensorReading)
        {
            sensorReading.ReaderID = sensorReading.ReaderID ?? gateway.ID;
            // The gateway's serial number is used unless the device already set a GatewayID.
            sensorReading.GatewayID = sensorReading.GatewayID ?? gateway.SerialNumber;
            sensorReading.CompanyID = sensorReading.CompanyID ?? CompanyOf(gateway);
            Upload("sensor reading", () => readerRepository.AddSensorReadings(new[] { sensorReading }));
        }

        private void OnSensorStatistics(IGateway gateway, int sequenceNumber, SensorStat sensorStat)
        {
            sensorStat.CompanyID = sensorStat.CompanyID ?? CompanyOf(gateway);
            Upload("sensor statistics", () => readerRepository.AddSensorStatistics(new[] { sensorStat }));
        }

        private void OnAlarmIndication(IGateway gateway, string tagId, int sequenceNumber, string thresholdType, string alarmText)
        {
            // An alarm from a driver the cache no longer knows gets CompanyID 0 rather than null.
            var alarm = new AlarmIndication
            {
                TagID = tagId,
                GatewayID = gateway.SerialNumber,
                ReaderID = gateway.ID,
                ThresholdType = thresholdType,
                AlarmText = alarmText,
                CompanyID = CompanyOf(gateway) ?? 0,
            };
            Upload("alarm", () => readerRepository.AddAlarmIndications(new[] { alarm }));
        }

        private void OnInfoMessage(IGateway gateway, string message)
        {
            logger.LogInformation("Gateway {0}: {1}", gateway.Name, message);
        }

        /// <summary>
        /// Copies the read field by field and adds the gateway's serial number as GatewayID;
        /// ReaderID and CompanyID were filled in by OnNewTags beforehand.
        /// </summary>
        private static TagMovement ToMovement(TagObservation tag, IGateway gateway)
        {
            return new TagMovement
            {
                TagID = tag.TagID,
                ReaderID = tag.ReaderID,
                AntennaID = tag.AntennaID,
                RSSI = tag.RSSI,
                Direction = tag.Direction,
                Received = tag.Received,
                CustomFields = tag.CustomFields,
                CustomFieldsType = tag.CustomFieldsType,
                CompanyID = tag.CompanyID,
                PositionReportingMode = tag.PositionReportingMode,
                PositionType = tag.PositionType,
                SequenceNumber = tag.SequenceNumber,
                NearestFixed = tag.NearestFixed,
                ValleVikType = tag.ValleVikType,
                X = tag.X,
                Y = tag.Y,
                Z = tag.Z,
                GatewayID = gateway.SerialNumber,
            };
        }

        /// <summary>
        /// The event handler returns at the first await. A failed upload is logged and not retried.
        /// </summary>
        private async void Upload(string what, Func<Task> call)
        {
            try
            {
                await call();
            }
            catch (Exception e)
            {
                logger.LogError("Upload of {0} failed: {1}", what, e.FullMessage());
            }
        }
    }
}
