/*
 * Stores and reads alarm rows, building on the shared generic repository for the standard insert,
 * update and listing calls. Three extra Insert overloads each run an INSERT ... SELECT that copies
 * asset and reader names into the new alarm row when it is created, so the row holds that text
 * itself. GetPopupAlarms lets a caller poll for popup alarms newer than an id it has already seen.
 * DeleteOld removes rows by age, using a day count read from the most recent application settings
 * through the injected settings repository.
 */
using System;
using System.Collections.Generic;
using TellaVio.Entities;
using Dapper;
using System.Data.Common;
using System.Threading.Tasks;
using TellaVio.Entities.Libs;
using System.Linq;
using TellaVio.Entities.Exceptions;
using TellaVio.Repository.Interfaces;
using Microsoft.Extensions.Logging;
using System.Text;
using TellaVio.Repository.Libs.Extensions;

namespace TellaVio.Repository
{
    public class AlarmRepository : RepositoryBase<Alarm>, IAlarmRepository
    {
        /// <summary>
        /// Settings repository used only by DeleteOld, to read the trim day count.
        /// </summary>
        IApplicationSettingRepository appSettingsRepository;
        public AlarmRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository, ISqlFormatter sqlFormatter, ILogger<AlarmRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
        }

        /// <summary>
        /// Column names this repository reports as searchable; the list includes asset and tag text
        /// copied into each alarm row.
        /// </summary>
        public override string[] SearchColumns => new string[] { "rfidtag", "vtagid", "eventtype", "eventdetails", "thresholdtype", "assetname", "assetdescription"};

        public override string TableName => "Alarm";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        /// <summary>
        /// Column names handed to the base class; id and alarmtime are not listed.
        /// </summary>
        public override string[] Columns => new[] { "rfidtag","vtagid", "readername", "readerlocation", "assetname", "assetdescription", "alertingactionname", "eventtype", "thresholdtype", "eventdetails", "antennanumber", "rssi", "popuprequested", "lastmodifiedby", "companyid" };

        public async Task DeleteOld()
        {
            var settings = await this.appSettingsRepository.GetMostRecent();
            var sensorTrimDays = settings.SensorStatTrim;
            // A trim setting of zero turns trimming off, so nothing is deleted.
            if (sensorTrimDays == 0) return;
            // One is taken off the day count before the cutoff is worked out: with a setting of 7
            // the cutoff is 6 days before the current local time, and older alarms are deleted.
            sensorTrimDays--;
            DateTime cutoff = DateTime.Now.AddDays(-1 * sensorTrimDays);
            using (DbConnection conn = this.GetConnection())
            {
                var sql = "DELETE FROM alarm WHERE alarmtime < @cutoff";
                await conn.ExecuteAsync(sql, logger, new { cutoff = cutoff});
            }
        }
        public async Task<List<Alarm>> GetPopupAlarms(long companyId, long afterID)
        {
            using (DbConnection conn = this.GetConnection())
            {
                // The boolean passed to string.Format has no placeholder in the text; the value is
                // bound through @popupRequested instead.
                var sql = string.Format("SELECT * FROM alarm WHERE popuprequested=@popupRequested AND id>@afterID and companyid=@companyId ORDER BY alarmtime DESC", true);
                // Only rows with an id above afterID are returned, so a poller can pass the
                // highest id it has seen; results are ordered newest alarmtime first, not by id.
                return (await conn.QueryAsync<Alarm>(sql, logger, new { afterID = afterID, popupRequested = true, companyId = companyId })).ToList();
            }
        }

        public override async Task<long> Insert(long companyId, Alarm t, string madeBy)
        {
            // The caller's name is stamped on the entity before the base insert writes it.
            t.LastModifiedBy = madeBy;
            return await base.Insert(companyId, t, madeBy);
        }

