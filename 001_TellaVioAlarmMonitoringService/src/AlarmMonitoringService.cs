/*
 * Hosts the alarm monitoring process as a Windows service that starts and stops three background
 * workers: main tasks, printing and reader reporting. The constructor receives the workers and the
 * shared DataCache from dependency injection, and copies the configured TagSpeedup into the cache.
 * OnStart and OnStop drive the workers in the same order. Start lets the service run outside the
 * service control manager by calling OnStart and then blocking until OnStop clears the running
 * flag.
 */
using TellaVio.AlarmMonitoringService.Libs;
using TellaVio.AlarmMonitoringService.Libs.Workers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using System.ServiceProcess;
using System.Threading;

namespace TellaVio.AlarmMonitoringService
{
    public class AlarmMonitoringService : ServiceBase
    {
        private DataCache cache;
        private ReaderReportingWorker readerReportingWorker;
        private MainTasksWorker mainTasksWorker;
        private PrintWorker printWorker;

        private ILogger<AlarmMonitoringService> logger;

        /// <summary>
        /// Set by OnStart and cleared by OnStop; Start's wait loop exits once it is false.
        /// </summary>
        private bool running = false;

        public AlarmMonitoringService(ConfigSettings configSettings, ILogger<AlarmMonitoringService> logger,
            DataCache cache, MainTasksWorker mainTasksWorker, PrintWorker printWorker, ReaderReportingWorker readerReportingWorker) : base()
        {
            this.cache = cache;
            this.logger = logger;
            // Done in the constructor, so the cache holds the configured value before OnStart
            // starts any worker.
            cache.TagSpeedup = configSettings.TagSpeedup;
            this.mainTasksWorker = mainTasksWorker;
            this.readerReportingWorker = readerReportingWorker;
            this.printWorker = printWorker;
        }

        protected override void OnStart(string[] args)
        {
            this.logger.LogError("AlarmMonitoringService Starting");

            base.OnStart(args);

            running = true;

            this.mainTasksWorker.Start();
            this.printWorker.Start();
            this.readerReportingWorker.Start();

            this.logger.LogError("AlarmMonitoringService Started");
        }

        protected override void OnStop()
        {
            this.logger.LogError("AlarmMonitoringService Stopping");

            this.logger.LogError("AlarmMonitoringService Stopping Main Task Worker");
            this.mainTasksWorker.Stop();

            this.logger.LogError("AlarmMonitoringService Stopping Print Worker");
            this.printWorker.Stop();

            this.logger.LogError("AlarmMonitoringService Stopping Reader Worker");
            this.readerReportingWorker.Stop();

            running = false;

            base.OnStop();

            this.logger.LogError("AlarmMonitoringService Stopped");
        }

        public void Start()
        {
            this.logger.LogInformation("Start called.");
            OnStart(null);
            // The flag is checked every 5000 ms, so Start returns up to about five seconds after
            // OnStop runs.
            while (running)
            {
                Thread.Sleep(5000);
            }
        }
    }
}
