using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Plugin;
using TellaVio.Web.Libs.Messages;
using TellaVio.Web.Libs.Mqtt;
using TellaVio.Web.Libs.TagProcessing;

namespace TellaVio.Web.Libs.Caching
{
    /// <summary>
    /// This interacts with either the in process memory cache or the remote distributed cache
    /// </summary>
    public interface IDataCache
    {
        /// <summary>
        /// Very fast algorithm (sub 1ms) to find nearest fixed ValleVik to supplied location.
        /// </summary>
        /// <param name="companyID">Company being used</param>
        /// <param name="valleVikX">ValleVik X coordinate</param>
        /// <param name="valleVikY">ValleVik Y coordinate</param>
        /// <param name="valleVikZ">ValleVik Z coordinate</param>
        /// <returns>Result tag id if one is close enough, otherwise null</returns>
        Task<string> FindNearestFixed(
            long companyID, 
            double? valleVikX, 
            double? valleVikY, 
            int? valleVikZ);

        /// <summary>
        /// Set a command for a specific reader
        /// </summary>
        /// <param name="readerId">Reader for command</param>
        /// <param name="command">Command to set</param>
        /// <returns>Async task</returns>
        Task AddQueuedCommand(long readerId, QueuedCommand command);

        /// <summary>
        /// Get next command for specific reader
        /// </summary>
        /// <param name="readerId">Reader for command</param>
        /// <returns>Next command from queue</returns>
        Task<QueuedCommand> GetNextQueuedCommand(long readerId);

        /// <summary>
        /// Get a list of all readers that are currently connected to the MQTT service
        /// </summary>
        /// <returns>Currently connected readers</returns>
        List<ConnectedMqttClientReader> GetConnectedMqttClients();

        /// <summary>
        /// Add a reader to the connected MQTT client collection
        /// </summary>
        /// <param name="client">Reader that has connected</param>
        void AddConnectedMqttClientReader(ConnectedMqttClientReader client);

        /// <summary>
        /// Remove a reader from the connected MQTT client collection
        /// </summary>
        /// <param name="clientID">Client ID to remove</param>
        void RemoveConnectedMqttClientReader(string clientID);

        /// <summary>
        /// Is the supplied RFID tag blacklisted
        /// </summary>
        /// <param name="rfidTag">Tag to check</param>
        /// <param name="companyId">Company being used</param>
        /// <returns>True if blacklisted, otherwise false</returns>
        Task<bool> TagBlacklisted(string rfidTag, long companyId);

        /// <summary>
        /// Add a tag to the blacklist
        /// </summary>
        /// <param name="rfidTag">RFID Tag to add</param>
        /// <param name="companyId">Company being used</param>
        Task AddTagToBlacklist(string rfidTag, long companyId);

        /// <summary>
        /// Remove a tag from the blacklist
        /// </summary>
        /// <param name="rfidTag">Tag to remove</param>
        /// <param name="companyId">Company being used</param>
        Task RemoveTagFromBlacklist(string rfidTag, long companyId);

        /// <summary>
        /// Add a tag observation to the observation queue
        /// </summary>
        /// <param name="tagObservation">Tag observation to add</param>
        Task AddTagObservation(TagObservation tagObservation);

        /// <summary>
        /// Get next tag observation to process
        /// </summary>
        Task<TagObservation> GetNextTagObservation();

        /// <summary>
        /// Get the next batch time left message to process
        /// </summary>
        Task<BatchTimeLeftMessage> GetNextBatchTimeLeftMessage();

        /// <summary>
        /// Get the next batch update location message to process
        /// </summary>
        Task<BatchUpdateLocationMessage> GetNextBatchUpdateLocationMessage();

        /// <summary>
        /// Return true if this message has been recently seen
        /// </summary>
        /// <param name="tagId">Tag ID</param>
        /// <param name="sequenceNumber">Sequence number for this packet</param>
        /// <returns>True if seen, otherwise false</returns>
        Task<bool> ValleVikMessageRecentlySeen(string tagId, int sequenceNumber);

