/*
 * Prints queued print job groups on a one-second timer. Each pass takes every group out of the
 * shared DataCache under its message lock, prints the groups outside the lock, then adds them back
 * under the lock. Start, Stop and each pass share printTimer, and a pass resumes the timer only if
 * the field still holds the timer it began with.
 */
using TellaVio.Entities.Libs.Printing;
using TellaVio.PrintServer.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TellaVio.PrintServer.Libs.Workers
{
    /// <summary>
    /// Prints the print job groups that MqttClientWorker queues in the cache, through the same
    /// engine code as the batch jobs (BatchJobWorker.PrintOut), and queues each group back with
    /// its job completed and the result in Message, for MqttClientWorker to publish.
    /// </summary>
    public class PrintWorker
    {
        /// <summary>
        /// Both the timer's first delay and its period, and also the delay used when a pass resumes
        /// it.
        /// </summary>
        public const int PRINTTIME_MS = 1000;

        private readonly DataCache cache;
        private readonly BatchJobWorker batchJobWorker;
        private readonly ILogger<PrintWorker> logger;
        private Timer printTimer;

        public PrintWorker(DataCache dataCache, BatchJobWorker batchJobWorker, ILogger<PrintWorker> logger)
        {
            this.cache = dataCache;
            this.batchJobWorker = batchJobWorker;
            this.logger = logger;
        }

        public void Start()
        {
            this.printTimer = new Timer(this.RunPrintJobs, null, PRINTTIME_MS, PRINTTIME_MS);
        }

        /// <summary>
        /// Timer callbacks return void, so no caller can observe a failure; every exception is
        /// caught and logged inside.
        /// </summary>
        async void RunPrintJobs(object state)
        {
            var timer = this.printTimer;
            try
            {
                // Paused while this pass runs, so passes cannot overlap.
                timer?.Change(-1, -1);
                List<PrintJobGroup> printJobGroups;
                await this.cache.GetMessageLock();
                try
                {
                    // The list is swapped for an empty one, so printing runs without holding the
                    // lock and groups queued meanwhile wait for the next pass.
                    printJobGroups = this.cache.IncomingPrintJobGroups;
                    this.cache.IncomingPrintJobGroups = new List<PrintJobGroup>();
                }
                finally
                {
                    this.cache.ReleaseMessageLock();
                }
                // The finally below still runs, so an idle pass resumes the timer.
                if (printJobGroups.Count == 0)
                {
                    return;
                }

                foreach (var group in printJobGroups)
                {
                    var printJob = group.PrintJob;
                    try
                    {
                        this.logger.LogInformation("printing print job {0} with table {1} and ID {2}", printJob.ID, printJob.TableName, printJob.RecordID);
                        // A duplicate key makes ToDictionary throw, which the catch below turns
                        // into this group's error message, leaving the other groups to print.
                        this.batchJobWorker.PrintOut(group.PrintFields.ToDictionary(f => f.Key, f => (object)f.Value), group.Template);
                        printJob.Message = "Print Successful";
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError("Got error in printing print job {0}. Error message:{1}", printJob.ID, ex.FullMessage());
                        printJob.Message = String.Format("Got error in printing:{0}", ex.FullMessage());
                    }
                    // Set on success and failure alike, so Completed means the job was tried;
                    // Message tells which.
                    printJob.Completed = true;
                }

                await this.cache.GetMessageLock();
                try
                {
                    // Appends rather than replaces, so groups still waiting in the outgoing list
                    // are kept.
                    this.cache.OutgoingPrintJobGroups.AddRange(printJobGroups);
                }
                finally
                {
                    this.cache.ReleaseMessageLock();
                }
            }
            catch (Exception e)
            {
                this.logger.LogError("PrintWorker.RunPrintJobs error:{0}", e.FullMessage());
            }
            finally
            {
                if (timer != null && timer == this.printTimer)
                {
                    timer.Change(PRINTTIME_MS, PRINTTIME_MS);
                }
            }
        }

        public void Stop()
        {
            var timer = this.printTimer;
            // Cleared before disposing, so a pass in progress finds the field changed and does not
            // resume the disposed timer.
            this.printTimer = null;
            timer?.Dispose();
        }
    }
}
