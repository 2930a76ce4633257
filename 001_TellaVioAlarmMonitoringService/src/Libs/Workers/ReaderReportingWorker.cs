/*
 * Runs on a one-shot timer that is rearmed in a finally block after each pass, so passes never
 * overlap. Nothing is reported until DataCache has loaded once. For each cached driver the pass
 * compares the cache's current status with the one it last reported, and it publishes
 * ReaderDisconnectedMessage for MainTasksWorker to pass to the server. It then sends the status of
 * every driver, changed or not.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Logging;
using PubSub;
using TellaVio.AlarmMonitoringService.Libs.Extensions;
using TellaVio.AlarmMonitoringService.Libs.Messages;
using TellaVio.Client.Interface;
using TellaVio.Devices.Interfaces;

namespace TellaVio.AlarmMonitoringService.Libs.Workers
{
    /// <summary>
    /// Every MainTasksTimerTicks reports each reader's connection status ("Up"/"Down") to the web
    /// server for this machine, and raises ReaderDisconnectedMessage for a reader that was up at
    /// the last report and is down now.
    /// </summary>
    public class ReaderReportingWorker
    {
        private readonly DataCache cache;
        private readonly IReaderRepository readerRepository;
        private readonly ConfigSettings configSettings;
        private readonly ILogger<ReaderReportingWorker> logger;
        /// <summary>
        /// The last status sent for each driver. A driver seen for the first time never raises the
        /// message, even when it is Down.
        /// </summary>
        private readonly Dictionary<IReader, string> reported = new Dictionary<IReader, string>();
        private Timer timer;

        public ReaderReportingWorker(DataCache cache, IReaderRepository readerRepository, ConfigSettings configSettings, ILogger<ReaderReportingWorker> logger)
        {
            this.cache = cache;
            this.readerRepository = readerRepository;
            this.configSettings = configSettings;
            this.logger = logger;
        }

        public void Start()
        {
            // The first pass comes one MainTasksTimerTicks after Start.
            timer = new Timer(DoWork, null, configSettings.MainTasksTimerTicks, Timeout.Infinite);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        private async void DoWork(object state)
        {
            try
            {
                if (!cache.isInitialized)
                {
                    // The finally block still rearms the timer, so reporting starts at the first
                    // pass after the cache has loaded.
                    return;
                }
                foreach (var reader in cache.IReaders)
                {
                    string status = cache.GetConnectionStatus(reader);
                    if (reported.TryGetValue(reader, out var last) && last == "Up" && status == "Down")
                    {
                        logger.LogError("Reader {0} is down", reader.Name);
                        Hub.Default.Publish(new ReaderDisconnectedMessage(reader));
                    }
                    // Updated before the call, so a failed upload does not raise the disconnect
                    // message again at the next pass.
                    reported[reader] = status;
                    // Sent one reader at a time; a failure skips the remaining readers until the
                    // next pass, which sends all of them again.
                    await readerRepository.UpdateConnectionStatus(reader.ID, status == "Up", Environment.MachineName);
                }
            }
            catch (Exception e)
            {
                logger.LogError("ReaderReportingWorker.DoWork exception - {0}", e.FullMessage());
            }
            finally
            {
                try
                {
                    timer?.Change(configSettings.MainTasksTimerTicks, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