        /// <summary>
        /// Return true if this tag has been recently seen
        /// </summary>
        /// <param name="tagId">RFID Tag</param>
        /// <param name="readerId">Reader we received this packet from</param>
        /// <param name="antennaId">Antenna Id</param>
        /// <param name="tagTimeout">Tag timeout in seconds for comparison, 0 to always return false (no timing)</param>
        /// <returns>True if tag seen within the tag timeout, otherwise false</returns>
        Task<bool> TagRecentlySeen(string tagId, string readerId, int antennaId, int tagTimeout);

        /// <summary>
        /// Return last reader a specific tag was seen by
        /// </summary>
        /// <param name="tagId">Tag</param>
        /// <returns>Last reader a tag was seen by</returns>
        Task<string> GetTagLastReader(string tagId);

        /// <summary>
        /// Save last reader a specific tag was seen by
        /// </summary>
        /// <param name="tagId">Tag</param>
        /// <param name="readerId">Last reader the tag was seen by</param>
        /// <returns>Async Task</returns>
        Task SetTagLastReader(string tagId, string readerId);

        /// <summary>
        /// Get the tag movement count object
        /// </summary>
        /// <param name="tagId">Tag ID</param>
        /// <param name="companyId">Company ID</param>
        Task<TagMovementCount> GetTagMovementCount(string tagId, long companyId);

        /// <summary>
        /// Save the tag movement count object
        /// </summary>
        /// <param name="tsc">Tag movement count object</param>
        Task SetTagMovementCount(TagMovementCount tsc);

        /// <summary>
        /// Get next item from the tag movement queue
        /// </summary>
        /// <returns>Next tag movement entity</returns>
        Task<TagMovement> GetNextTagMovement();

        /// <summary>
        /// Add a tag movement item to the movement queue
        /// </summary>
        /// <param name="tagMovement">tag movement entity to add</param>
        /// <returns>Async Task</returns>
        Task AddTagMovement(TagMovement tagMovement);

        /// <summary>
        /// Get next item from the tag sensor reading queue
        /// </summary>
        /// <returns>Next sensor reading entity</returns>
        Task<SensorReading> GetNextSensorReading();

        /// <summary>
        /// Add a sensor reading to the sensor reading queue
        /// </summary>
        /// <param name="sensorReading">Sensor reading entity to add</param>
        /// <returns>Async Task</returns>
        Task AddSensorReading(SensorReading sensorReading);

        /// <summary>
        /// Get next item from the tag sensor stat queue
        /// </summary>
        /// <returns>Next sensor stat entity</returns>
        Task<SensorStat> GetNextSensorStat();

        /// <summary>
        /// Add a sensor stat to the sensor stat queue
        /// </summary>
        /// <param name="sensorStat">Sensor stat entity to add</param>
        /// <returns>Async Task</returns>
        Task AddSensorStat(SensorStat sensorStat);

        /// <summary>
        /// Add a alarm indication to the alarm queue
        /// </summary>
        /// <param name="alarmIndication">Alarm to add</param>
        /// <returns>Async Task</returns>
        Task AddAlarmIndication(AlarmIndication alarmIndication);

        /// <summary>
        /// Remove next item from the tag alarm queue
        /// </summary>
        /// <returns>Next alarm entity</returns>
        Task<AlarmIndication> GetNextAlarmIndication();

        /// <summary>
        /// Get the next security indication in the security queue
        /// </summary>
        /// <returns>Security indication</returns>
        Task<SecurityIndication> GetNextSecurityIndication();

        /// <summary>
        /// Add a security indication to the security queue
        /// </summary>
        /// <param name="entity">Security indication to add</param>
        /// <returns>Async Task</returns>
        Task AddSecurityIndication(SecurityIndication entity);

        /// <summary>
        /// Add a user to the user Cache
        /// </summary>
        /// <param name="user">User to add</param>
        /// <param name="publish">True if a redis publish message will be sent, otherwise false</param>
        /// <returns>Async Task</returns>
        Task AddUser(Sysuser user, bool publish = false);

