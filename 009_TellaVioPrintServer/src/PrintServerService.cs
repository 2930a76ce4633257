/*
 * Hosts the print server as a Windows service. It starts either a batch-job worker or an MQTT
 * client worker, depending on configuration, and always starts a print worker beside it. Start()
 * lets the same class run outside the service manager: it calls OnStart and then blocks until
 * OnStop clears the running flag.
 */
using TellaVio.PrintServer.Libs;
using TellaVio.PrintServer.Libs.Workers;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.ServiceProcess;
using System.Threading;

namespace TellaVio.PrintServer
{
    public class PrintServerService : ServiceBase
    {
        private readonly MqttClientWorker mqttClientWorker;
        private readonly BatchJobWorker batchJobWorker;
        private readonly PrintWorker printWorker;
        private readonly ILogger<PrintServerService> logger;
        private readonly ConfigSettings configSettings;

        /// <summary>
        /// Set to true by OnStart and cleared as the last step of OnStop; Start() keeps looping
        /// while it is true.
        /// </summary>
        private bool running;
        private IContainer components;

        public PrintServerService(MqttClientWorker mqttClientWorker,
            BatchJobWorker batchJobWorker,
            PrintWorker printWorker,
            ILogger<PrintServerService> logger,
            ConfigSettings configSettings)
        {
            InitializeComponent();
            this.mqttClientWorker = mqttClientWorker;
            this.batchJobWorker = batchJobWorker;
            this.printWorker = printWorker;
            this.logger = logger;
            this.configSettings = configSettings;
        }

        private bool UseBatchJobs()
        {
            // Batch mode is chosen if any one of these three settings is null, empty or
            // whitespace. For example, a blank password alone selects batch jobs even when an MQTT
            // server is set.
            return string.IsNullOrWhiteSpace(configSettings.PrintClientUsername)
                || string.IsNullOrWhiteSpace(configSettings.PrintClientPassword)
                || string.IsNullOrWhiteSpace(configSettings.MqttServer);
        }

        protected override void OnStart(string[] args)
        {
            logger.LogInformation("Beginning OnStart");
            base.OnStart(args);
            running = true;
            if (UseBatchJobs())
            {
                batchJobWorker.Start();
            }
            else
            {
                mqttClientWorker.Start();
            }

            printWorker.Start();
            logger.LogInformation("End OnStart.");
        }

        protected override void OnStop()
        {
            logger.LogInformation("Begin OnStop.");
            base.OnStop();

            // Repeats the same config check as OnStart, so it stops the worker that was started
            // only if the settings have not changed in between.
            if (UseBatchJobs())
            {
                batchJobWorker.Stop();
            }
            else
            {
                mqttClientWorker.Stop();
            }

            printWorker.Stop();
            // Cleared after the workers have stopped, so Start() cannot return before shutdown
            // finishes.
            running = false;
            logger.LogInformation("End OnStop.");
        }

        public void Start()
        {
            logger.LogInformation("Start called.");
            OnStart(null);
            while (running)
            {
                // Polls every five seconds, so Start() may return up to five seconds after OnStop
                // completes.
                Thread.Sleep(5000);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container is created in InitializeComponent and is disposed only on an explicit
            // Dispose call.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ServiceName = "Service1";
        }

        #endregion Component Designer generated code
    }
}
