/*
 * Writes and trims the event log. Three Insert overloads turn alarm, movement and observation
 * messages into event rows using an INSERT ... SELECT over the asset table left-joined to
 * v_reader. This means asset and reader details are copied from the database rather than taken
 * from the message. SqlFormatter.GetInsert wraps each statement with the id column, and the scalar
 * it yields is read back as a nullable long. Unknown tags are recorded by InsertTagNotProvisioned
 * with a plain VALUES insert, and DeleteOld removes events older than the retention set in
 * application settings.
 */
using System;
using System.Text;
using TellaVio.Entities;
using System.Threading.Tasks;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using TellaVio.Repository.Interfaces;
using Dapper;
using TellaVio.Entities.Libs;
using TellaVio.Entities.Libs.Extensions;
using Microsoft.Extensions.Logging;

namespace TellaVio.Repository {
    public class EventRepository : RepositoryBase<Event>, IEventRepository, IRepository<Event> {
        /// <summary>
        /// Used only by DeleteOld, to read EventTrim.
        /// </summary>
        IApplicationSettingRepository appSettingsRepository;

        public EventRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository, ISqlFormatter sqlFormatter, ILogger<EventRepository> logger) : base(dbOptions, sqlFormatter, logger) {
            this.appSettingsRepository = appSettingsRepository;
        }
        public override string[] SearchColumns { get { return new[] { "rfidtag", "vtagid", "eventtype", "eventdetails", "thresholdtype", "assetname", "assetdescription", "readername" }; } }
        public override string TableName { get { return "event"; } }
        public override string DefaultOrderColumn { get { return "id"; } }
        public override string DefaultOrderDirection { get { return "desc"; } }
        public override string[] Columns {
            get {
                return new[] { "eventtime", "rfidtag", "vtagid", "readername", "readerlocation", "assetname", "assetdescription", "eventtype", "thresholdtype", "eventdetails", "antennanumber", "rssi", "locationname", "companyid" };
            }
        }
        public async Task DeleteOld() {
            var settings = await appSettingsRepository.GetMostRecent();
            var days = settings.EventTrim;
            if (days == 0) { return; }
            days = days - 1; // this makes the number of Days actual number of dates.
            // Worked example: EventTrim = 30 gives days = 29, so events with an eventtime more
            // than 29 days before now are deleted. A setting of 0 returns early and deletes
            // nothing.
            var cutOff = DateTimeOffset.Now.AddDays(days * -1);
            using (var conn = GetConnection()) {
                var sql = $"DELETE FROM event WHERE eventtime < @cutoff";
                await conn.ExecuteAsync(sql, logger, new { cutoff = cutOff });
            }
        }

        public async Task<long?> Insert(AlarmIndication entity) {
            // Only an exact, case-sensitive "Battery" counts as low battery. Any other value, null
            // included, becomes a sensor threshold event. The thresholdtype column is always
            // written as the fixed text 'Threshold Exceeded'.
            string eventType = (entity.ThresholdType == "Battery") ? "Low Battery" : "Sensor Threshold Exceeded";
            var sql = new StringBuilder();
            // The SELECT list must line up position by position with the insert's column list. One
            // row is inserted for each asset in the company whose vtagid equals the tag, and none
            // if no asset matches. Reader columns are null when no v_reader row matches
            // asset.readerid.
            sql.Append("insert into event (rfidtag,vtagid,readername,readerlocation,assetname,assetdescription,eventtype,thresholdtype,eventdetails,companyid) ")
                .Append("select asset.rfidtag, asset.vtagid, reader.name as readername, reader.locationname as readerlocation, asset.name, asset.description,")
                .AppendFormat("@eventType as eventtype, 'Threshold Exceeded' as thresholdtype, concat('Tag ', @tagID, ' Threshold value exceeded.') as eventdetails,", Array.Empty<object>())
                .Append("@companyID as companyid from asset left join v_reader as reader on reader.id = asset.readerid where asset.vtagid=@tagID and asset.companyid = @companyID");
            using (var conn = GetConnection()) {
                var result = await conn.ExecuteScalarAsync<long?>(SqlFormatter.GetInsert(sql.ToString(), "id"), logger, new {tagID = entity.TagID, eventType = eventType, companyID = entity.CompanyID});
                return result;
            }
        }