        /// <summary>
        /// Remove a user from the user cache
        /// </summary>
        /// <param name="user">User to remove</param>
        /// <param name="publish">True if a redis publish message will be sent, otherwise false</param>
        /// <returns>Async Task</returns>
        Task RemoveUser(Sysuser user, bool publish = false);

        /// <summary>
        /// Remove user by id
        /// </summary>
        /// <param name="companyID">Company ID if available, otherwise 0</param>
        /// <param name="id">User ID to remove</param>
        Task RemoveUser(long companyID, long id);

        /// <summary>
        /// Get client by client id
        /// </summary>
        /// <param name="clientId">Client ID to retrieve</param>
        /// <returns>Client app if one is found, otherwise null</returns>
        Task<ClientApp> GetClientAppByClientId(string clientId);

        /// <summary>
        /// Determine if a specific username exists in the cache
        /// </summary>
        /// <param name="username">Name of user to check</param>
        /// <returns>User entity if one is found, otherwise null</returns>
        Task<Sysuser> UserExistsByUsername(string username);

        /// <summary>
        /// Determine if a specific email exists in the cache
        /// </summary>
        /// <param name="email">Email to check</param>
        /// <returns>User entity if one is found, otherwise null</returns>
        Task<Sysuser> UserExistsByEmail(string email);

        /// <summary>
        /// Add a reader to the cache
        /// </summary>
        /// <param name="reader">Reader to add</param>
        /// <returns>Async Task</returns>
        Task AddReader(Reader reader);

        /// <summary>
        /// Get a reader by gateway (hardware) id
        /// </summary>
        /// <param name="gatewayID">Physical ID of reader</param>
        /// <returns>Reader if one is found, otherwise null</returns>
        Task<Reader> GetReader(string gatewayID);

        /// <summary>
        /// Get a reader by id
        /// </summary>
        /// <param name="readerId">Reader ID</param>
        /// <returns>Reader if one is found, otherwise null</returns>
        Task<Reader> GetReader(long readerId);

        /// <summary>
        /// Get a reader by username and password
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <returns>Reader if no password specified and username matches gateway id</returns>
        Task<Reader> GetReader(string username, string password);

        /// <summary>
        /// Delete a reader by id
        /// </summary>
        /// <param name="id">ID to delete</param>
        /// <returns>Async Task</returns>
        Task DeleteReader(long id);

        /// <summary>
        /// Update a readers last seen object
        /// </summary>
        /// <param name="physicalID">Reader physical (hardware) id</param>
        Task UpdateReaderLastSeen(string physicalID);

        /// <summary>
        /// Update a readers last seen object
        /// </summary>
        /// <param name="readerID">Reader database id</param>
        Task UpdateReaderLastSeen(long readerID);

        /// <summary>
        /// Reset all antenna timestamp to empty
        /// </summary>
        /// <param name="readerID">Reader containing antennas to reset</param>
        void ResetAntennas(
            long readerID);

        /// <summary>
        /// Get antenna in cache
        /// </summary>
        /// <param name="readerId">Reader to query</param>
        /// <param name="antennaNumber">Antenna to query</param>
        /// <returns>Antenna if one is found, otherwise null</returns>
        Task<Antenna> GetAntenna(long readerId, int antennaNumber);

        /// <summary>
        /// Add a alerting action to the cache
        /// </summary>
        /// <param name="entity">Alerting action to add</param>
        /// <returns>Async Task</returns>
        Task AddAlertingAction(AlertingAction entity);

        /// <summary>
        /// Get an alerting action by id
        /// </summary>
        /// <param name="id">Alerting action to retrieve</param>
        /// <returns>Alerting action if one matches id, otherwise null</returns>
        Task<AlertingAction> GetAlertingAction(long id);

        /// <summary>
        /// Delete an alerting action by id
        /// </summary>
        /// <param name="id">Alerting action id to delete</param>
        /// <returns>Async Task</returns>
        Task DeleteAlertingAction(long id);