        public async Task<long?> Insert(TagObservation tagObservation, string eventType, AlertingAction alertingAction)
        {
            using (DbConnection conn = this.GetConnection())
            {
                // One alarm row is inserted for each asset in the company whose rfidtag or vtagid
                // equals the observed tag. If no asset matches, the SELECT yields nothing and no
                // row is written. If two assets share the tag, two rows are written.
                StringBuilder sql = new StringBuilder("insert into alarm (assetname,assetdescription,rfidtag,eventtype,readername,readerlocation,alertingactionname,popuprequested,companyid)");
                // The left join on the observation's reader id keeps the asset row even when no
                // reader matches; readername and readerlocation are then null.
                sql.Append(" select asset.name as assetname, asset.description as assetdescription, @TagID as rfidtag, @eventType as eventtype,")
                    .Append("reader.name as readername, reader.locationname as readerlocation, @alertingActionName as alertingactionname, @popupRequested as popuprequested, @CompanyID as companyId ")
                    .Append("FROM asset left join v_reader as reader on reader.id = @readerId")
                    .Append(" WHERE (asset.rfidtag = @TagID or asset.vtagid = @TagID) and asset.companyid=@CompanyID");
                // GetInsert is given the statement and the id column name, and the scalar result
                // is returned as a nullable id. The company comes from the alerting action, not
                // from the observation.
                var result = await conn.ExecuteScalarAsync<long?>(this.sqlFormatter.GetInsert(sql.ToString(), "id"), logger, new
                {
                    eventType = eventType,
                    TagID = tagObservation.TagID,
                    popupRequested = alertingAction.AdminPopupAlert,
                    alertingActionName = alertingAction.Name,
                    readerId= tagObservation.ReaderID,
                    CompanyId = alertingAction.CompanyID
                });
                return result;
            }
        }
        public async Task<long?> Insert(Reader reader, AlertingAction alertingAction)
        {
            using (DbConnection conn = this.GetConnection())
            {
                // Records a reader disconnect: the event type is a fixed literal, and the reader's
                // name and location are copied from v_reader.
                StringBuilder sql = new StringBuilder("insert into alarm (eventtype,readername,readerlocation,alertingactionname,companyid)");
                sql.Append(" SELECT 'Reader Disconnected' as eventtype,reader.name as readername, ")
                   .Append("reader.locationname as readerlocation, @alertingActionName as alertingactionname, @CompanyID as companyId ")
                   .Append("FROM v_reader as reader WHERE reader.id = @readerId ")
                   .Append("AND reader.companyid=@CompanyID");
                var command = this.sqlFormatter.GetInsert(sql.ToString(), "id");
                var result = await conn.ExecuteScalarAsync<long?>(command, logger, new
                {
                    alertingActionName = alertingAction.Name,
                    readerId = reader.ID,
                    CompanyId = reader.CompanyID
                });
                return result;
            }
        }
        public async Task<long?> Insert(AlarmIndication alarmIndication, AlertingAction alertingAction)
        {
            using (DbConnection conn = this.GetConnection())
            {
                // Only an exact, case-sensitive ThresholdType of "Battery" gives "Low Battery";
                // any other value, including null, gives "Sensor Threshold Exceeded".
                string eventType = alarmIndication.ThresholdType == "Battery" ? "Low Battery" : "Sensor Threshold Exceeded";
                // AlarmText is used when it is set; the message text is the fallback.
                string eventDetails = alarmIndication.AlarmText == null ? alarmIndication.Message : alarmIndication.AlarmText;
                StringBuilder sql = new StringBuilder("insert into alarm (assetname,assetdescription,rfidtag,eventtype,eventdetails,thresholdtype,readername,readerlocation,")
                    .Append("alertingactionname,popuprequested,companyid) ")
                    .Append("select asset.name as assetname, asset.description as assetdescription, @TagID as rfidtag, @eventType as eventtype,@EventDetails,@thresholdType as thresholdType,")
                    .Append("reader.name as readername, reader.locationname as readerlocation, @alertingActionName as alertingactionname, @popupRequested as popuprequested, @CompanyID as companyId ")
                    .Append("FROM asset left join v_reader as reader on reader.id = asset.readerid and reader.companyid=asset.companyid ")
                    .Append("WHERE (asset.rfidtag = @TagID or asset.vtagid = @TagID) and asset.companyid=@CompanyID");
                var result = await conn.ExecuteScalarAsync<long?>(this.sqlFormatter.GetInsert(sql.ToString(), "id"), logger, new
                {
                    eventType = eventType,
                    TagID = alarmIndication.TagID,
                    popupRequested = alertingAction.AdminPopupAlert,
                    alertingActionName = alertingAction.Name,
                    eventDetails = eventDetails,
                    thresholdType = alarmIndication.ThresholdType,
                    CompanyId = alertingAction.CompanyID
                });
                return result;
            }
        }
        public override async Task Update(long? companyId, Alarm t, string madeBy)
        {
            // As with Insert, the modifier name is set on the entity before the base update runs.
            t.LastModifiedBy = madeBy;
            await base.Update(companyId, t, madeBy);
        }
    }
}
