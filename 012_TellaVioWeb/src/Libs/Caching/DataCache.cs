/*
 * Holds the process-wide state shared by the MQTT intake, the workers and the controllers:
 * first-in-first-out queues, short-lived copies of database rows, maps for duplicate and rate
 * checks, and time-stamped feeds. Items go into the queues through the Add methods and come out
 * one at a time through the GetNext methods, which give null when a queue is empty. Row copies are
 * read through GetOrLoad, which returns a cached non-null value or calls the repository and keeps
 * a non-null result for CACHE_SECONDS. Update and delete calls either overwrite an entry or store
 * null with zero lifetime, so the next read goes back to the repository. The alarm acks, the
 * application setting, the custom fields and the custom actions have no expiry and stay until they
 * are changed or reset. The Cache instances and the alarm-ack list are guarded by one shared lock;
 * the concurrent collections rely on their own thread safety.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Plugin;
using TellaVio.Repository.Interfaces;
using TellaVio.Web.Libs.Exceptions;
using TellaVio.Web.Libs.Messages;
using TellaVio.Web.Libs.Mqtt;
using TellaVio.Web.Libs.TagProcessing;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs.Caching
{
    /// <summary>
    /// The in-process IDataCache: queues between the MQTT intake and the workers, and copies of
    /// database rows the workers read on every tag (kept for CACHE_SECONDS, refreshed by the
    /// controllers' Add/Update/Delete calls). One instance serves the whole process.
    /// </summary>
    public class DataCache : IDataCache
    {
        /// <summary>
        /// Lifetime of each non-null row copy stored through GetOrLoad or Store, turned into the
        /// Expiry TimeSpan below.
        /// </summary>
        public const int CACHE_SECONDS = 60;
        /// <summary>
        /// Window used by EmailRecentlySent: a second mail for the same tag inside 5 minutes of the
        /// last recorded send is reported as recent.
        /// </summary>
        public const int EMAIL_SPAM_MINUTES = 5;
        /// <summary>Farthest a fixed ValleVik may be from a position to count as its nearest.</summary>
        public const double NEAREST_FIXED_MAX_DISTANCE = 10;

        private readonly IReaderRepository readerRepository;
        private readonly IAntennaRepository antennaRepository;
        private readonly ILocationRepository locationRepository;
        private readonly IEmployeeRepository employeeRepository;
        private readonly IFixedValleVikRepository fixedValleVikRepository;
        private readonly IAlertingActionRepository alertingActionRepository;
        private readonly IAlarmAckRepository alarmAckRepository;
        private readonly IApplicationSettingRepository applicationSettingRepository;
        private readonly IClientAppRepository clientAppRepository;
        private readonly ISysuserRepository sysuserRepository;
        private readonly ICustomFieldRepository customFieldRepository;
        private readonly IPluginRepository pluginRepository;
        private readonly IFileDataRepository fileDataRepository;
        private readonly TagObservationHandler<TagObservation> tagObservationHandler;
        private readonly TagObservationHandler<SecurityIndication> securityIndicationHandler;
        private readonly ILogger<DataCache> logger;

        /// <summary>
        /// Single lock for every Cache instance, for the swaps of the replaceable cache fields and
        /// for the alarmAcks list. It is never held across an await.
        /// </summary>
        private readonly object sync = new object();
        private readonly Cache<long, Reader> readers = new Cache<long, Reader>();
        private readonly Cache<string, Reader> readersByGateway = new Cache<string, Reader>();
        private readonly Cache<long, List<Antenna>> antennas = new Cache<long, List<Antenna>>();
        /// <summary>
        /// These four fields are not readonly because ResetLocations, UpdateEmployee and
        /// DeleteFixedValleVik swap in empty Cache instances instead of removing single keys.
        /// </summary>
        private Cache<long, Location> locations = new Cache<long, Location>();
        private Cache<string, Employee> employees = new Cache<string, Employee>();
        private Cache<string, FixedValleVik> fixedValleViks = new Cache<string, FixedValleVik>();
        private Cache<long, List<FixedValleVik>> companyFixedValleViks = new Cache<long, List<FixedValleVik>>();
        private readonly Cache<long, AlertingAction> alertingActions = new Cache<long, AlertingAction>();
        private readonly Cache<string, List<Sysuser>> users = new Cache<string, List<Sysuser>>();
        /// <summary>
        /// These three fields stay null until first loaded and have no expiry. A null value means
        /// "load on next read".
        /// </summary>
        private List<AlarmAck> alarmAcks;
        private ApplicationSetting applicationSetting;
        private List<CustomField> customFields;
        /// <summary>
        /// Plug-in actions by plug-in id, guarded by locking the dictionary itself. A null value is
        /// cached as well, so a plug-in that failed to load is not retried until
        /// ReloadCustomActions.
        /// </summary>
        private readonly Dictionary<long, ICustomAction> customActions = new Dictionary<long, ICustomAction>();

        private readonly ConcurrentQueue<TagObservation> tagObservations = new ConcurrentQueue<TagObservation>();
        private readonly ConcurrentQueue<TagMovement> tagMovements = new ConcurrentQueue<TagMovement>();
        private readonly ConcurrentQueue<SensorReading> sensorReadings = new ConcurrentQueue<SensorReading>();
        private readonly ConcurrentQueue<SensorStat> sensorStats = new ConcurrentQueue<SensorStat>();
        private readonly ConcurrentQueue<AlarmIndication> alarmIndications = new ConcurrentQueue<AlarmIndication>();
        private readonly ConcurrentQueue<SecurityIndication> securityIndications = new ConcurrentQueue<SecurityIndication>();
        private readonly ConcurrentQueue<BatchTimeLeftMessage> batchTimeLeftMessages = new ConcurrentQueue<BatchTimeLeftMessage>();
        private readonly ConcurrentQueue<BatchUpdateLocationMessage> batchUpdateLocationMessages = new ConcurrentQueue<BatchUpdateLocationMessage>();
        /// <summary>
        /// One command queue per reader id, created the first time a command is added for that
        /// reader.
        /// </summary>
        private readonly ConcurrentDictionary<long, ConcurrentQueue<QueuedCommand>> queuedCommands = new ConcurrentDictionary<long, ConcurrentQueue<QueuedCommand>>();

        private readonly ConcurrentDictionary<string, ConnectedMqttClientReader> connectedClients = new ConcurrentDictionary<string, ConnectedMqttClientReader>();
        /// <summary>
        /// Used as a set: only the keys matter, and the true values are never read.
        /// </summary>
        private readonly ConcurrentDictionary<TagCompany, bool> blacklist = new ConcurrentDictionary<TagCompany, bool>();
        /// <summary>
        /// Last read time per "tag:reader:antenna" key, written on every TagRecentlySeen call.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTimeOffset> tagsSeen = new ConcurrentDictionary<string, DateTimeOffset>();
        private readonly ConcurrentDictionary<string, string> tagLastReader = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Keyed by the TID of the stored count only, so one count exists per tag across all
        /// companies.
        /// </summary>
        private readonly ConcurrentDictionary<string, TagMovementCount> tagMovementCounts = new ConcurrentDictionary<string, TagMovementCount>();
        private readonly ConcurrentDictionary<string, string> lastValleVikGateway = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Time of the last send recorded per tag id, with a null tag id stored under the empty
        /// string.
        /// </summary>
        private readonly ConcurrentDictionary<string, DateTimeOffset> emailsSent = new ConcurrentDictionary<string, DateTimeOffset>();
        private readonly SequenceHandler sequenceHandler = new SequenceHandler();

        /// <summary>
        /// Each feed keeps every item with the time it was added until RemoveOld... is called with
        /// an age.
        /// </summary>
        private readonly TimedList<TagObservation> globalTagObservations = new TimedList<TagObservation>();
        private readonly TimedList<Alarm> globalAlarms = new TimedList<Alarm>();
        private readonly TimedList<Event> globalEvents = new TimedList<Event>();
        private readonly TimedList<GatewayMessage> globalGatewayMessages = new TimedList<GatewayMessage>();
        private readonly TimedList<SensorReading> globalSensorReadings = new TimedList<SensorReading>();
        private readonly TimedList<TagMovement> globalTagMovements = new TimedList<TagMovement>();

        /// <summary>
        /// Only set and read back here; nothing in this class acts on these values.
        /// </summary>
        private bool licenseLimitsExceeded;
        private string licenseLimitsExceededMessage;
        /// <summary>
        /// 0 means free and 1 means taken. It is changed only through Interlocked so that exactly
        /// one caller can win the lock.
        /// </summary>
        private int chirpstackLocked;

        public DataCache(IReaderRepository readerRepository, IAntennaRepository antennaRepository, ILocationRepository locationRepository,
            IEmployeeRepository employeeRepository, IFixedValleVikRepository fixedValleVikRepository, IAlertingActionRepository alertingActionRepository,
            IAlarmAckRepository alarmAckRepository, IApplicationSettingRepository applicationSettingRepository, IClientAppRepository clientAppRepository,
            ISysuserRepository sysuserRepository, ICustomFieldRepository customFieldRepository, IPluginRepository pluginRepository,
            IFileDataRepository fileDataRepository, TagObservationHandler<TagObservation> tagObservationHandler,
            TagObservationHandler<SecurityIndication> securityIndicationHandler, ILogger<DataCache> logger)
        {
            this.readerRepository = readerRepository;
            this.antennaRepository = antennaRepository;
            this.locationRepository = locationRepository;
            this.employeeRepository = employeeRepository;
            this.fixedValleVikRepository = fixedValleVikRepository;
            this.alertingActionRepository = alertingActionRepository;
            this.alarmAckRepository = alarmAckRepository;
            this.applicationSettingRepository = applicationSettingRepository;
            this.clientAppRepository = clientAppRepository;
            this.sysuserRepository = sysuserRepository;
            this.customFieldRepository = customFieldRepository;
            this.pluginRepository = pluginRepository;
            this.fileDataRepository = fileDataRepository;
            this.tagObservationHandler = tagObservationHandler;
            this.securityIndicationHandler = securityIndicationHandler;
            this.logger = logger;
        }

        /// <summary>
        /// Static so every cache entry shares the same 60-second lifetime.
        /// </summary>
        private static readonly TimeSpan Expiry = TimeSpan.FromSeconds(CACHE_SECONDS);

        /// <summary>The cached value, or the loaded one (then cached when not null).</summary>
        private async Task<TValue> GetOrLoad<TKey, TValue>(Cache<TKey, TValue> cache, TKey key, Func<Task<TValue>> load) where TValue : class
        {
            // Both reads and writes take the lock, because Cache is shared between request threads
            // and worker threads.
            lock (sync)
            {
                var value = cache.Get(key);
                if (value != null)
                {
                    return value;
                }
            }
            // The load runs outside the lock, since C# forbids await inside lock. Two callers that
            // miss at the same time both call the repository, and the later Store overwrites the
            // earlier one.
            var loaded = await load();
            if (loaded != null)
            {
                lock (sync)
                {
                    // A null result is not stored, so a missing row is looked up again on every
                    // call.
                    cache.Store(key, loaded, Expiry);
                }
            }
            return loaded;
        }

        /// <summary>
        /// Storing null with zero lifetime is how entries are invalidated: GetOrLoad then sees null
        /// and reloads.
        /// </summary>
        private void Store<TKey, TValue>(Cache<TKey, TValue> cache, TKey key, TValue value)
        {
            lock (sync)
            {
                cache.Store(key, value, value == null ? TimeSpan.Zero : Expiry);
            }
        }

        /// <summary>
        /// Turns an empty queue into null, which the GetNext methods pass on as "nothing to
        /// process".
        /// </summary>
        private static T Dequeue<T>(ConcurrentQueue<T> queue) where T : class => queue.TryDequeue(out var item) ? item : null;

        #region positions

        public async Task<string> FindNearestFixed(long companyID, double? valleVikX, double? valleVikY, int? valleVikZ)
        {
            // Without both coordinates no distance can be computed, so there is no nearest tag.
            if (!valleVikX.HasValue || !valleVikY.HasValue)
            {
                return null;
            }
            // The company's fixed tags are cached as one list under the company id.
            // UpdateFixedValleVik and DeleteFixedValleVik drop that list.
            var fixedTags = await GetOrLoad(companyFixedValleViks, companyID, () => fixedValleVikRepository.GetAll(companyID));
            // Only fixed tags with both coordinates and the same floor value count; two null Z
            // values compare as equal. Distance is planar Euclidean, for example a position (3,4)
            // and a fixed tag at (0,0) give 5.
            var nearest = fixedTags?
                .Where(f => f.ValleVikX.HasValue && f.ValleVikY.HasValue && f.ValleVikZ == valleVikZ)
                .Select(f => new { f.ValleVikID, Distance = Math.Sqrt(Math.Pow(f.ValleVikX.Value - valleVikX.Value, 2) + Math.Pow(f.ValleVikY.Value - valleVikY.Value, 2)) })
                .OrderBy(f => f.Distance)
                .FirstOrDefault();
            // The closest tag is returned only when it lies within NEAREST_FIXED_MAX_DISTANCE. In
            // the example, 5 ≤ 10 returns its ValleVikID, while a closest tag at distance 12
            // returns null.
            return nearest != null && nearest.Distance <= NEAREST_FIXED_MAX_DISTANCE ? nearest.ValleVikID : null;
        }

        #endregion

        #region queues

        public Task AddQueuedCommand(long readerId, QueuedCommand command)
        {
            // GetOrAdd creates the reader's queue on first use. Commands then leave in the order
            // they were added.
            queuedCommands.GetOrAdd(readerId, _ => new ConcurrentQueue<QueuedCommand>()).Enqueue(command);
            return Task.CompletedTask;
        }

        public Task<QueuedCommand> GetNextQueuedCommand(long readerId)
        {
            // Null both when the reader never had a command and when its queue is empty.
            return Task.FromResult(queuedCommands.TryGetValue(readerId, out var queue) ? Dequeue(queue) : null);
        }

        public Task AddTagObservation(TagObservation tagObservation)
        {
            tagObservations.Enqueue(tagObservation);
            return Task.CompletedTask;
        }

        public Task<TagObservation> GetNextTagObservation() => Task.FromResult(Dequeue(tagObservations));

        public Task<BatchTimeLeftMessage> GetNextBatchTimeLeftMessage() => Task.FromResult(Dequeue(batchTimeLeftMessages));

        public Task<BatchUpdateLocationMessage> GetNextBatchUpdateLocationMessage() => Task.FromResult(Dequeue(batchUpdateLocationMessages));

        public Task<TagMovement> GetNextTagMovement() => Task.FromResult(Dequeue(tagMovements));

        public Task AddTagMovement(TagMovement tagMovement)
        {
            tagMovements.Enqueue(tagMovement);
            return Task.CompletedTask;
        }

        public Task<SensorReading> GetNextSensorReading() => Task.FromResult(Dequeue(sensorReadings));

        public Task AddSensorReading(SensorReading sensorReading)
        {
            sensorReadings.Enqueue(sensorReading);
            return Task.CompletedTask;
        }

        public Task<SensorStat> GetNextSensorStat() => Task.FromResult(Dequeue(sensorStats));

        public Task AddSensorStat(SensorStat sensorStat)
        {
            sensorStats.Enqueue(sensorStat);
            return Task.CompletedTask;
        }

        public Task AddAlarmIndication(AlarmIndication alarmIndication)
        {
            alarmIndications.Enqueue(alarmIndication);
            return Task.CompletedTask;
        }

        public Task<AlarmIndication> GetNextAlarmIndication() => Task.FromResult(Dequeue(alarmIndications));

        public Task<SecurityIndication> GetNextSecurityIndication() => Task.FromResult(Dequeue(securityIndications));

        public Task AddSecurityIndication(SecurityIndication entity)
        {
            securityIndications.Enqueue(entity);
            return Task.CompletedTask;
        }

        /// <summary>Batched reads go to the tag observation handler that the batch worker drains.</summary>
        public Task AddBatchTagObservation(TagObservation tagObservation)
        {
            tagObservationHandler.AddTagRead(tagObservation);
            return Task.CompletedTask;
        }

        public Task AddBatchSecurityIndication(SecurityIndication securityIndication)
        {
            securityIndicationHandler.AddTagRead(securityIndication);
            return Task.CompletedTask;
        }

        #endregion

        #region MQTT clients

        public List<ConnectedMqttClientReader> GetConnectedMqttClients() => connectedClients.Values.ToList();

        /// <summary>
        /// The indexer replaces any client already held under the same ClientId.
        /// </summary>
        public void AddConnectedMqttClientReader(ConnectedMqttClientReader client) => connectedClients[client.ClientId] = client;

        public void RemoveConnectedMqttClientReader(string clientID) => connectedClients.TryRemove(clientID, out _);

        #endregion

        #region tags

        /// <summary>
        /// Each call builds a new TagCompany key, so a match depends on TagCompany's equality over
        /// tag and company.
        /// </summary>
        public Task<bool> TagBlacklisted(string rfidTag, long companyId) =>
            Task.FromResult(blacklist.ContainsKey(new TagCompany { TagID = rfidTag, CompanyID = companyId }));

        public Task AddTagToBlacklist(string rfidTag, long companyId)
        {
            blacklist[new TagCompany { TagID = rfidTag, CompanyID = companyId }] = true;
            return Task.CompletedTask;
        }

        public Task RemoveTagFromBlacklist(string rfidTag, long companyId)
        {
            blacklist.TryRemove(new TagCompany { TagID = rfidTag, CompanyID = companyId }, out _);
            return Task.CompletedTask;
        }

        public Task<bool> ValleVikMessageRecentlySeen(string tagId, int sequenceNumber)
        {
            // Calls into the shared SequenceHandler are serialized by locking on the handler
            // itself.
            lock (sequenceHandler)
            {
                return Task.FromResult(sequenceHandler.RecentlySeen(tagId, sequenceNumber));
            }
        }

        public Task<bool> TagRecentlySeen(string tagId, string readerId, int antennaId, int tagTimeout)
        {
            // A tag is tracked separately for each reader and antenna pair.
            var key = $"{tagId}:{readerId}:{antennaId}";
            var now = DateTimeOffset.Now;
            // With a tagTimeout of 0 or less, a read is never reported as seen. Example with a
            // timeout of 10: reads at second 0, 8 and 16 give false, true (8 < 10) and true (16 -
            // 8 = 8).
            var seen = tagsSeen.TryGetValue(key, out var last) && tagTimeout > 0 && (now - last).TotalSeconds < tagTimeout;
            // The time is updated on every call, even when the read was reported as seen. Reads
            // that keep arriving closer together than the timeout therefore stay "seen" without
            // end.
            tagsSeen[key] = now;
            return Task.FromResult(seen);
        }

        public Task<string> GetTagLastReader(string tagId) => Task.FromResult(tagLastReader.TryGetValue(tagId, out var r) ? r : null);

        public Task SetTagLastReader(string tagId, string readerId)
        {
            tagLastReader[tagId] = readerId;
            return Task.CompletedTask;
        }

        /// <summary>Kept by tag id; the workers do not always fill in the company.</summary>
        public Task<TagMovementCount> GetTagMovementCount(string tagId, long companyId) =>
            Task.FromResult(tagMovementCounts.TryGetValue(tagId, out var tmc) ? tmc : null);

        public Task SetTagMovementCount(TagMovementCount tsc)
        {
            tagMovementCounts[tsc.TID] = tsc;
            return Task.CompletedTask;
        }

        public Task SetLastValleVikGateway(string tagId, string gatewaySerial)
        {
            lastValleVikGateway[tagId] = gatewaySerial;
            return Task.CompletedTask;
        }

        public Task<bool> EmailRecentlySent(string tagId)
        {
            var now = DateTimeOffset.Now;
            // A tag is only recorded when false is returned, so the window counts from the last
            // reported send. Example: calls at minute 0, 3 and 6 give false, true and false (6 - 0
            // ≥ 5).
            if (emailsSent.TryGetValue(tagId ?? "", out var sent) && (now - sent).TotalMinutes < EMAIL_SPAM_MINUTES)
            {
                return Task.FromResult(true);
            }
            // Recording here means the caller that gets false owns the send, and later calls
            // inside the window get true.
            emailsSent[tagId ?? ""] = now;
            return Task.FromResult(false);
        }

        #endregion

        #region users and clients

        /// <summary>
        /// All users of all companies are cached as one list under the empty-string key.
        /// </summary>
        private Task<List<Sysuser>> GetUsers() => GetOrLoad(users, "", () => sysuserRepository.GetAll(null));

        public Task AddUser(Sysuser user, bool publish = false)
        {
            // The user argument is not used. Any change to a user drops the whole list, and the
            // next lookup reloads it.
            Store(users, "", null);
            return Task.CompletedTask;
        }

        public Task RemoveUser(Sysuser user, bool publish = false)
        {
            Store(users, "", null);
            return Task.CompletedTask;
        }

        public Task RemoveUser(long companyID, long id)
        {
            Store(users, "", null);
            return Task.CompletedTask;
        }

        public Task<ClientApp> GetClientAppByClientId(string clientId) => clientAppRepository.GetByClientID(clientId);

        public async Task<Sysuser> UserExistsByUsername(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                return null;
            }
            // Usernames are matched without regard to case and across every company. The first
            // match wins.
            return (await GetUsers())?.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<Sysuser> UserExistsByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }
            return (await GetUsers())?.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region readers and antennas

        public Task AddReader(Reader reader)
        {
            // reader.ID must have a value, or .Value throws. The reader is cached by id and, when
            // it has one, by its PhysicalID.
            Store(readers, reader.ID.Value, reader);
            if (!string.IsNullOrEmpty(reader.PhysicalID))
            {
                Store(readersByGateway, reader.PhysicalID, reader);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// A null gateway id is cached under the empty string, but the repository still receives
        /// the null value.
        /// </summary>
        public Task<Reader> GetReader(string gatewayID) =>
            GetOrLoad(readersByGateway, gatewayID ?? "", () => readerRepository.GetByGatewaySerial(gatewayID));

        /// <summary>
        /// Null is passed as the company, so the lookup is by reader id alone.
        /// </summary>
        public Task<Reader> GetReader(long readerId) => GetOrLoad(readers, readerId, () => readerRepository.Get(null, readerId));

        /// <summary>
        /// With a password, the reader with these credentials; without one, the reader whose gateway
        /// id is the user name and that has no password set.
        /// </summary>
        public async Task<Reader> GetReader(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }
            // Logins with a password go straight to the repository, uncached, so credentials are
            // always checked against stored data.
            if (!string.IsNullOrEmpty(password))
            {
                return await readerRepository.GetByUsernamePassword(username, password);
            }
            // Without a password, the user name is treated as a gateway serial, and the reader is
            // accepted only if it has no password of its own.
            var reader = await GetReader(username);
            return reader != null && string.IsNullOrEmpty(reader.Password) ? reader : null;
        }

        public Task DeleteReader(long id)
        {
            // The reader's PhysicalID is read from the id cache before that entry is cleared. That
            // is how the matching gateway entry is found.
            lock (sync)
            {
                var reader = readers.Get(id);
                readers.Store(id, null, TimeSpan.Zero);
                // The gateway entry is cleared only when the reader was still in the id cache;
                // otherwise that entry keeps its own expiry.
                if (reader?.PhysicalID != null)
                {
                    readersByGateway.Store(reader.PhysicalID, null, TimeSpan.Zero);
                }
            }
            return Task.CompletedTask;
        }

        public async Task UpdateReaderLastSeen(string physicalID)
        {
            // This changes LastSeen on the cached object only and writes nothing back. A reader
            // not in the cache is loaded first.
            var reader = await GetReader(physicalID);
            if (reader != null)
            {
                reader.LastSeen = DateTimeOffset.Now;
            }
        }

        public async Task UpdateReaderLastSeen(long readerID)
        {
            var reader = await GetReader(readerID);
            if (reader != null)
            {
                reader.LastSeen = DateTimeOffset.Now;
            }
        }

        /// <summary>
        /// Drops the reader's cached antenna list, so the next GetAntenna reloads it.
        /// </summary>
        public void ResetAntennas(long readerID) => Store(antennas, readerID, null);

        public async Task<Antenna> GetAntenna(long readerId, int antennaNumber)
        {
            // All antennas of a reader are cached as one list, and the number is picked from it. A
            // missing antenna gives null.
            var list = await GetOrLoad(antennas, readerId, () => antennaRepository.GetByReader(readerId));
            return list?.FirstOrDefault(a => a.Number == antennaNumber);
        }

        #endregion

        #region alerting

        public Task AddAlertingAction(AlertingAction entity)
        {
            Store(alertingActions, entity.ID.Value, entity);
            return Task.CompletedTask;
        }

        public Task<AlertingAction> GetAlertingAction(long id) => GetOrLoad(alertingActions, id, () => alertingActionRepository.Get(null, id));

        public Task DeleteAlertingAction(long id)
        {
            Store(alertingActions, id, null);
            return Task.CompletedTask;
        }

        /// <summary>
        /// An ack of the tag for anything but a sensor threshold or low battery (those are matched by
        /// threshold type in AlertingActionHandler.AlarmAckRejects).
        /// </summary>
        public async Task<bool> AlarmAckFilters(string tagID)
        {
            if (string.IsNullOrEmpty(tagID))
            {
                return false;
            }
            // Event types are compared as exact, case-sensitive strings, and a null or empty tag
            // never matches.
            return (await GetAlarmAcks()).Any(a => a.Tag == tagID && a.EventType != "Sensor Threshold Exceeded" && a.EventType != "Low Battery");
        }

        public async Task AddAlarmAck(AlarmAck entity)
        {
            // Makes sure the list is loaded first. Otherwise the ack would be added to a null
            // list, or lost when the first load replaces it.
            await GetAlarmAcks();
            lock (sync)
            {
                // An ack with the same ID is replaced, not duplicated.
                alarmAcks.RemoveAll(a => a.ID == entity.ID);
                alarmAcks.Add(entity);
            }
        }

        public async Task<List<AlarmAck>> GetAlarmAcks()
        {
            // The null check runs outside the lock so the repository can be awaited. Two first
            // callers may both load the list.
            if (alarmAcks == null)
            {
                var loaded = await alarmAckRepository.GetAll(null);
                lock (sync)
                {
                    // ??= keeps whichever list was stored first, so a second load does not replace
                    // acks added since.
                    alarmAcks ??= loaded;
                }
            }
            lock (sync)
            {
                // A copy is returned, so callers can enumerate it while other threads add or
                // remove acks.
                return alarmAcks.ToList();
            }
        }

        public async Task DeleteAlarmAck(long id)
        {
            await GetAlarmAcks();
            lock (sync)
            {
                alarmAcks.RemoveAll(a => a.ID == id);
            }
        }

        #endregion

        #region licence

        public Task SetLicenseLimitsExceeded(bool bExceeded, string message)
        {
            // Plain fields with no lock: each value is written and read independently.
            licenseLimitsExceeded = bExceeded;
            licenseLimitsExceededMessage = message;
            return Task.CompletedTask;
        }

        public Task<bool> GetLicenseLimitsExceeeded() => Task.FromResult(licenseLimitsExceeded);

        public Task<string> GetLicenseLimitsExceeededMessage() => Task.FromResult(licenseLimitsExceededMessage);

        #endregion

        #region global messages

        /// <summary>
        /// Only items added strictly after lastCheck are returned. Callers pass the time of their
        /// previous check to get new items only.
        /// </summary>
        public Task<List<TagObservation>> GetGlobalTagObservations(DateTimeOffset lastCheck) => Task.FromResult(globalTagObservations.Since(lastCheck));
        public Task AddGlobalTagObservation(TagObservation tagObservation) => globalTagObservations.Add(tagObservation);
        public Task<long> RemoveOldGlobalTagObservations(TimeSpan timespan) => Task.FromResult(globalTagObservations.RemoveOlder(timespan));

        public Task<List<Alarm>> GetGlobalAlarms(DateTimeOffset lastCheck) => Task.FromResult(globalAlarms.Since(lastCheck));
        public Task AddGlobalAlarm(Alarm alarm) => globalAlarms.Add(alarm);
        public Task<long> RemoveOldGlobalAlarms(TimeSpan timespan) => Task.FromResult(globalAlarms.RemoveOlder(timespan));

        public Task<List<Event>> GetGlobalEvents(DateTimeOffset lastCheck) => Task.FromResult(globalEvents.Since(lastCheck));
        public Task AddGlobalEvent(Event entity) => globalEvents.Add(entity);
        public Task<long> RemoveOldGlobalEvents(TimeSpan timespan) => Task.FromResult(globalEvents.RemoveOlder(timespan));

        public Task<List<GatewayMessage>> GetGlobalGatewayMessages(DateTimeOffset lastCheck) => Task.FromResult(globalGatewayMessages.Since(lastCheck));
        public Task AddGlobalGatewayMessage(GatewayMessage message) => globalGatewayMessages.Add(message);
        public Task<long> RemoveOldGlobalGatewayMessages(TimeSpan timespan) => Task.FromResult(globalGatewayMessages.RemoveOlder(timespan));

        public Task<List<SensorReading>> GetGlobalSensorReadings(DateTimeOffset lastCheck) => Task.FromResult(globalSensorReadings.Since(lastCheck));
        public Task AddGlobalSensorReading(SensorReading sensorReading) => globalSensorReadings.Add(sensorReading);
        public Task<long> RemoveOldGlobalSensorReadings(TimeSpan timespan) => Task.FromResult(globalSensorReadings.RemoveOlder(timespan));

        public Task<List<TagMovement>> GetGlobalTagMovements(DateTimeOffset lastChecked) => Task.FromResult(globalTagMovements.Since(lastChecked));
        public Task AddGlobalTagMovement(TagMovement tagMovement) => globalTagMovements.Add(tagMovement);
        public Task<long> RemoveOldGlobalTagMovements(TimeSpan timespan) => Task.FromResult(globalTagMovements.RemoveOlder(timespan));

        #endregion

        #region locations, employees, fixed tags

        public Task ResetLocations(long companyID)
        {
            lock (sync)
            {
                // The whole location cache is replaced, for every company; companyID is not used.
                locations = new Cache<long, Location>();
            }
            return Task.CompletedTask;
        }

        public Task<Location> GetLocation(long id) => GetOrLoad(locations, id, () => locationRepository.Get(null, id));

        /// <summary>The location of the reader's antenna, else the reader's own location.</summary>
        public async Task<Location> GetLocation(Reader reader, int antennaNumber)
        {
            // The antenna's location takes precedence. The reader's own location is used only when
            // that antenna number is not found.
            var antenna = await GetAntenna(reader.ID.Value, antennaNumber);
            if (antenna != null)
            {
                return await GetLocation(antenna.LocationID);
            }
            // A reader with no LocationID and no matching antenna has no location.
            return reader.LocationID.HasValue ? await GetLocation(reader.LocationID.Value) : null;
        }

        public Task UpdateLocation(Location location)
        {
            Store(locations, location.ID.Value, location);
            return Task.CompletedTask;
        }

        public Task DeleteLocation(long id)
        {
            Store(locations, id, null);
            return Task.CompletedTask;
        }

        public Task UpdateEmployee(Employee employee)
        {
            lock (sync)
            {
                // Any employee change drops every cached employee. Entries are keyed by
                // "company:rfid", so single keys are not tracked by employee.
                employees = new Cache<string, Employee>();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deletion needs the same full flush, so it forwards to UpdateEmployee.
        /// </summary>
        public Task DeleteEmployee(long id) => UpdateEmployee(null);

        /// <summary>
        /// Example key: company 7 and tag "A1" are cached under "7:A1".
        /// </summary>
        public Task<Employee> GetEmployeeByRfid(long companyId, string rfidTag) =>
            GetOrLoad(employees, companyId + ":" + rfidTag, () => employeeRepository.GetByRfidTag(companyId, rfidTag));

        public Task<FixedValleVik> GetFixedValleVik(long companyId, string tagId) =>
            GetOrLoad(fixedValleViks, companyId + ":" + tagId, () => fixedValleVikRepository.GetByValleVikID(companyId, tagId));

        public Task DeleteFixedValleVik(long id)
        {
            lock (sync)
            {
                // Both the single-tag cache and the per-company lists are dropped, because the
                // deleted id does not give their keys.
                fixedValleViks = new Cache<string, FixedValleVik>();
                companyFixedValleViks = new Cache<long, List<FixedValleVik>>();
            }
            return Task.CompletedTask;
        }

        public Task UpdateFixedValleVik(FixedValleVik fixedValleVik)
        {
            Store(fixedValleViks, fixedValleVik.CompanyID + ":" + fixedValleVik.ValleVikID, fixedValleVik);
            // The company's list is invalidated so FindNearestFixed reloads it with the changed
            // tag. A null CompanyID uses key 0.
            Store(companyFixedValleViks, fixedValleVik.CompanyID ?? 0, null);
            return Task.CompletedTask;
        }

        public async Task UpdateFixedValleVik(long companyId, string vallevikId)
        {
            // The tag is reloaded from the repository. If it no longer exists, null is stored with
            // zero lifetime, which removes it.
            var fixedValleVik = await fixedValleVikRepository.GetByValleVikID(companyId, vallevikId);
            Store(fixedValleViks, companyId + ":" + vallevikId, fixedValleVik);
            Store(companyFixedValleViks, companyId, null);
        }

        #endregion

        #region application settings

        public async Task<ApplicationSetting> GetApplicationSetting()
        {
            // The setting is cached with no expiry. A null result from the repository is looked up
            // again on every call.
            return applicationSetting ?? await ReloadApplicationSetting();
        }

        public async Task UpdateApplicationSetting()
        {
            await ReloadApplicationSetting();
        }

        private async Task<ApplicationSetting> ReloadApplicationSetting()
        {
            // Null is passed as the company, so the most recent setting is read without a company
            // filter.
            applicationSetting = await applicationSettingRepository.GetMostRecent(null);
            return applicationSetting;
        }

        #endregion

        #region chirpstack lock (one process: taken by one caller at a time)

        /// <summary>
        /// CompareExchange sets the value to 1 only if it was 0, so exactly one caller gets true
        /// until the lock is released.
        /// </summary>
        public Task<bool> LockChirpstack() => Task.FromResult(System.Threading.Interlocked.CompareExchange(ref chirpstackLocked, 1, 0) == 0);

        public Task ReleaseChirpstackLock()
        {
            // The lock is released whatever its state and whoever took it.
            System.Threading.Interlocked.Exchange(ref chirpstackLocked, 0);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The in-process lock has no expiry, so there is nothing to renew.
        /// </summary>
        public Task RenewChirpackLock() => Task.CompletedTask;

        #endregion

        /// <summary>
        /// Machine name plus process id, for example "HOST:1234", which tells apart processes on
        /// the same machine.
        /// </summary>
        public string UniqueInstanceName { get; } = Environment.MachineName + ":" + Environment.ProcessId;

        #region plug-ins and custom fields

        /// <summary>
        /// The first ICustomAction type of the plug-in's assembly (the plug-in's file, Base64), made
        /// once and kept until ReloadCustomActions.
        /// </summary>
        public async Task<ICustomAction> GetCustomAction(long id)
        {
            // The lock covers only the dictionary lookups. Loading happens outside it, so two
            // callers may load the same plug-in at once, and the later result replaces the earlier
            // one.
            lock (customActions)
            {
                if (customActions.TryGetValue(id, out var cached))
                {
                    return cached;
                }
            }
            ICustomAction action = null;
            var plugin = await pluginRepository.Get(null, id);
            if (plugin?.FileDataID != null)
            {
                try
                {
                    var data = await fileDataRepository.Get(null, plugin.FileDataID.Value);
                    // The file may be a data URL. Everything up to and including "base64," is
                    // skipped; otherwise the whole text is decoded as Base64.
                    var comma = data?.IndexOf("base64,") ?? -1;
                    // comma + 7 steps past the 7 characters of "base64,".
                    var assembly = Assembly.Load(Convert.FromBase64String(comma >= 0 ? data.Substring(comma + 7) : data));
                    // The first concrete class that implements ICustomAction is used. It needs a
                    // public parameterless constructor for Activator.CreateInstance.
                    var type = assembly.GetTypes().FirstOrDefault(t => typeof(ICustomAction).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
                    action = type == null ? null : (ICustomAction)Activator.CreateInstance(type);
                }
                catch (Exception ex)
                {
                    // Any failure in fetching, decoding, loading or creating is logged, and the
                    // plug-in is cached as null.
                    logger.LogError("DataCache.GetCustomAction {0}: {1}", id, ex.FullMessage());
                }
            }
            lock (customActions)
            {
                // A null action is cached too, so a missing or broken plug-in is not fetched again
                // until ReloadCustomActions.
                customActions[id] = action;
            }
            return action;
        }

        public Task ReloadCustomActions(bool publish = false)
        {
            lock (customActions)
            {
                // Clearing forces every plug-in to be loaded again on its next GetCustomAction.
                customActions.Clear();
            }
            return Task.CompletedTask;
        }

        public async Task<List<CustomField>> GetCustomFields()
        {
            // The fields are loaded once and kept until ResetCustomFields sets the field back to
            // null.
            return customFields ??= await customFieldRepository.GetAll();
        }

        public Task ResetCustomFields()
        {
            customFields = null;
            return Task.CompletedTask;
        }

        #endregion

        /// <summary>Items with the time they were added, for the "global" message feeds.</summary>
        private class TimedList<T>
        {
            /// <summary>
            /// Entries stay in the order they were added, each stamped with DateTimeOffset.Now. The
            /// list itself serves as the lock.
            /// </summary>
            private readonly List<KeyValuePair<DateTimeOffset, T>> items = new List<KeyValuePair<DateTimeOffset, T>>();

            public Task Add(T item)
            {
                lock (items)
                {
                    items.Add(new KeyValuePair<DateTimeOffset, T>(DateTimeOffset.Now, item));
                }
                return Task.CompletedTask;
            }

            public List<T> Since(DateTimeOffset lastCheck)
            {
                lock (items)
                {
                    // The comparison is strict, so an item stamped exactly at lastCheck is not
                    // returned.
                    return items.Where(i => i.Key > lastCheck).Select(i => i.Value).ToList();
                }
            }

            public long RemoveOlder(TimeSpan timespan)
            {
                var cutoff = DateTimeOffset.Now - timespan;
                lock (items)
                {
                    // Removes entries older than now minus timespan and returns how many were
                    // removed. With a timespan of 10 minutes, an item stamped 11 minutes ago is
                    // dropped.
                    return items.RemoveAll(i => i.Key < cutoff);
                }
            }
        }
    }
}