        /// <summary>
        /// Return true if this tag matches any ack filters - meaning no alarm is to be sent. 
        /// When false is returned, alarm processing continues.
        /// </summary>
        /// <param name="tagID">Tag ID</param>
        /// <returns>True if acknowledged, otherwise false</returns>
        Task<bool> AlarmAckFilters(
            string tagID);

        /// <summary>
        /// Add an alarm ack to the cache
        /// </summary>
        /// <param name="entity">Alarm ack to add</param>
        /// <returns>Async Task</returns>
        Task AddAlarmAck(AlarmAck entity);

        /// <summary>
        /// Get alarm acknowledgments cached
        /// </summary>
        /// <returns>List of alarm acks cached</returns>
        Task<List<AlarmAck>> GetAlarmAcks();

        /// <summary>
        /// Delete an alarm ack by id
        /// </summary>
        /// <param name="id">ID to delete</param>
        /// <returns>Async Task</returns>
        Task DeleteAlarmAck(long id);

        /// <summary>
        /// Set license limits exceeded
        /// </summary>
        /// <param name="bExceeded">True if exceeded, otherwise false</param>
        /// <param name="message">Message to show to user</param>
        /// <returns>Async Task</returns>
        Task SetLicenseLimitsExceeded(bool bExceeded, string message);

        /// <summary>
        /// Determine if license file has been exceeded
        /// </summary>
        /// <returns>True if exceed, otherwise false</returns>
        Task<bool> GetLicenseLimitsExceeeded();

        /// <summary>
        /// Get message for display
        /// </summary>
        /// <returns>Message to display</returns>
        Task<string> GetLicenseLimitsExceeededMessage();

        /// <summary>
        /// Add a tag observation to a batch processing queue
        /// </summary>
        /// <param name="tagObservation">Tag observation</param>
        /// <returns>Async Task</returns>
        Task AddBatchTagObservation(TagObservation tagObservation);

        /// <summary>
        /// Add a security indication to a batch processing queue
        /// </summary>
        /// <param name="securityIndication">Security Indication to add</param>
        /// <returns>Async Task</returns>
        Task AddBatchSecurityIndication(SecurityIndication securityIndication);

        /// <summary>
        /// Get a list of tag observations since a specific timestamp
        /// </summary>
        /// <param name="lastCheck">Get objects since this time</param>
        /// <returns>List of tag observations if found, otherwise empty</returns>
        Task<List<TagObservation>> GetGlobalTagObservations(
            DateTimeOffset lastCheck);

        /// <summary>
        /// Add a tag observation
        /// </summary>
        /// <param name="tagObservation">Tag observation</param>
        Task AddGlobalTagObservation(TagObservation tagObservation);

        /// <summary>
        /// Remove old global tag observation since the supplied time span
        /// </summary>
        /// <param name="timespan">All object before this timespan should be removed</param>
        /// <returns>Number of observations removed</returns>
        Task<long> RemoveOldGlobalTagObservations(TimeSpan timespan);


        /// <summary>
        /// Get a list of alarms since the last timestamp
        /// </summary>
        /// <param name="lastCheck">Check for alarms since this time</param>
        /// <returns>List of alarms since time</returns>
        Task<List<Alarm>> GetGlobalAlarms(
            DateTimeOffset lastCheck);

        /// <summary>
        /// Add a global alarm
        /// </summary>
        /// <param name="alarm">Alarm to add</param>
        /// <returns>Async task</returns>
        Task AddGlobalAlarm(Alarm alarm);

        /// <summary>
        /// Remove old alarms since timespan
        /// </summary>
        /// <param name="timespan">Remove objects after timespan from today</param>
        /// <returns>Number of removed objects</returns>
        Task<long> RemoveOldGlobalAlarms(TimeSpan timespan);

        /// <summary>
        /// Get a list of events since a specific time
        /// </summary>
        /// <param name="lastCheck">Get objects since this time</param>
        /// <returns>List of objects</returns>
        Task<List<Event>> GetGlobalEvents(
            DateTimeOffset lastCheck);