        public async Task<long?> Insert(TagMovement tagMovement) {
            string eventType = $"Asset Moved";
            // Built in C#: for example, TagID "A1" and NearestFixed "Dock" give "Tag A1 has moved.
            // Nearest Fixed=Dock".
            string eventDetails = string.Format("Tag {0} has moved. Nearest Fixed={1}", tagMovement.TagID, tagMovement.NearestFixed);
            var sql = new StringBuilder();
            sql.Append("insert into event (rfidtag,vtagid,readername,readerlocation,assetname,assetdescription,eventtype,thresholdtype,eventdetails,companyid) ")
                .Append("select asset.rfidtag, asset.vtagid, reader.name as readername, reader.locationname as readerlocation, asset.name, asset.description,")
                .AppendFormat("@eventType as eventtype, '', @eventDetails as eventdetails,", Array.Empty<object>())
                .Append("@companyID as companyid from asset left join v_reader as reader on reader.id = asset.readerid where asset.vtagid=@tagID and asset.companyid = @companyID");
            using (var conn = GetConnection()) {
                var result = await conn.ExecuteScalarAsync<long?>(SqlFormatter.GetInsert(sql.ToString(), "id"), logger, new {tagID = tagMovement.TagID, eventType = eventType, eventDetails = eventDetails, companyID = tagMovement.CompanyID });
                return result;
            }
        }

        public async Task<long?> Insert(TagObservation tagObservation) {
            string eventType = $"Asset Moved";
            string eventDetails = $"Tag {tagObservation.TagID} Observed.";
            var sql = new StringBuilder();
            sql.Append("insert into event (rfidtag,vtagid,readername,readerlocation,assetname,assetdescription,eventtype,thresholdtype,eventdetails,companyid) ")
                .Append("select asset.rfidtag, asset.vtagid, reader.name as readername, reader.locationname as readerlocation, asset.name, asset.description,")
                .AppendFormat("@eventType as eventtype, '', @eventDetails as eventdetails,", Array.Empty<object>())
                .Append("@companyID as companyid from asset left join v_reader as reader on reader.id = asset.readerid where (asset.vtagid=@tagID or asset.rfidtag=@tagID) and asset.companyid = @companyID");
            using (var conn = GetConnection()) {
                var result = await conn.ExecuteScalarAsync<long?>(SqlFormatter.GetInsert(sql.ToString(), "id"), logger, new {tagID = tagObservation.TagID, eventType = eventType, eventDetails = eventDetails, companyID = tagObservation.CompanyID});
                return result;
            }
        }

        public async Task InsertTagNotProvisioned(string valleVikID, string rfidTag, long companyID) {
            using (var conn = GetConnection()) {
                // The message names the valleVikID and falls back to the RFID tag when valleVikID is
                // blank, but both values are stored.
                var tagID = string.IsNullOrWhiteSpace(valleVikID) ? rfidTag : valleVikID;
                string eventDetails = $"Tag {tagID} is not found in the system. Please add it.";
                string thresholdType = "Tag Not Provisioned";
                string eventType = "Tag Not Provisioned";
                // No asset or reader lookup is done, so only the two tag values, the fixed texts,
                // the message and the company are stored.
                var sql = new StringBuilder("insert into event (rfidtag, vtagid, eventtype, thresholdtype, eventdetails, companyid)")
                    .Append(" values (@rfidTag,@valleVikID, @eventType, @thresholdType,@eventDetails,@companyID)");
                await conn.ExecuteAsync(sql.ToString(), logger, new { valleVikID = valleVikID, rfidTag = rfidTag, eventType = eventType, 
                    thresholdType = thresholdType, eventDetails = eventDetails, companyID = companyID });
            }
        }

    }
}
