/*
 * Holds state shared by the print server's singleton services. Callers bracket message handling
 * with GetMessageLock and ReleaseMessageLock, which share one semaphore that admits a single
 * holder at a time. GetCustomFields serves the repository's custom field list from memory and
 * reloads it once it is older than ten minutes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs.Printing;
using TellaVio.Repository.Interfaces;
using Microsoft.Extensions.Logging;

namespace TellaVio.PrintServer.Libs
{
    public class DataCache
    {
        private readonly ICustomFieldRepository customFieldRepository;
        /// <summary>
        /// Starts a year in the past, so the first GetCustomFields call finds the cache expired and
        /// loads it.
        /// </summary>
        private DateTime lastCustomFieldDraw = DateTime.Now.AddYears(-1);
        /// <summary>
        /// Count 1 and maximum 1: each GetMessageLock must be matched by exactly one
        /// ReleaseMessageLock, and an extra release throws SemaphoreFullException.
        /// </summary>
        private SemaphoreSlim messageLock = new SemaphoreSlim(1, 1);
        private List<CustomField> customFields;

        public List<PrintJobGroup> IncomingPrintJobGroups { get; set; } = new List<PrintJobGroup>();
        public List<PrintJobGroup> OutgoingPrintJobGroups { get; set; } = new List<PrintJobGroup>();
        public string ComputerName { get; set; } = Environment.MachineName;
        public string SoftwareVersion { get; set; } = Assembly.GetEntryAssembly().GetName().Version.ToString();
  
        public DataCache(ICustomFieldRepository customFieldRepository)
        {
            this.customFieldRepository = customFieldRepository;
        }

        public bool ChirpstackConnected { get; set;}

        public async Task GetMessageLock() 
        {
            await messageLock.WaitAsync();
        }

        public async Task<List<CustomField>> GetCustomFields()
        {
            // For example, 10.5 minutes since the last load drops the cached list, so the null
            // check below reloads it and resets the timestamp.
            if ((DateTime.Now - lastCustomFieldDraw).TotalMinutes > 10)
            {
                customFields = null;
            }
            if(customFields == null)
            {
                customFields = await customFieldRepository.GetAll();
                lastCustomFieldDraw = DateTime.Now;
            }

            return customFields;
        }

        public void ReleaseMessageLock()
        {
            messageLock.Release();
        }
}
}