        /// <summary>
        /// Add a global event
        /// </summary>
        /// <param name="entity">Event to add</param>
        /// <returns>Async task</returns>
        Task AddGlobalEvent(Event entity);

        /// <summary>
        /// Remove old events since timespan
        /// </summary>
        /// <param name="timespan">Remove objects after timespan from today</param>
        /// <returns>Number of removed objects</returns>
        Task<long> RemoveOldGlobalEvents(TimeSpan timespan);

        /// <summary>
        /// Get a list of global gateway messages since a specific time
        /// </summary>
        /// <param name="lastCheck">Get objects since this time</param>
        /// <returns>Global gateway messages</returns>
        Task<List<GatewayMessage>> GetGlobalGatewayMessages(
            DateTimeOffset lastCheck);

        /// <summary>
        /// Add a global gateway message
        /// </summary>
        /// <param name="message">Gateway message to add</param>
        /// <returns>Async task</returns>
        Task AddGlobalGatewayMessage(GatewayMessage message);

        /// <summary>
        /// Remove old gateway messages since timespan
        /// </summary>
        /// <param name="timespan">Remove objects after timespan from today</param>
        /// <returns>Number of removed objects</returns>
        Task<long> RemoveOldGlobalGatewayMessages(TimeSpan timespan);

        /// <summary>
        /// Get global sensor readings since a supplied data
        /// </summary>
        /// <returns>List of global sensor readings</returns>
        Task<List<SensorReading>> GetGlobalSensorReadings(
            DateTimeOffset lastCheck);

        /// <summary>
        /// Add a global sensor reading
        /// </summary>
        /// <param name="sensorReading">Sensor reading</param>
        /// <returns>Async task</returns>
        Task AddGlobalSensorReading(SensorReading sensorReading);

        /// <summary>
        /// Remove old sensor readings since timespan
        /// </summary>
        /// <param name="timespan">Remove objects after timespan from today</param>
        /// <returns>Number of removed objects</returns>
        Task<long> RemoveOldGlobalSensorReadings(
            TimeSpan timespan);


        /// <summary>
        /// Get a list of tag movements since a supplied date
        /// </summary>
        /// <param name="lastChecked">Get movements since this date</param>
        /// <returns>List of global tag movements</returns>
        Task<List<TagMovement>> GetGlobalTagMovements(DateTimeOffset lastChecked);

        /// <summary>
        /// Add a tag movement to the cache
        /// </summary>
        /// <param name="tagMovement">Tag movement to add</param>
        /// <returns>Async task</returns>
        Task AddGlobalTagMovement(TagMovement tagMovement);

        /// <summary>
        /// Remove old tag movements since timespan
        /// </summary>
        /// <param name="timespan">Remove objects after timespan from today</param>
        /// <returns>Number of removed objects</returns>
        Task<long> RemoveOldGlobalTagMovements(
            TimeSpan timespan);

        /// <summary>
        /// Clear the location cache for a client
        /// </summary>
        /// <param name="companyID">Company ID</param>
        Task ResetLocations(long companyID);

        /// <summary>
        /// Get a location by id
        /// </summary>
        /// <param name="id">Location ID to get</param>
        /// <returns>Location if one is found, otherwise null</returns>
        Task<Location> GetLocation(long id);

        /// <summary>
        /// Get a location by reader and antenna number
        /// </summary>
        /// <param name="reader">Reader to retrieve from</param>
        /// <param name="antennaNumber">Antenna number</param>
        /// <returns>Location if on is found, otherwise null</returns>
        Task<Location> GetLocation(
            Reader reader, 
            int antennaNumber);
        
        /// <summary>
        /// Update a specific location
        /// </summary>
        /// <param name="location">Location to update</param>
        /// <returns>Async task</returns>
        Task UpdateLocation(Location location);

        /// <summary>
        /// Delete a location by id
        /// </summary>
        /// <param name="id">ID to delete</param>
        /// <returns>Async Task</returns>
        Task DeleteLocation(long id);

        /// <summary>
        /// Update a employee
        /// </summary>
        /// <param name="employee">Employee to update</param>
        /// <returns>Async task</returns>
        Task UpdateEmployee(Employee employee);

