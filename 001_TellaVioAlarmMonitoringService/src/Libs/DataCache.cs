using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TellaVio.Client.Interface;
using TellaVio.Devices.Interfaces;
using TellaVio.Devices.Libs;
using TellaVio.Entities;

namespace TellaVio.AlarmMonitoringService.Libs
{
    /// <summary>
    /// What the service works from: the readers the web server assigns to this machine, their
    /// drivers from DeviceFactory, each driver's connection status, the custom fields and the
    /// application setting. Load refreshes it; the lists are replaced whole, never changed in place.
    /// </summary>
    public class DataCache
    {
        private readonly IReaderRepository readerRepository;
        private readonly ICustomFieldRepository customFieldRepository;
        private readonly IApplicationSettingRepository applicationSettingRepository;
        private readonly ILogger<DataCache> logger;
        private readonly Dictionary<IReader, bool> connectionStatus = new Dictionary<IReader, bool>();

        public DataCache(IReaderRepository readerRepository, ICustomFieldRepository customFieldRepository,
            IApplicationSettingRepository applicationSettingRepository, ILogger<DataCache> logger)
        {
            this.readerRepository = readerRepository;
            this.customFieldRepository = customFieldRepository;
            this.applicationSettingRepository = applicationSettingRepository;
            this.logger = logger;
        }

        public List<Reader> Readers { get; private set; } = new List<Reader>();
        public List<IReader> IReaders { get; private set; } = new List<IReader>();
        public List<IGateway> IGateways => IReaders.OfType<IGateway>().ToList();
        public Dictionary<IReader, Reader> ReaderByIReader { get; private set; } = new Dictionary<IReader, Reader>();
        public List<CustomField> CustomFields { get; private set; } = new List<CustomField>();
        public ApplicationSetting ApplicationSetting { get; private set; } = new ApplicationSetting();
        public bool isInitialized { get; private set; }
        public int TagSpeedup { get; set; }

        /// <summary>
        /// Reloads the readers of this machine (Environment.MachineName) and the settings. A new
        /// reader, or one changed since the last load, gets a new driver; the drivers of changed
        /// and removed readers are returned for the caller to disconnect.
        /// </summary>
        public async Task<List<IReader>> Load()
        {
            var readers = await readerRepository.GetAllByService(Environment.MachineName) ?? new List<Reader>();
            CustomFields = await customFieldRepository.GetAll() ?? new List<CustomField>();
            ApplicationSetting = (await applicationSettingRepository.GetAll())?.FirstOrDefault() ?? ApplicationSetting;

            var old = ReaderByIReader;
            var kept = new Dictionary<IReader, Reader>();
            foreach (var reader in readers)
            {
                var same = old.FirstOrDefault(p => p.Value.ID == reader.ID && p.Value.LastModified == reader.LastModified).Key;
                if (same != null)
                {
                    kept[same] = reader;
                    continue;
                }
                try
                {
                    kept[DeviceFactory.CreateReader(reader)] = reader;
                }
                catch (Exception e)
                {
                    logger.LogError("Cannot create a driver for reader {0} ({1}): {2}", reader.Name, reader.ReaderModel, e.Message);
                }
            }
            var removed = old.Keys.Where(r => !kept.ContainsKey(r)).ToList();
            lock (connectionStatus)
            {
                removed.ForEach(r => connectionStatus.Remove(r));
            }

            ReaderByIReader = kept;
            IReaders = kept.Keys.ToList();
            Readers = kept.Values.ToList();
            isInitialized = true;
            return removed;
        }

        public IReader GetIGatewayByID(long id)
        {
            return IReaders.FirstOrDefault(r => r is IGateway && r.ID == id);
        }

        /// <summary>"Up" once the driver has reported a successful connection, else "Down".</summary>
        public string GetConnectionStatus(IReader reader)
        {
            lock (connectionStatus)
            {
                return reader != null && connectionStatus.TryGetValue(reader, out bool up) && up ? "Up" : "Down";
            }
        }

        /// <summary>Records the status and returns whether it changed.</summary>
        public bool SetConnectionStatus(IReader reader, bool up)
        {
            lock (connectionStatus)
            {
                bool changed = !connectionStatus.TryGetValue(reader, out bool was) || was != up;
                connectionStatus[reader] = up;
                return changed;
            }
        }
    }
}