        /// <summary>
        /// Delete an employee by id
        /// </summary>
        /// <param name="id">Employee ID to delete</param>
        /// <returns>Async task</returns>
        Task DeleteEmployee(long id);

        /// <summary>
        /// Get an employee by ty RFID Tag
        /// </summary>
        /// <param name="companyId">Company Id being used</param>
        /// <param name="rfidTag">RFID Tag to search for</param>
        /// <returns>Employee if one is found, otherwise null</returns>
        Task<Employee> GetEmployeeByRfid(long companyId, string rfidTag);

        /// <summary>
        /// Get a fixed valleVik by ValleVik ID
        /// </summary>
        /// <param name="companyId">Company ID being used</param>
        /// <param name="tagId">Tag to search for</param>
        /// <returns>ValleVik if one is found, otherwise null</returns>
        Task<FixedValleVik> GetFixedValleVik(long companyId, string tagId);

        /// <summary>
        /// Delete a specific fixed vallevik by id
        /// </summary>
        /// <param name="id">ID to delete</param>
        /// <returns>Async Task</returns>
        Task DeleteFixedValleVik(long id);

        /// <summary>
        /// Set last vallevik gateway
        /// </summary>
        /// <param name="tagId">Tag ID to update</param>
        /// <param name="gatewaySerial">Gateway serial to set</param>
        Task SetLastValleVikGateway(string tagId, string gatewaySerial);

        /// <summary>
        /// Get the application setting object
        /// </summary>
        /// <returns>Application setting object</returns>
        Task<ApplicationSetting> GetApplicationSetting();

        /// <summary>
        /// Update the application setting object
        /// </summary>
        /// <returns>Async task</returns>
        Task UpdateApplicationSetting();

        /// <summary>
        /// Update fixed valleVik by entity
        /// </summary>
        /// <param name="fixedValleVik">ValleVik to update</param>
        /// <returns>Async task</returns>
        Task UpdateFixedValleVik(FixedValleVik fixedValleVik);

        /// <summary>
        /// Update fixed ValleVik by company id and ValleVik ID
        /// </summary>
        /// <param name="companyId">Company to update</param>
        /// <param name="vallevikId">ValleVik to update</param>
        /// <returns>Async task</returns>
        Task UpdateFixedValleVik(
            long companyId, 
            string vallevikId);

        /// <summary>
        /// Lock chirpstack (distributed only, used during initialization)
        /// </summary>
        /// <returns>Async Task</returns>
        Task<bool> LockChirpstack();

        /// <summary>
        /// Release the lock
        /// </summary>
        /// <returns>Async Task</returns>
        Task ReleaseChirpstackLock();

        /// <summary>
        /// Renew the chirpstack lock
        /// </summary>
        Task RenewChirpackLock();

        /// <summary>
        /// Unique instance name to distinguish between multiple instances using a single Redis repository
        /// </summary>
        string UniqueInstanceName { get; }

        /// <summary>
        /// Get a custom action by ID
        /// </summary>
        /// <param name="id">Custom action ID</param>
        /// <returns>Custom action if found, otherwise null</returns>
        Task<ICustomAction> GetCustomAction(long id);

        /// <summary>
        /// Reload custom actions in cache
        /// </summary>
        /// <param name="publish">True to publish a redis message to update other instances</param>
        /// <returns>Async task</returns>
        Task ReloadCustomActions(bool publish = false);

        /// <summary>
        /// Check the Alarm Email Spam Protection for a tag
        /// </summary>
        /// <param name="tagId">Tag ID to check</param>
        /// <returns>True if tag has been recently sent (within cache timespan)</returns>
        Task<bool> EmailRecentlySent(
            string tagId);

        /// <summary>
        /// Get custom fields
        /// </summary>
        /// <returns>Custom fields</returns>
        Task<List<CustomField>> GetCustomFields();

        /// <summary>
        /// Reset custom fields
        /// </summary>
        /// <returns>Async Task</returns>
        Task ResetCustomFields();
    
    }
}
