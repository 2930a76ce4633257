/*
 * Stores and queries assets with Dapper on top of RepositoryBase, assembling SQL text in which
 * sqlFormatter supplies the dialect-specific pieces such as current time, lower-casing, length and
 * row limits. Reads mostly go through the v_asset view, while writes are raw UPDATE or INSERT
 * statements against the asset, checkouthistory and locationhistory tables. Insert and the two
 * import paths share the asset-name serial scheme: they read the prefix, serial length and current
 * serial from the most recent ApplicationSetting and probe GetByName until a free name appears.
 * Tag sightings, check-ins and observations stamp time columns and reset unseennotified, which
 * GetUnseenExceeded and AddUnseenNotified then use as a notify-once flag. Adds, edits and deletes
 * are reported to the audit repository once the write has gone through; a failed write stops
 * before the audit.
 */
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    /// <summary>
    /// Overrides RepositoryBase's table, view, column and default-order members and adds
    /// asset-specific queries. Most methods open their own connection per call, so two calls never
    /// share a transaction unless a connection and transaction are passed in.
    /// </summary>
    public class AssetRepository : RepositoryBase<Asset>, IAssetRepository
    {
        /// <summary>
        /// Import and ImportFast use this to turn each row's LocationName into a LocationID.
        /// UpdateLocation uses it to fetch the location name that gets written to
        /// lastobservedlocation.
        /// </summary>
        private ILocationRepository locationRepository;
        /// <summary>
        /// Supplies the evaluation flag and the most recent ApplicationSetting (serial prefix,
        /// serial length, current serial), and receives AdvanceAssetNameSerial after a serial-named
        /// Insert.
        /// </summary>
        private IApplicationSettingRepository applicationSettingRepository;
        /// <summary>
        /// Only UpdateLocation uses this, to write a LocationHistory row for an asset that has no
        /// parent.
        /// </summary>
        private ILocationHistoryRepository locationHistoryRepository;
        /// <summary>
        /// NoteAssetChange is called after BatchMove, Insert and Update, before Delete removes the
        /// rows, and after a committed import.
        /// </summary>
        private readonly IAuditRepository auditRepository;
        private readonly IEventRepository eventRepository;
        private readonly IMapAreaRepository mapAreaRepository;
        /// <summary>
        /// Every Dapper call in this class receives this logger through the extension overloads
        /// that take it as their second argument.
        /// </summary>
        private readonly ILogger<AssetRepository> logger;

        /// <summary>
        /// Every dependency is stored exactly as received and nothing is checked here, so a null
        /// dependency only surfaces when a method first uses it.
        /// </summary>
        public AssetRepository(DbOptions dbOptions,
            ILocationRepository locationRepository,
            ILocationHistoryRepository locationHistoryRepository,
            IAuditRepository auditRepository,
            IEventRepository eventRepository,
            IApplicationSettingRepository applicationSettingRepository,
            IMapAreaRepository mapAreaRepository,
            ILogger<AssetRepository> logger,
            TellaVio.Entities.Libs.ISqlFormatter sqlFormatter) : base(dbOptions, sqlFormatter, logger)
        {
            this.locationRepository = locationRepository;
            this.locationHistoryRepository = locationHistoryRepository;
            this.auditRepository = auditRepository;
            this.eventRepository = eventRepository;
            this.applicationSettingRepository = applicationSettingRepository;
            this.mapAreaRepository = mapAreaRepository;
            this.logger = logger;
        }

        /// <summary>
        /// A new array is built on each get. GetByMaintenance and GetByMaintenanceCount pass it to
        /// GetSearchWhere. Unlike Columns, it includes the location display columns (locationname,
        /// locationsite and so on), which the v_asset queries return.
        /// </summary>
        public override string[] SearchColumns
        {
            get { return new string[] { 
            "name", "description", "rfidtag","vtagid","vtaggpsdeviceid", "assettype", "checkinstatus", "departmentcode", "listvalue1", "listvalue2", "listvalue3", "listvalue4", "listvalue5",
            "text1", "text2", "text3", "text4", "text5","text6", "text7", "text8", "text9", "text10","text11", "text12", "text13", "text14", "text15","text16", "text17", "text18", "text19", "text20",
            "locationname","locationsite", "locationbuilding", "locationfloor","locationroom", "locationdescription",  } ; }
        }
        /// <summary>
        /// The raw UPDATE and INSERT statements in this class name the asset table directly. The
        /// SELECT statements mostly read SelectTableName, the v_asset view.
        /// </summary>
        public override string TableName
        {
            get { return "Asset"; }
        }
        public override string SelectTableName
        {
            get { return "v_asset"; }
        }
        /// <summary>
        /// With this column and DefaultOrderDirection, the default sort is by name ascending; for
        /// example, "Crane" comes before "Drill".
        /// </summary>
        public override string DefaultOrderColumn
        {
            get { return "name"; }
        }


        public override string DefaultOrderDirection
        {
            get { return "asc"; }
        }
        /// <summary>
        /// Lists the stored asset columns. The location display fields are left out and the link is
        /// kept through locationId, so the view-only columns of SearchColumns do not appear here.
        /// </summary>
        public override string[] Columns
        {
            get {
                return new string[] { "name", "description", "rfidtag", "assettype", "departmentcode", "maxunseentime", "unseennotified", "lastobservedlocation", "lastobservedtime", "checkinstatus", "checkedoutto", "additionalinformation", "disposalstatus", "disposalmethod", "disposaldate", "disposaldestination", "maintenancestartdate", "maintenancesingledate", "nextmaintenance", "lastmaintenance", "date1", "date2", "date3", "date4", "date5", "listvalue1", "listvalue2", "listvalue3", "listvalue4", "listvalue5", "text1", "text2", "text3", "text4", "text5", "text6", "text7", "text8", "text9", "text10", "text11", "text12", "text13", "text14", "text15", "text16", "text17", "text18", "text19", "text20", "maintenancemethod", "assetparentid", "assetchildcount", "maintenanceintervalmonths","vtaggpsdeviceid","vtaggpsappkey","deviceregistered", "vtagid", "vtagx", "vtagy", "vtagz", "vtagpositiontype", "vtagaccelsensor", "vtagboxx", "vtagboxy", "vtagboxwidth", "vtagboxheight", "vtagalgorithmtype", "vtaglastseen", "vtaglastmoved", "batterylevel", "nearestfixed", "lastmodified", "latitude","longitude","numberofsatellites","lastgpsfix","vtagtype", "gpsaccuracy","parentvtag","missedsatellitefixes","locationId", "sensorreadinghistoryId", "alertingactionId", "sensorstatshistoryId", "readerId", "filedataid", "lastmodifiedby","lastinventoried", "companyid"};
            }
        }


        /// <summary>
        /// Moves all listed assets to one location and then audits each one as an Edit. An empty
        /// array returns before a connection is opened. Ids that belong to another company are not
        /// updated, because of the companyid filter, and are not audited, because Get returns null
        /// for them.
        /// </summary>
        public async Task BatchMove(long companyId,long[] assetIds, long locationId, string madeBy)
        {
            if (assetIds.Length == 0) { return; }
            bool changed = false;
            using (DbConnection con = GetConnection())
            {
                using (DbTransaction transaction = con.BeginTransaction())
                {
                    // The current-time expression and the GetIn fragment for the ids are spliced
                    // into the SQL text. Only the location and company ids are bound as
                    // parameters.
                    string q = "update asset set lastmodified=" + sqlFormatter.GetCurrentTime() + 
                        ", locationid =@locationId WHERE asset.id " + this.sqlFormatter.GetIn(assetIds) + " AND asset.companyid=@companyId";
                    await con.ExecuteAsync(q,logger, new { locationId, companyId}, transaction);
                    transaction.Commit();
                    // This line is reached only when the update and the commit did not throw, so
                    // the audit loop below never runs for a move that failed.
                    changed = true;
                }
            }
            if (changed) {
                foreach (long id in assetIds) {
                    // Each asset is re-read after the commit so that its audit record carries the
                    // new location. This costs one query per id.
                    Asset a = await Get(companyId, id);
                    if (a != null) {
                        await this.auditRepository.NoteAssetChange(companyId, a, AuditingActivity.Edit, madeBy);
                    }
                }
            }
        }

        /// <summary>
        /// This overload works on a caller-supplied connection and transaction and delegates
        /// straight to the base. It skips the stamping, the evaluation limit, the name checks and
        /// the audit done by the public Insert, and the imports use it for that reason.
        /// </summary>
        protected override Task<long> Insert(long companyId, Asset t, string madeBy, DbConnection con, DbTransaction transaction = null)
        {
            return base.Insert(companyId, t, madeBy, con, transaction);
        }
        
        /// <summary>
        /// Inserts one asset after enforcing the evaluation limit and the naming rules, then audits
        /// it as an Add. The new id is written back to t.ID and also returned.
        /// </summary>
        public override async Task<long> Insert(long companyId,Asset t, string madeBy)
        {
            t.LastModifiedBy = madeBy;
            // A non-blank GPS device id forces the type to "ValleVik GPS", whatever type the
            // caller supplied.
            if (!string.IsNullOrWhiteSpace(t.ValleVikGpsDeviceID))
            {
                t.ValleVikType = "ValleVik GPS";
            }
            bool eval = await this.applicationSettingRepository.GetEvaluation();
            if (eval)
            {
                // The count is per company and is checked before the insert. With 49 existing
                // assets the 50th is accepted; with 50 existing assets the call throws.
                if(await GetCount(companyId)>=50)
                {
                    throw new TellaVioException("Evaluation version only allows 50 assets.");
                }
            }

            ApplicationSetting appSetting = await applicationSettingRepository.GetMostRecent(companyId);
            string prefix = appSetting.AssetNameSerialPrefix;

            // Names that begin with the serial prefix take the serial path. If the name is already
            // taken, it is replaced by the next free serial name, and the numeric tail of the
            // final name is then passed to AdvanceAssetNameSerial.
            if (t.Name.StartsWith(prefix))
            {
                if (await GetByName(companyId, t.Name) != null)
                {
                    string name = await GetCurrentAssetNameSerial(companyId);
                    t.Name = name;
                }
                // For prefix "AS" and name "AS00042", the suffix is 42, which is passed on. When
                // the tail is not a number, the company id is passed instead.
                int? suffix = GetEmbeddedAssetNameSerial(appSetting, t.Name);
                if (suffix.HasValue) { await applicationSettingRepository.AdvanceAssetNameSerial(suffix.Value); }
                else { await applicationSettingRepository.AdvanceAssetNameSerial(companyId); }
            }
            else {
                using (DbConnection con = GetConnection())
                {
                    // Any other name must be unique within the company, and the comparison ignores
                    // case. "pump-1" collides with an existing "Pump-1" and throws a
                    // TellaVioException naming it.
                    if (await GetByName(companyId, t.Name, con) != null)
                    {
                        throw new TellaVioException(string.Format("The asset name {0} is already taken", t.Name));
                    }
                }
            }
            
            // t.ID is set before the audit call so that the audit record refers to the stored row.
            t.ID = await base.Insert(companyId, t, madeBy);
            await this.auditRepository.NoteAssetChange(companyId, t, AuditingActivity.Add, madeBy);
            return t.ID.Value;
        }

        /// <summary>
        /// Clears the stored x, y and z positions and the last-seen time of every asset in the
        /// company in a single statement. The company id is a long, so it is concatenated into the
        /// SQL as digits.
        /// </summary>
        public async Task ClearAllRtlsInformation(long companyId)
        {
            using (DbConnection con = GetConnection())
            {
                using (DbTransaction transaction = con.BeginTransaction())
                {
                    string q = "update asset set vtagx=null,vtagy=null,vtagz=null,vtaglastseen=null, lastmodified=" + sqlFormatter.GetCurrentTime() + " WHERE companyid="+companyId;
                    await con.ExecuteAsync(q, logger, null, transaction);
                    transaction.Commit();
                }
            }

        }
        /// <summary>
        /// The query has no WHERE clause, so the result is every row that v_assetvtag returns.
        /// </summary>
        public async Task<List<Asset>> GetAllAssetVTags(long? companyId)
        {
            using (DbConnection con = GetConnection())
            {
                string sql = "select * from v_assetvtag";
                return (await con.QueryAsync<Asset>(sql,logger)).ToList();

            }
        }

        /// <summary>
        /// The only filter is the location id; the WHERE clause contains nothing else.
        /// </summary>
        public async Task<List<Asset>> GetByLocation(long? companyId, long locationId)
        {
            using (DbConnection con = GetConnection())
            {
              
                string sql = "select * from v_asset where locationid=@locationId";
                return (await con.QueryAsync<Asset>(sql, this.logger, new { locationId })).ToList();

            }
        }

        /// <summary>
        /// A null or blank site returns GetAll(companyId). Otherwise the query joins location and
        /// compares the lower-cased site column with the lower-cased argument, so "North" matches
        /// "NORTH". Rows are ordered by name in descending order.
        /// </summary>
        public async Task<List<Asset>> GetBySite(long? companyId, string site)
        {
            if (site == null || string.IsNullOrWhiteSpace(site)) { return await GetAll(companyId); }
            using (DbConnection con = GetConnection())
            {
                string sql = string.Format("select * from v_asset, location where v_asset.locationid=location.id and {0}=@site order by v_asset.name desc", sqlFormatter.GetLowerCase("location.site"));
                return (await con.QueryAsync<Asset>(sql, logger,new { site = site?.ToLower() })).ToList();
      
            }
        }

        /// <summary>
        /// Sets unseennotified to true for the given ids, which drops them out of GetUnseenExceeded
        /// until a later observation or check-in resets the flag to false. The ids are longs and
        /// are inlined as a comma list; for example, [3, 7, 9] produces "in (3,7,9) ".
        /// </summary>
        public async Task AddUnseenNotified(long[] ids)
        {
            using (DbConnection con = GetConnection())
            {
                StringBuilder bldr = new StringBuilder();
                bldr.Append("update asset set unseennotified=@unseenNotified where id in (");
                for(int i=0;i<ids.Length;i++)
                {
                    bldr.Append(ids[i]);
                    if (i < ids.Length - 1) { bldr.Append(","); }
                }
                bldr.Append(") ");

                await con.ExecuteAsync(bldr.ToString(), logger,new { unseenNotified = true});
            }
        }

        /// <summary>
        /// Selects assets that have a maxunseentime, have not been notified yet (flag null or
        /// false), and were either never observed or last observed more than maxunseentime minutes
        /// ago. For example, with maxunseentime 30 and a last observation at 10:00, the asset is
        /// selected from 10:30 on.
        /// </summary>
        public async Task<List<Asset>> GetUnseenExceeded(DateTimeOffset lastChecked)
        {
            using (DbConnection con = GetConnection())
            {
                StringBuilder bldr = new StringBuilder();
                bldr.Append("select * from asset where (").Append(sqlFormatter.GetAddedMinutesFromMinuteField("asset.maxunseentime", "asset.lastobservedtime"))
                    .Append("< ").Append(sqlFormatter.GetCurrentTime())
                    .Append(" or lastobservedtime is null)" +
                      " and not maxunseentime is null and (unseennotified is null or unseennotified = @notSeen)");

                return (await con.QueryAsync<Asset>(bldr.ToString(), logger,new { lastChecked, notSeen = false})).ToList();
            }
        }

        /// <summary>
        /// The maintenance list only includes assets that have a next maintenance date; every other
        /// filter is optional. Text filters are lower-cased on both sides, the date bounds are
        /// inclusive, and the company id is inlined as digits.
        /// </summary>
        public async Task<List<Asset>> GetByMaintenance(long? companyId,string search, string locationName, string locationSite,DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            
            DynamicParameters args = new DynamicParameters();
            StringBuilder bldr = new StringBuilder();
            bldr.Append("SELECT * FROM v_asset ");
            if (!string.IsNullOrWhiteSpace(search))
            {
                string searchWhere = GetSearchWhere(this.SearchColumns);
                bldr.Append(searchWhere);
                
                // The search text is lower-cased and wrapped in percent signs, so "Pump" is bound
                // as "%pump%".
                args.Add("search", "%"+search.ToLower()+"%");
                
            }

            // GetSearchWhere's fragment is appended first when there is a search, so the
            // maintenance condition joins it with AND. Without a search, the maintenance condition
            // opens the WHERE clause. Every later filter can then always start with AND.
            if(!string.IsNullOrWhiteSpace(search))
            {
                bldr.Append(" AND nextMaintenance is not null");
            }
            else
            {
                bldr.Append(" WHERE nextMaintenance is not null");
            }
            
            if (!string.IsNullOrWhiteSpace(locationName))
            {
                bldr.Append(" AND ").Append(sqlFormatter.GetLowerCase("locationName")).Append("=@locationName");
                args.Add("locationName", locationName.ToLower());
            }
            if (!string.IsNullOrWhiteSpace(locationSite))
            {
                bldr.Append(" AND ").Append(sqlFormatter.GetLowerCase("locationSite")).Append("=@locationSite");
                args.Add("locationSite", locationSite.ToLower());
            }
            if (startDate.HasValue)
            {
                bldr.Append(" AND nextmaintenance >= @startDate");
                args.Add("startDate", startDate);
            }
            if (endDate.HasValue)
            {
                bldr.Append(" AND nextmaintenance <= @endDate");
                args.Add("endDate", endDate);
            }
            if (companyId.HasValue)
            {
                bldr.Append(" AND companyid=").Append(companyId.Value);
            }
            bldr.Append(this.GetOrderString());

            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger, args)).ToList();

            }
        }

        /// <summary>
        /// Builds the same filter as GetByMaintenance without the ORDER BY. Any change to one must
        /// be made to the other, or page counts will not match the listed rows.
        /// </summary>
        public async Task<int> GetByMaintenanceCount(long? companyId, string search, string locationName, string locationSite, DateTimeOffset? startDate, DateTimeOffset? endDate)
        {
            DynamicParameters args = new DynamicParameters();
            StringBuilder bldr = new StringBuilder();
            bldr.Append("SELECT count(id) FROM v_asset ");
            if (!string.IsNullOrWhiteSpace(search))
            {
                string searchWhere = GetSearchWhere(this.SearchColumns);
                bldr.Append(searchWhere);

                args.Add("search", "%" + search.ToLower() + "%");

            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                bldr.Append(" AND nextMaintenance is not null");
            }
            else
            {
                bldr.Append(" WHERE nextMaintenance is not null");
            }


            if (!string.IsNullOrWhiteSpace(locationName))
            {
                bldr.Append(" AND ").Append(sqlFormatter.GetLowerCase("locationName")).Append("=@locationName");
                args.Add("locationName", locationName.ToLower());
            }
            if (!string.IsNullOrWhiteSpace(locationSite))
            {
                bldr.Append(" AND ").Append(sqlFormatter.GetLowerCase("locationSite")).Append("=@locationSite");
                args.Add("locationSite", locationSite.ToLower());
            }
            if (startDate.HasValue)
            {
                bldr.Append(" AND nextmaintenance >= @startDate");
                args.Add("startDate", startDate);
            }
            if (endDate.HasValue)
            {
                bldr.Append(" AND nextmaintenance <= @endDate");
                args.Add("endDate", endDate);
            }
            if (companyId.HasValue)
            {
                bldr.Append(" AND companyid=").Append(companyId.Value);
            }


            using (DbConnection con = GetConnection())
            {
                return await con.ExecuteScalarAsync<int>(bldr.ToString(), logger, args);

            }
        }

        /// <summary>
        /// Opens its own connection and delegates to the overload that takes a connection. It
        /// returns null when no asset has that name.
        /// </summary>
        public async Task<Asset> GetByName(long companyId, string name) {

            using (DbConnection con = GetConnection())
            {
                return await this.GetByName(companyId,name, con);

            }
        }

        /// <summary>
        /// Counts assets whose lower-cased name equals the lower-cased argument within the company.
        /// Import runs it inside its transaction, so rows inserted earlier in the same import count
        /// as taken.
        /// </summary>
        public async Task<bool> GetNameExists(long companyId,string name, DbConnection con, DbTransaction transaction=null)
        {

            string sql = string.Format("select count(id) from asset where {0}=@name AND companyid={1}",sqlFormatter.GetLowerCase("name"),companyId);
            bool exists = await con.ExecuteScalarAsync<int>(sql, logger, new { name = name?.ToLower() },transaction) > 0;
            return exists;

        }

        /// <summary>
        /// The argument is upper-cased and compared with the stored rfidtag without any case
        /// function, so a match relies on stored tags being upper case. Update upper-cases RfidTag
        /// before saving.
        /// </summary>
        public async Task<bool> GetRfidExists(long companyId,string rfid, DbConnection con, DbTransaction transaction = null)
        {

            string sql = string.Format("select count(id) from asset where rfidtag=@rfid AND companyid={0}", companyId);
            bool exists = await con.ExecuteScalarAsync<int>(sql, logger, new { rfid=rfid?.ToUpper() },transaction) > 0;
            return exists;

        }

        /// <summary>
        /// Works the same way as GetRfidExists, for vtagid. Update upper-cases ValleVikID for the
        /// same reason.
        /// </summary>
        public async Task<bool> GetValleVikExists(long companyId,string valleVikId, DbConnection con, DbTransaction transaction = null)
        {

            string sql = string.Format("select count(id) from asset where vtagid=@valleVikId AND companyid={0}", companyId);
            bool exists = await con.ExecuteScalarAsync<int>(sql, logger, new { valleVikId = valleVikId?.ToUpper() }, transaction) > 0;
            return exists;

        }


        /// <summary>
        /// Matches the name without regard to case and limits the query to one row through
        /// GetLimitX. GetCurrentAssetNameSerial calls this repeatedly, and it uses the caller's
        /// transaction so that uncommitted import rows are visible.
        /// </summary>
        public async Task<Asset> GetByName(long companyId,string name,DbConnection con,DbTransaction transaction=null)
        {

            string sql = string.Format("select * from v_asset where {0}=@name AND companyid={1}", sqlFormatter.GetLowerCase("name"),companyId);
            sql = sqlFormatter.GetLimitX(sql, 1);
            return (await con.QueryFirstOrDefaultAsync<Asset>(sql, logger, new { name = name?.ToLower() },transaction));
        }

        /// <summary>
        /// This lookup lower-cases both sides, unlike GetRfidExists, so "ab12" finds a stored
        /// "AB12". It returns the first row or null.
        /// </summary>
        public async Task<Asset> GetByRfidTag(long companyId, string rfidTag)
        {
            using (DbConnection con = GetConnection())
            {
                string sql = string.Format("select * from v_asset where {0}=@rfidtag AND companyid={1}", sqlFormatter.GetLowerCase("rfidtag"),companyId);
                sql = sqlFormatter.GetLimitX(sql, 1);
                return (await con.QueryFirstOrDefaultAsync<Asset>(sql, logger, new { rfidtag = rfidTag?.ToLower() }));

            }
        }

        public async Task<List<Asset>> GetByRfidTags(long companyId, string[] rfidTags)
        {
            if (rfidTags.Length == 0) { return new List<Asset>(); }

            StringBuilder bldr = new StringBuilder("select * from asset where (");
            DynamicParameters dp = new DynamicParameters();
            for (int i = 0; i < rfidTags.Length; i++)
            {
                string v = rfidTags[i];
                string paramName = string.Format("@rfidTag{0}",i);
                bldr.Append(sqlFormatter.GetLowerCase("rfidtag"));
                bldr.Append("=").Append( paramName);
                dp.Add(paramName,v?.ToLower());
                if (i < rfidTags.Length - 1) { bldr.Append(" OR "); }
            }
            bldr.Append(")");
            bldr.Append(" AND companyid=").Append(companyId);

            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger, dp)).ToList();

            }
        }

        /// <summary>
        /// Matches vtagid without regard to case and returns the first row, or null when there is
        /// no match.
        /// </summary>
        public async Task<Asset> GetByValleVikId(long companyId, string vallevikId)
        {
            using (DbConnection con = GetConnection())
            {
                string sql = string.Format("select * from v_asset where {0}=@vtagid AND companyid={1}", sqlFormatter.GetLowerCase("vtagid"),companyId);
                sql = sqlFormatter.GetLimitX(sql, 1);
                return (await con.QueryFirstOrDefaultAsync<Asset>(sql, logger, new { vtagid = vallevikId?.ToLower() }));

            }
        }

        /// <summary>
        /// Compares the search text exactly, without lower-casing, against either vtagid or
        /// vtaggpsdeviceid. Asking for page 1 with size 1, ordered by id descending, means the
        /// asset with the highest id wins when several match.
        /// </summary>
        public async Task<Asset> GetFirstValleVikMatch(long? companyId, string search)
        {
            DynamicParameters args = new DynamicParameters();
            
            string searchWhere = string.Format(" (vtagid=@vtagid OR vtaggpsdeviceid=@vtagid)");
            args.Add("vtagid", search);

            List<Asset> matches = await GetPagedCustom(companyId, search, 1, 1, "id", DESCDIR, searchWhere, args);
            if (matches.Count > 0)
            {
                return matches[0];
            }
            return null;

        }

        /// <summary>
        /// Returns tagged assets seen after lastChecked on one map site. An asset counts as tagged
        /// when vtagid or vtaggpsdeviceid is non-empty. Its vtagz must match the floorlevel of a
        /// map area on that site, or be null. The map site id is inlined as digits. lastChecked is
        /// compared with vtaglastseen converted through GetColumnAtUtcTime.
        /// </summary>
        public async Task<List<Asset>> GetChangedAssetVTagsBySite(long? companyId, long mapSiteId,DateTimeOffset lastChecked)
        {
            StringBuilder bldr = new StringBuilder();
            
            bldr.Append("SELECT v_asset.* FROM v_asset ")
                .Append(" LEFT JOIN maparea on v_asset.vtagz=maparea.floorlevel WHERE ")
                .Append("((vtagid is not null AND ")
                .Append(this.sqlFormatter.GetLength("vtagid")).Append(" > 0) OR (vtaggpsdeviceid is not null AND ")
                .Append(this.sqlFormatter.GetLength("vtaggpsdeviceid")).Append(" > 0)) ")
                .Append("AND (maparea.mapsiteid=" + mapSiteId.ToString()).Append(" OR v_asset.vtagz is null) AND ")
                .Append(this.sqlFormatter.GetColumnAtUtcTime("v_asset.vtaglastseen")).Append(" > @lastChecked ");
            if (companyId.HasValue)
            {
                bldr.Append(" AND v_asset.companyid=@companyId");
            }
            bldr.Append(GetOrderString());

            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger, new {lastChecked, companyId })).ToList();

            }
        }

        /// <summary>
        /// vtaglastmoved is written by UpdateLocationByTagID, UpdateTagPosition and
        /// UpdateTagPositionSimple, so this returns the assets those methods touched after
        /// lastChecked. companyId is always bound but only referenced when it has a value.
        /// </summary>
        public async Task<List<Asset>> GetMovedAssetVTags(long? companyId, DateTimeOffset lastChecked)
        {
            StringBuilder bldr = new StringBuilder();

            bldr.Append("SELECT v_asset.* FROM v_asset WHERE ")
                .Append(this.sqlFormatter.GetColumnAtUtcTime("v_asset.vtaglastmoved")).Append(" > @lastChecked ");
            if (companyId.HasValue)
            {
                bldr.Append(" AND v_asset.companyid=@companyId");
            }
            bldr.Append(GetOrderString());

            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger, new { lastChecked, companyId })).ToList();

            }
        }

        /// <summary>
        /// Most writers in this class stamp lastmodified. UpdateBatteryLevel and
        /// UpdateTagPositionSimple's sibling calls that skip it will not make an asset show up
        /// here.
        /// </summary>
        public async Task<List<Asset>> GetChangedAssets(long? companyId, DateTimeOffset lastChecked)
        {
            StringBuilder bldr = new StringBuilder();
            
            bldr.Append("SELECT v_asset.* FROM v_asset WHERE ")
                .Append(this.sqlFormatter.GetColumnAtUtcTime("v_asset.lastmodified")).Append(" > @lastChecked ");
            if (companyId.HasValue)
            {
                bldr.Append(" AND v_asset.companyid=@companyId");
            }
            bldr.Append(GetOrderString());

            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger, new { lastChecked, companyId })).ToList();

            }
        }
        private string GetUsableChildrenSql(long? parentId, DynamicParameters parameters)
        {
            StringBuilder bldr = new StringBuilder();
      
            bldr.Append("( assetparentid is null");
            if (parentId.HasValue)
            {
                bldr.Append(" AND id <> @parentId ");
                parameters.Add("parentId", parentId.Value);
            }
            bldr.Append(" ) ");
            return bldr.ToString();
        }

        /// <summary>
        /// checkedoutto is matched with the formatter's LIKE operator against the pattern that
        /// formatForLike builds from the username.
        /// </summary>
        public async Task<List<Asset>> GetCheckedOutByUsername(long? companyId, string username)
        {
            StringBuilder bldr = new StringBuilder();

            bldr.Append("SELECT * FROM v_asset ")
                .Append(" WHERE checkedoutto ").Append(this.sqlFormatter.LikeOperator).Append("@username");
            if (companyId.HasValue)
            {
                bldr.Append(" AND companyid=@companyId");
            }
            bldr.Append(GetOrderString());

            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger, new { username = formatForLike(username), companyId })).ToList();

            }
        }

        /// <summary>
        /// Shares GetUsableChildrenSql with GetPagedUsableChildren so that the count and the pages
        /// always use the same filter.
        /// </summary>
        public async Task<int> GetCountUsableChildren(long companyId, long? parentId, string search)
        {
            DynamicParameters p = new DynamicParameters();
            string sql = GetUsableChildrenSql(parentId, p);
            return await GetCountCustom(companyId, search, sql, p);
        }

        public async Task<List<Asset>> GetPagedUsableChildren(long companyId, long? parentId, string search, int page, int pageSize, string orderColumn, string orderDirection)
        {
            DynamicParameters p = new DynamicParameters();
            string sql = GetUsableChildrenSql(parentId, p);
            return await GetPagedCustom(companyId, search, page, pageSize, orderColumn, orderDirection, sql, p);
        }

        /// <summary>
        /// Uses the same site and tag filter as GetChangedAssetVTagsBySite without the time
        /// condition. Here the company id is inlined as digits instead of bound.
        /// </summary>
        public async Task<List<Asset>> GetAssetVTagsBySite(long? companyId, long mapSiteId)
        {
                StringBuilder bldr = new StringBuilder();
                bldr.Append("SELECT v_asset.* FROM v_asset ")
                   .Append(" LEFT JOIN maparea on v_asset.vtagz=maparea.floorlevel WHERE ")
                   .Append("((vtagid is not null AND ")
                   .Append(this.sqlFormatter.GetLength("vtagid")).Append(" > 0) OR (vtaggpsdeviceid is not null AND " )
                   .Append(this.sqlFormatter.GetLength("vtaggpsdeviceid")).Append(" > 0)) ")
                   .Append("AND (maparea.mapsiteid="+mapSiteId.ToString())
                   .Append(" OR v_asset.vtagz is null)");
                if (companyId.HasValue)
                {
                    bldr.Append("AND v_asset.companyid=").Append(companyId.Value);
                }
                bldr.Append(this.GetOrderString());

                using (DbConnection con = GetConnection())
                {
                    return (await con.QueryAsync<Asset>(bldr.ToString(), logger)).ToList();

                }
            
        }

        /// <summary>
        /// Keeps assets with a non-empty vtagid or vtaggpsdeviceid and passes no extra parameters.
        /// GetAssetVTagsCount builds the identical fragment for the matching total.
        /// </summary>
        public async Task<List<Asset>> GetAssetVTagsPaged(long? companyId, string search, int page, int pageSize, string orderColumn, string orderDirection)
        {
            StringBuilder bldr = new StringBuilder();
            bldr.Append("((vtagid is not null and " + this.sqlFormatter.GetLength("vtagid") + " > 0) or ")
                .Append("(vtaggpsdeviceid is not null and "+ this.sqlFormatter.GetLength("vtaggpsdeviceid") +" > 0))");
            return await base.GetPagedCustom(companyId,search,page,pageSize,orderColumn,orderDirection, bldr.ToString(), null);
        }

        public async Task<int> GetAssetVTagsCount(long? companyId, string search)
        {
            StringBuilder bldr = new StringBuilder();
            bldr.Append("((vtagid is not null and " + this.sqlFormatter.GetLength("vtagid") + " > 0) or ")
                .Append("(vtaggpsdeviceid is not null and "+this.sqlFormatter.GetLength("vtaggpsdeviceid") + " > 0))");
            return await GetCountCustom(companyId, search, bldr.ToString(), null);
        }

        /// <summary>
        /// Takes the text after the first occurrence of the prefix and parses it as an int. For
        /// prefix "AS", "AS00042" gives 42 and "ASX1" gives null. The callers only pass names that
        /// begin with the prefix: Insert checks StartsWith, and the imports pass names built from
        /// it.
        /// </summary>
        private int? GetEmbeddedAssetNameSerial(ApplicationSetting appSetting, string assetName)
        {
            int serialNumber = appSetting.CurrentAssetNameSerial;
            string prefix = appSetting.AssetNameSerialPrefix;
            string suffix = assetName.Substring(assetName.IndexOf(prefix) + prefix.Length);
            bool ret = int.TryParse(suffix, out serialNumber);
            if (ret) { return serialNumber; }
            return null;
        }

        /// <summary>
        /// Imports all rows in one transaction and returns one message per row, with an empty
        /// string meaning the row succeeded. Unlike Import, it does not check for existing names,
        /// RFID tags or tag ids before inserting.
        /// </summary>
        public async Task<string[]> ImportFast(IImportUpdatable update, long companyId, Asset[] assets, bool test, string madeBy)
        {
            string[] errors = new string[assets.Length];
            bool hasErrors = false;
            using (DbConnection con = GetConnection())
            {

                string sql = "select count(id) from asset";
                // The count covers every row in the asset table, for all companies, plus the
                // incoming rows. For example, 45 existing plus 5 new reaches 50, and only then is
                // the evaluation flag read.
                bool eval = await con.ExecuteScalarAsync<int>(sql, logger) + assets.Length >= 50;
                if (eval)
                {
                    eval = await this.applicationSettingRepository.GetEvaluation();
                }
                if (eval)
                {
                    throw new TellaVioException("Evaluation version only allows 50 assets.");
                }
                // Every row is inserted inside this one transaction, so the import is
                // all-or-nothing.
                using (DbTransaction trans = con.BeginTransaction())
                {
                    

                    ApplicationSetting appSetting = await applicationSettingRepository.GetMostRecent(companyId);
                    
                    // The local counter advances past each generated name. Successive unnamed rows
                    // therefore get distinct names even though nothing is committed yet. Unlike
                    // Insert, imports never call AdvanceAssetNameSerial.
                    int assetNameSerial = appSetting.CurrentAssetNameSerial;
                    for (int i = 0; i < assets.Length; i++)
                    {
                        Asset asset = assets[i];
                        string err = "";
                        try {


                            if (string.IsNullOrWhiteSpace(asset.Name))
                            {
                                string name = await this.GetCurrentAssetNameSerial(companyId,appSetting,assetNameSerial, con, trans);
                                asset.Name = name;
                                int? suffix2 = GetEmbeddedAssetNameSerial(appSetting, name);
                                // For example, with prefix "AS", length 5 and a counter at 41, if
                                // AS00041 is taken and AS00042 is free, the row gets AS00042 and
                                // the counter becomes 43.
                                assetNameSerial = suffix2.Value + 1;

                            }
                            // Only the characters are checked, not the length: null passes,
                            // "00AB1F" passes, and "00AG1F" fails.
                            bool newValleVikId = asset.ValleVikID == null || !asset.ValleVikID.ToCharArray().Any(c => !("0123456789abcdefABCDEF".Contains(c))); 

                            if (string.IsNullOrWhiteSpace(asset.Name))
                            {
                                err = "Asset Name must be set";
                            }
                            else if (!newValleVikId)
                            {
                                err = "V-Tag ID must be 6 or 12 digits hexadecimal.";
                            }
                            else
                            {
                                // An unknown or blank location name leaves LocationID null rather
                                // than producing an error.
                                Location loc = await this.locationRepository.GetByName(companyId, asset.LocationName);
                                asset.LocationID = loc?.ID;
                                // The insert records "Repository.Import" as the maker, while
                                // madeBy is only used for the audit entries after the commit.
                                asset.ID = await this.Insert(companyId, asset, "Repository.Import", con, trans);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A thrown exception becomes that row's message. The loop carries on,
                            // so every row gets an entry in errors.
                            hasErrors = true;
                            err = ex.Message;
                        }
                        if (err.Length > 0) { hasErrors = true; }
                        errors[i] = err;
                        // The percentage is computed before the current row is counted. With 4
                        // rows it reports 0, 25, 50 and 75, never 100.
                        int percent = (int)((((double)i) / ((double)assets.Length)) * 100);
                        if (update != null) { update.UpdatePercentDone(percent); }
                    } //end of asset iteration
                    // A test run, or any row error, rolls back every row. Only after a commit is
                    // each asset audited as an Add.
                    if (test || hasErrors) { trans.Rollback(); }
                    else
                    {
                        trans.Commit();
                        foreach (Asset cnn in assets)
                        {
                            await this.auditRepository.NoteAssetChange(companyId, cnn, AuditingActivity.Add, madeBy);
                        }

                    }
                }
            }
            return errors;
        }


        /// <summary>
        /// Follows the same flow as ImportFast. It also checks, before each insert, that the name,
        /// RFID tag and tag id are not already used in the company.
        /// </summary>
        public async Task<string[]> Import(IImportUpdatable update,long companyId, Asset[] assets, bool test, string madeBy)
        {
            string[] errors = new string[assets.Length];
            bool hasErrors = false;
            using (DbConnection con = GetConnection())
            {

                string sql = "select count(id) from asset";
                bool eval = await con.ExecuteScalarAsync<int>(sql, logger) + assets.Length >= 50;
                if(eval)
                {
                    eval = await this.applicationSettingRepository.GetEvaluation();
                }
                if (eval)
                {
                    throw new TellaVioException("Evaluation version only allows 50 assets.");
                }
                using (DbTransaction trans = con.BeginTransaction())
                {

                    ApplicationSetting appSetting = await applicationSettingRepository.GetMostRecent(companyId);

                    int assetNameSerial= appSetting.CurrentAssetNameSerial;
                    for (int i = 0; i < assets.Length; i++)
                    {
                        Asset asset = assets[i];
                        string err = "";
                        try
                        {


                            if (string.IsNullOrWhiteSpace(asset.Name))
                            {
                                string name = await this.GetCurrentAssetNameSerial(companyId, appSetting, assetNameSerial, con, trans);
                                asset.Name = name;
                                int? suffix2 = GetEmbeddedAssetNameSerial(appSetting, name);
                                assetNameSerial = suffix2.Value+1;

                            }
                            bool newValleVikId = asset.ValleVikID == null || !asset.ValleVikID.ToCharArray().Any(c => !("0123456789abcdefABCDEF".Contains(c)));


                            if (string.IsNullOrWhiteSpace(asset.Name))
                            {
                                err = "Asset Name must be set";
                            }
                            else if (!newValleVikId)
                            {
                                err = "V-Tag ID must be 6 or 12 digits hexadecimal.";
                            }
                            else
                            {
                                // These checks run on the import's transaction, so a duplicate
                                // inside the same file is caught too. For example, two rows both
                                // named "Pump" make the second row fail with "Name Pump is already
                                // used".
                                if (await this.GetNameExists(companyId, asset.Name, con, trans))
                                {
                                    throw new Exception(string.Format("Name {0} is already used", asset.Name));
                                }
                                // Blank RFID tags and tag ids skip their uniqueness checks, so
                                // many rows can leave them empty.
                                if (!string.IsNullOrWhiteSpace(asset.RfidTag))
                                {
                                    if (await this.GetRfidExists(companyId,asset.RfidTag, con, trans))
                                    {
                                        throw new Exception(string.Format("RFID value {0} is already used", asset.RfidTag));
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(asset.ValleVikID))
                                {
                                    if (await this.GetValleVikExists(companyId, asset.ValleVikID, con, trans))
                                    {
                                        throw new Exception(string.Format("ValleVik value {0} is already used", asset.ValleVikID));
                                    }
                                }
                                Location loc = await this.locationRepository.GetByName(companyId, asset.LocationName);
                                asset.LocationID = loc?.ID;
                                asset.ID = await this.Insert(companyId, asset, "Repository.Import", con, trans);
                            }
                        }
                        catch (Exception ex)
                        {
                            hasErrors = true;
                            err = ex.Message;
                        }
                        if (err.Length > 0) { hasErrors = true; }
                        errors[i] = err;
                        int percent = (int)((((double)i) / ((double)assets.Length)) * 100);
                        // The progress callback is optional; a null update simply skips it.
                        if(update!=null) { update.UpdatePercentDone(percent); }
                    } //end of asset iteration
                    if (test || hasErrors) { trans.Rollback(); }
                    else {
                        trans.Commit();
                        foreach (Asset cnn in assets)
                        {
                            await this.auditRepository.NoteAssetChange(companyId, cnn, AuditingActivity.Add, madeBy);
                        }
                     
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Normalises the asset, saves it, audits it as an Edit, and then copies its location onto
        /// its direct children.
        /// </summary>
        public override async Task Update(long? companyId, Asset t, string madeBy)
        {
            t.LastModifiedBy = madeBy;
            // A child always takes its parent's location. A parent id that finds no asset sets
            // LocationID to null.
            if (t.AssetParentID.HasValue)
            {
                Asset parent = await this.Get(companyId, t.AssetParentID.Value);
                t.LocationID = parent?.LocationID;
            }
            //if it's a pure VCell device, set the valleVikType accordingly.
            if (!string.IsNullOrWhiteSpace(t.ValleVikGpsDeviceID))
            {
                t.ValleVikType = "ValleVik GPS";
            }
            // This uses the application's local clock, whereas most statements in this class stamp
            // times with the database's current-time expression.
            t.LastModified = DateTime.Now;
            // Upper-casing here is what lets GetRfidExists and GetValleVikExists, which upper-case
            // their argument, find this asset.
            t.RfidTag = t.RfidTag?.ToUpper();
            t.ValleVikID = t.ValleVikID?.ToUpper();
            await base.Update(companyId, t, madeBy);
            await this.auditRepository.NoteAssetChange(companyId, t, AuditingActivity.Edit, madeBy);

            using (DbConnection con = GetConnection())
            {
                // Only direct children are moved. Grandchildren keep their locations until their
                // own parent is updated.
                string q = "update asset set locationid = @locationId where assetparentid=@parentId";
                await con.ExecuteAsync(q, logger, new { t.LocationID, parentId=t.ID });
            }

        }
        

        /// <summary>
        /// Each asset is audited before the base delete, because Get finds nothing afterwards. Ids
        /// that are not found are deleted without an audit entry.
        /// </summary>
        public override async Task Delete(long companyId, long[] ids,string madeBy)
        {
            foreach (long id in ids) {
                Asset a = await this.Get(companyId, id);
                if (a != null) { await this.auditRepository.NoteAssetChange(companyId, a, AuditingActivity.Delete, madeBy); }
            }
            await base.Delete(companyId, ids,madeBy);
        }

        /// <summary>
        /// Sets the check-in status and holder, resets unseennotified, and changes the location
        /// only when locationId has a value, which is inlined as digits. A history row is added
        /// only if an asset row was updated, so an unknown id or an id from another company writes
        /// no history.
        /// </summary>
        public async Task UpdateCheckin(long companyId,long assetId, long? locationId,string checkinStatus, string checkedOutTo)
        {
            string cmdTxt = "UPDATE asset SET checkinstatus=@checkinstatus, unseennotified=@unseenNotified, checkedoutto=@checkedoutto, lastmodified=" + sqlFormatter.GetCurrentTime() + "";
            if (locationId.HasValue) { cmdTxt += ", locationid=" + locationId.Value.ToString(); }
            cmdTxt += " WHERE id=" + assetId.ToString() + " AND companyid=@companyId";
            using (DbConnection con = GetConnection())
            {
                int updated = await con.ExecuteAsync(cmdTxt, logger, new { checkedOutTo, checkinStatus, companyId, unseenNotified = false });
                if (updated > 0)
                {
                    // The CheckoutHistory object supplies every INSERT parameter by property name.
                    // @transactiontime is read from its TransactionTime, which this method does
                    // not set.
                    CheckoutHistory ch = new CheckoutHistory() { CheckinStatus = checkinStatus, Individual = checkedOutTo, LocationID = locationId, AssetID = assetId,CompanyID=companyId };
                    cmdTxt = "INSERT INTO checkouthistory (checkinstatus,individual,transactiontime,assetid, locationid, companyid) VALUES (@checkinstatus,@individual,@transactiontime,@assetid,@locationid, @companyid)";
                    await con.ExecuteAsync(cmdTxt, logger, ch);
                }

            }

        }

        /// <summary>
        /// Applies the same check-in change to every asset whose rfidtag or vtagid equals tagId
        /// exactly. The INSERT…SELECT then writes one history row per matching asset, so no match
        /// writes none and two matches write two. The asset's locationid stays unchanged;
        /// locationId only goes into the history rows.
        /// </summary>
        public async Task UpdateCheckin(long companyId, string tagId, long? locationId, string checkinStatus, string checkedOutTo)
        {
            using (DbConnection con = GetConnection())
            {
                string cmdTxt = "UPDATE asset SET checkinstatus=@checkinstatus, unseennotified=@unseenNotified, checkedoutto=@checkedoutto, lastmodified=" + sqlFormatter.GetCurrentTime() + " WHERE (rfidtag=@tagId or vtagid=@tagId) and companyid=@companyId";
                await con.ExecuteAsync(cmdTxt, logger, new { checkedOutTo, checkinStatus,tagId,companyId,unseenNotified = false });
                StringBuilder bldr= new StringBuilder("INSERT INTO checkouthistory (checkinstatus,individual,transactiontime,assetid, locationid, companyid) ")
                    .Append("select @checkinStatus, @checkedOutTo, ").Append(sqlFormatter.GetCurrentTime()).Append(", asset.id as assetid, @locationId as locationId, @companyId as companyId ")
                    .Append( "from asset where (rfidtag = @tagId or vtagid = @tagId) and companyid = @companyId");
                await con.ExecuteAsync(bldr.ToString(), logger, new { checkedOutTo, checkinStatus, tagId, locationId, companyId, unseenNotified = false });

            }

        }

        /// <summary>
        /// Both columns receive the same current-time expression. Resetting unseennotified re-arms
        /// the unseen alert for this asset.
        /// </summary>
        public async Task UpdateLastObservedTime(long companyId,long assetId)
        {
            string sql = string.Format("UPDATE asset SET lastmodified={0}, unseennotified=@unseenNotified, lastObservedTime={0} WHERE id={1} AND companyid=@companyId", sqlFormatter.GetCurrentTime(), assetId);
            using (DbConnection con = GetConnection())
            {
                await con.ExecuteAsync(sql, logger, new { unseenNotified = false, companyId });

            }

        }

        /// <summary>
        /// Records a sighting for every asset whose vtagid or rfidtag equals tagId. It returns the
        /// number of rows updated and optionally appends location history.
        /// </summary>
        public async Task<int> UpdateLocationByTagID(long companyId, string tagId, Location location, Reader reader, bool changePrimaryLocation, bool updateLastInventoried, bool updateLocationHistory, string madeBy)
        {
            try
            {
                // A null location stores "Missing" as the last observed location.
                string locationName = location == null ? "Missing" : location.Name;
                
                StringBuilder bldr = new StringBuilder();
                DynamicParameters dp = new DynamicParameters();
                bldr.Append(string.Format("UPDATE asset SET lastmodifiedby=@lastmodifiedby, lastobservedlocation=@lastobservedlocation, vtaglastmoved={0}, lastobservedtime={0},lastmodified={0}",  sqlFormatter.GetCurrentTime(), madeBy));
                dp.Add("lastmodifiedby", madeBy);
                // When changePrimaryLocation is set and location is null, locationid is written as
                // null.
                if (changePrimaryLocation)
                {
                    bldr.Append(",locationid=@locationid");
                    dp.Add("locationid", location?.ID);
                }
                bldr.Append(", unseennotified=@unseenNotified");
                dp.Add("unseenNotified", false);
                if (updateLastInventoried)
                {
                    bldr.Append(string.Format(",lastinventoried={0} ", sqlFormatter.GetCurrentTime()));
                }
                // The position type becomes 'Estimated' only for rows that have both a vtagid and
                // a nearestfixed; every other row gets 'Unknown'.
                bldr.Append(",vtagpositiontype=case when not vtagid is null and not nearestfixed is null then 'Estimated' else 'Unknown' end ");
                if (reader != null)
                {
                    // The reader's coordinates are copied only to assets with no nearestfixed.
                    // Assets positioned by a fixed tag keep their x, y and z.
                    bldr.Append(",vtagx=case when nearestfixed is null then @readerValleVikX else vtagx end ");
                    bldr.Append(",vtagy=case when nearestfixed is null then @readerValleVikY else vtagy end ");
                    bldr.Append(",vtagz=case when nearestfixed is null then @readerValleVikZ else vtagz end ");
                    dp.Add("readerValleVikX", reader.ValleVikX);
                    dp.Add("readerValleVikY", reader.ValleVikY);
                    dp.Add("readerValleVikZ", reader.ValleVikZ);
                    bldr.Append(",readerid=@readerId, vtaglastseen=@valleVikLastSeen ");
                    dp.Add("readerId", reader.ID);
                    // The last-seen time comes from the application clock, while the other time
                    // columns use the database's current time.
                    dp.Add("valleVikLastSeen",DateTimeOffset.Now);
                }
                bldr.Append(" WHERE (vtagid=@tagId or rfidtag=@tagId) and companyid=@companyId");
                dp.Add("tagId", tagId);
                dp.Add("companyId", companyId);
               
                using (DbConnection con = GetConnection())
                {
                    dp.Add("lastobservedlocation", locationName);
                    int count=await con.ExecuteAsync(bldr.ToString(), logger, dp);
                    logger.LogDebug(string.Format("AssetRepository.UpdateLocationByTagID. sql={0}. Count={1}", bldr.ToString(), count)); 
                    // History is appended only when requested and when a location is known. The
                    // INSERT…SELECT writes one row per matching asset, using the same tag match as
                    // the update.
                    if (updateLocationHistory && location!=null)
                    {
                        // This writes an error-level log line for one fixed tag id only; it does
                        // not change what is stored.
                        if(tagId== "00CE6E") { logger.LogError("#######################################UpdateLocationByTagID. Insert Into LocationHistory for Tag 00CE6E"); }
                        string insertSql = string.Format("insert into locationhistory (assetid, locationid, companyid, timeseen) select id, {0}, companyid, {1} from asset where (vtagid=@tagId or rfidtag=@tagId) and companyid={2};", location.ID, sqlFormatter.GetCurrentTime(), companyId);
                        await con.ExecuteAsync(insertSql, logger, new { tagId});

                    }

                    return count;

                }
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Updates one asset's observation fields by id. When requested, it moves its direct
        /// children and writes location history for the asset and its children. Each step opens its
        /// own connection without a transaction, so a failure partway leaves the earlier steps
        /// applied.
        /// </summary>
        public async Task UpdateLocation(long companyId,long assetId,long? locationId, long? readerId, bool changePrimaryLocation, bool updateLastInventoried,bool updateLocationHistory, string madeBy)
        {
            try
            {
                Location loc = null;
                if (locationId.HasValue)
                {
                    loc = await locationRepository.Get(companyId, locationId.Value);
                }
                string locationName = loc == null ? "Missing" : loc.Name;
                Asset asset = await this.Get(companyId, assetId);
                // A child asset writes no history of its own here; its history comes from its
                // parent's call below.
                bool bIsChildTag = asset.AssetParentID.HasValue;


                StringBuilder bldr = new StringBuilder();
                DynamicParameters dp = new DynamicParameters();
                bldr.Append(string.Format("UPDATE asset SET lastmodifiedby=@lastmodifiedby, lastobservedlocation=@lastobservedlocation, lastobservedtime={0},lastmodified={0}", sqlFormatter.GetCurrentTime(), madeBy));
                dp.Add("lastmodifiedby", madeBy);
                if (changePrimaryLocation)
                {
                    bldr.Append(",locationid=@locationid ");
                    dp.Add("locationid", locationId);
                }
                bldr.Append(", unseennotified=@unseenNotified ");
                dp.Add("unseenNotified", false);
                if (updateLastInventoried)
                {
                    bldr.Append(string.Format(",lastinventoried={0} ", sqlFormatter.GetCurrentTime()));
                }
                if (readerId.HasValue)
                {
                    bldr.Append(",readerid=@readerId, vtaglastseen=@valleVikLastSeen ");
                    dp.Add("readerId", readerId);
                    dp.Add("valleVikLastSeen", DateTimeOffset.Now);
                }
                // The asset and company ids are longs and are inlined as digits.
                bldr.Append("WHERE id=").Append(assetId).Append(" AND companyid=").Append(companyId);
                using (DbConnection con = GetConnection())
                {
                    dp.Add("lastobservedlocation", locationName);
                    await con.ExecuteAsync(bldr.ToString(), logger, dp);

                }
                // The children are moved to the same location, which may be null when locationId
                // is null.
                if (changePrimaryLocation)
                {
                    using (DbConnection con = GetConnection())
                    {
                        string sql = "update asset set locationid = @locationId where assetparentid=@parentId and companyid=@companyId";
                        await con.ExecuteAsync(sql, logger, new { locationId, parentId = assetId, companyId });
                    }
                }
                // For an asset without a parent, one LocationHistory row is written through the
                // repository. The SQL then adds one row per direct child, with the same
                // locationId, whether or not changePrimaryLocation was set.
                if (updateLocationHistory && !bIsChildTag)
                {
                    LocationHistory lh = new LocationHistory();
                    lh.LocationID = locationId;
                    lh.AssetID = assetId;
                    //stores a history of where the tag is
                    await this.locationHistoryRepository.Insert(companyId, lh, madeBy);
                    using (DbConnection con = GetConnection())
                    {
                        if(asset.ValleVikID=="00CE6E") { logger.LogError("####################################### aSSETrEPO.UpdateLocation. UPDATELOCATIONHISTORY ! for Tag 00CE6E"); }
                        await con.ExecuteAsync("insert into locationhistory (assetid, locationid, companyid) select asset.id, @locationId, asset.companyid from asset WHERE assetparentid=@parentId and asset.companyid=@companyId", logger, new { locationId, parentId = assetId, companyId });
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the asset's parent only; unlike Update, it does not copy the parent's location to
        /// the child.
        /// </summary>
        public async Task AssociateChild(long companyId,long assetId, long parentId)
        {
            string sql = string.Format("UPDATE asset SET lastmodified={2}, assetparentid={0} WHERE id={1} AND companyid=@companyId", parentId, assetId, sqlFormatter.GetCurrentTime());
            using (DbConnection con = GetConnection())
            {
                await con.ExecuteAsync(sql, logger, new { companyId });
            }
        }

        /// <summary>
        /// Returns direct children only, read from the view; grandchildren are not included.
        /// </summary>
        public async Task<List<Asset>> GetChildren(long companyId, long assetId)
        {
            string sql = string.Format("SELECT * FROM v_asset WHERE assetparentid={0} AND companyid=@companyId", assetId);
            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(sql, logger, new { companyId })).ToList();
            }
        }

        /// <summary>
        /// Gives every listed asset the same parent. An empty array returns before a connection is
        /// opened.
        /// </summary>
        public async Task SetChildren(long companyId, long[] assetIds, long parentId)
        {
            if (assetIds.Length == 0) { return; }
            using (DbConnection con = GetConnection())
            {
                string q = "update asset set assetparentid=@parentId, lastmodified=" + sqlFormatter.GetCurrentTime() + " WHERE asset.id " + this.sqlFormatter.GetIn(assetIds) + " AND asset.companyid=@companyId";
                await con.ExecuteAsync(q, logger, new { parentId = parentId, companyId});
            }
        }

        /// <summary>
        /// Clears the parent of the listed assets. The children keep whatever locationid they had.
        /// </summary>
        public async Task RemoveChildren(long companyId, long[] assetIds)
        {
            if (assetIds.Length == 0) { return; }
            using (DbConnection con = GetConnection())
            {
                string q = "update asset set assetparentid=null, lastmodified=" + sqlFormatter.GetCurrentTime() + " WHERE asset.id " + this.sqlFormatter.GetIn(assetIds) + " AND asset.companyid=@companyId";
                await con.ExecuteAsync(q, logger, new {assetIds, companyId});
            }
        }

        /// <summary>
        /// Builds the optional WHERE clause shared by GetReportCount and GetReportItems, adding
        /// parameters to dbArgs and joining conditions with "AND ". For example, only name "pump"
        /// with companyId 5 gives a name LIKE condition followed by the company condition. With no
        /// filters it returns an empty string, so the query has no WHERE.
        /// </summary>
        private string GetReportWhereString(long? companyId, string name, string location, string locationSite, string tagType, string assetType, string department, string disposalStatus, string checkinStatus,bool? missing,ref DynamicParameters dbArgs)
        {
       
            StringBuilder sb = new StringBuilder();
            // missing works as a three-way switch: true keeps only 'Missing' locations, false
            // excludes them, and null applies no location filter.
            if (missing.HasValue && missing.Value)
            {
                sb.Append(" v_asset.locationname = 'Missing' ");
            }
            else if (missing.HasValue && !missing.Value)
            {
                sb.Append(" v_asset.locationname <> 'Missing' ");
            }
            if (!string.IsNullOrWhiteSpace(name))
            {
                if (sb.Length > 0) {sb.Append("AND ");}
                sb.Append("v_asset.name ").Append(sqlFormatter.LikeOperator).Append(" @name ");
                dbArgs.Add("name", this.formatForLike( name));
            }
            if (!string.IsNullOrWhiteSpace(location))
            {
                
                if (sb.Length > 0) { sb.Append("AND "); }
                sb.Append("v_asset.locationname").Append(sqlFormatter.LikeOperator).Append(" @locationname ");
                dbArgs.Add("locationname", formatForLike(location));
                
            }
            if (!string.IsNullOrWhiteSpace(locationSite))
            {
                if (sb.Length > 0) { sb.Append("AND "); }
                sb.Append("v_asset.locationsite").Append(sqlFormatter.LikeOperator).Append(" @locationsite ");
                dbArgs.Add("locationsite", formatForLike(locationSite));
            }
            // Only the five listed labels add a condition. Any other non-blank tagType is silently
            // ignored.
            if (!string.IsNullOrWhiteSpace(tagType))
            {
                if (tagType == "Not Tagged")
                {
                    if (sb.Length > 0) { sb.Append("AND "); }
                    sb.Append("(v_asset.vtagid is null and v_asset.rfidtag is null and v_asset.vtaggpsdeviceid is null)");
                }
                else if (tagType == "Tagged")
                {
                    if (sb.Length > 0) { sb.Append("AND "); }
                    sb.Append("(vtaggpsdeviceid is not null or vtagid is not null or rfidtag is not null)");
                }
                else if (tagType == "GPS Tag")
                {
                    if (sb.Length > 0) { sb.Append("AND "); }
                    sb.Append("(vtaggpsdeviceid is not null)");
                }
                else if (tagType == "V-Tag")
                {
                    if (sb.Length > 0) { sb.Append("AND "); }
                    sb.Append("(vtagid is not null)");
                }
                else if (tagType == "Passive Tag")
                {
                    if (sb.Length > 0) { sb.Append("AND "); }
                    sb.Append("(rfidtag is not null)");
                }
            }
            if (!string.IsNullOrWhiteSpace(assetType))
            {
                if (sb.Length > 0) { sb.Append("AND "); }
                sb.Append("v_asset.assettype").Append(sqlFormatter.LikeOperator).Append(" @assetType ");
                dbArgs.Add("assetType", formatForLike(assetType));
            }
            if (!string.IsNullOrWhiteSpace(department))
            {
                if (sb.Length > 0) { sb.Append("AND "); }
                sb.Append("v_asset.departmentcode").Append(sqlFormatter.LikeOperator).Append(" @department ");
                dbArgs.Add("department", formatForLike(department));
            }
            // The disposal and check-in statuses are matched exactly, while name, location, site,
            // asset type and department use LIKE patterns from formatForLike.
            if (!string.IsNullOrWhiteSpace(disposalStatus))
            {
                
                if (sb.Length > 0) { sb.Append("AND "); }
                sb.Append(" v_asset.disposalstatus=@disposalStatus ");
                dbArgs.Add("disposalStatus", disposalStatus);
            }
            if (!string.IsNullOrWhiteSpace(checkinStatus))
            {
                if (sb.Length > 0) { sb.Append("AND "); }
                sb.Append(" v_asset.checkinStatus=@checkinStatus ");
                dbArgs.Add("checkinStatus", checkinStatus);
            }
            if (companyId.HasValue)
            {
                if (sb.Length > 0) { sb.Append("AND "); }
                sb.Append(" v_asset.companyid=@companyId ");
                dbArgs.Add("companyId", companyId.Value);
            }
            StringBuilder bldr = new StringBuilder();
            if (sb.Length>0)
            {
                bldr.Append(" WHERE ").Append(sb.ToString());
                return bldr.ToString();
            }
            return string.Empty;
        }
        public async Task<int> GetReportCount(long? companyId, string name, string location, string locationSite,string tagType, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            DynamicParameters dbArgs = new DynamicParameters();
            StringBuilder bldr = new StringBuilder("SELECT count(id) FROM v_asset ")
                .Append(GetReportWhereString(companyId, name, location, locationSite, tagType, assetType, department, disposalStatus, checkinStatus, missing, ref dbArgs));
            using (DbConnection con = GetConnection())
            {
                // QuerySingleAsync expects exactly one row back, which count always returns.
                return await con.QuerySingleAsync<int>(bldr.ToString(), logger,dbArgs);
            }

        }

        /// <summary>
        /// Returns only the children of top-level assets, with the parents filtered out in memory
        /// after GetAll. It runs one extra query per parent. companyId must have a value, because
        /// GetChildren is given companyId.Value.
        /// </summary>
        public async Task<List<Asset>> GetAssetChildren(long? companyId, string name)
        {
            List<Asset> toReturn = new List<Asset>();
            List<Asset> parents = await GetAll(companyId, name);
            parents = parents.Where(p => !p.AssetParentID.HasValue).ToList();
            for (int i=0;i< parents.Count;i++)
            {
                Asset v = parents[i];
                List<Asset> manyChildren=await GetChildren(companyId.Value, v.ID.Value);
                toReturn.AddRange(manyChildren);
            }
            return toReturn;
        }


       /// <summary>
       /// Shares GetReportWhereString with GetReportCount, so the count and the listed rows always
       /// use the same filter. Only this method adds ordering.
       /// </summary>
       public async Task<List<Asset>> GetReportItems(long? companyId, string name, string location, string locationSite, string tagType, string assetType, string department, string disposalStatus, string checkinStatus, bool? missing)
        {
            DynamicParameters dbArgs = new DynamicParameters();
            StringBuilder bldr = new StringBuilder("SELECT * FROM v_asset ")
                .Append(GetReportWhereString(companyId, name, location, locationSite, tagType, assetType, department, disposalStatus, checkinStatus, missing, ref dbArgs))
                .Append(GetOrderString());
           
            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger,dbArgs)).ToList();
            }

        }

        /// <summary>
        /// Returns the lowest battery levels first, with null levels excluded, limited to count
        /// rows by GetLimitX.
        /// </summary>
        public async Task<List<ValleVikBattery>> GetBatteryLevels(long? companyId, int count)
        {
            string sql = "select vtagid, batterylevel FROM v_vallevik WHERE not batterylevel is null order by batterylevel ASC";
            sql = sqlFormatter.GetLimitX(sql, count);
            using (DbConnection con = GetConnection())
            {
                return (await con.QueryAsync<ValleVikBattery>(sql, logger)).ToList();
            }
        }

        /// <summary>
        /// Returns every asset whose nearestfixed equals the given id exactly, ordered by name in
        /// descending order.
        /// </summary>
        public async Task<List<Asset>> NearestToFixed(long? companyId, string vallevikId)
        {
            DynamicParameters args = new DynamicParameters();

            string searchWhere = string.Format(" nearestfixed=@valleVikID");
            args.Add("valleVikID", vallevikId);

            return await GetAllCustom(companyId, null, "name", DESCDIR,searchWhere,args);

        }


       

        /// <summary>
        /// Only stamps the seen, observed, modified and moved times for the matching vtagid; the
        /// position columns are left untouched.
        /// </summary>
        public async Task UpdateTagPositionSimple(long companyId, TagMovement tm)
        {
            using (DbConnection con = GetConnection())
            {
                string time = sqlFormatter.GetCurrentTime();
               
                string q = string.Format("UPDATE asset set vtaglastseen={0}, lastobservedtime={0},lastmodified={0},vtaglastmoved={0} WHERE vtagid=@TagID", time);
                await con.ExecuteAsync(q, logger, new { tm.TagID });
            }
        }

        /// <summary>
        /// Stores the battery level and the seen and observed times but not lastmodified, so
        /// GetChangedAssets does not pick up this change.
        /// </summary>
        public async Task UpdateBatteryLevel(string tagId, double batteryLevel)
        {
            using (DbConnection con = GetConnection())
            {
                string time = sqlFormatter.GetCurrentTime();

                string q = string.Format("UPDATE asset set vtaglastseen={0},lastobservedtime={0}, batterylevel=@batteryLevel WHERE vtagid=@TagID",time);
                await con.ExecuteAsync(q, logger, new { TagID = tagId, batteryLevel });
            }
        }

        /// <summary>
        /// Writes a tag position report onto the asset with a matching vtagid in the company and
        /// returns the number of rows changed. Any exception also yields 0, so callers cannot tell
        /// a failure from a tag that matched nothing.
        /// </summary>
        public async Task<int> UpdateTagPosition(long companyId, TagMovement tm, FixedValleVik fixedValleVik, Location location,bool updateLocationHistory)
        {
            try
            {
                using (DbConnection con = GetConnection())
                {
                    string time = sqlFormatter.GetCurrentTime();
                    string locationName = location == null ? "Missing" : location.Name; 
                    string qParams = "";
                    // With no ReaderID, the reader is looked up by the gateway's physical id
                    // within the company. If no reader has that id, readerid becomes null.
                    if (tm.ReaderID.HasValue)
                    {
                        qParams = "readerid=@ReaderID ";
                    }
                    else
                    {
                        qParams = "readerid=(select id from reader where physicalid=@GatewayID and companyid=@companyId) ";
                    }
                    string q = string.Format("UPDATE asset set vtagtype=@ValleVikType,unseennotified=@unseenNotified,vtagpositiontype=@PositionType, vtaglastseen={0}, lastobservedtime={0},lastmodified={0},lastInventoried={0},vtaglastmoved={0},nearestfixed=@NearestFixed, vtagx=@ValleVikX,vtagy=@ValleVikY,vtagz=@ValleVikZ,locationid=@locationId, lastobservedlocation=@LocationName, " + qParams + "WHERE vtagid=@TagID and companyid=@companyId", time);

                    // The coordinates come from fixedValleVik; a null fixedValleVik writes null x,
                    // y and z. A null location writes a null locationid and "Missing".
                    int rowCount = await con.ExecuteAsync(q, logger, new { unseenNotified = false, tm.ValleVikType, fixedValleVik?.ValleVikX, fixedValleVik?.ValleVikY, fixedValleVik?.ValleVikZ, tm.NearestFixed, tm.TagID, tm.ReaderID, locationId = location?.ID, GatewayId = tm.GatewayID, PositionType = tm.PositionType,LocationName=locationName, fixedValleVik, companyId});
                    if (updateLocationHistory)
                    {
                        if(tm.TagID == "00CE6E") { logger.LogError("#######################################Insert Into LocationHistory for Tag 00CE6E"); }
                        // The history row takes its location from the fixed tag named by the
                        // asset's nearestfixed, not from the location argument. tm is the
                        // parameter object, so @TagID and @CompanyId are read from its properties.
                        await con.ExecuteAsync("insert into locationhistory (assetid, locationid, companyid) select asset.id, fixedvtag.locationid, asset.companyid from asset left join fixedvtag on fixedvtag.vtagid=asset.nearestfixed and fixedvtag.companyid=asset.companyid where asset.vtagid=@TagID and asset.companyid=@CompanyId",logger,tm);
                    }

                    return rowCount;
                }
            } catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// Applies a sensor reading to the asset with a matching vtagid in the company and returns
        /// the rows changed, or 0 on any exception. The reading supplies the type, battery,
        /// position confidence and nearest fixed tag.
        /// </summary>
        public async Task<int> Update(long companyId,SensorReading sr, bool updateLocationHistory)
        {
            try
            {
                using (DbConnection con = GetConnection())
                {
                    // CompanyID is set on the reading first because the history insert below binds
                    // sr itself as its parameter object.
                    sr.CompanyID = companyId;
                    string time = sqlFormatter.GetCurrentTime();
                    string nearestFixed = sr.NearestFixed;
                    string locationid = "locationid=(select locationid from fixedvtag where vtagid=@FixedValleVik and companyid=@CompanyID), ";
                    string locationName = "lastobservedlocation=(select locationname from v_fixedvtag where vtagid=@FixedValleVik and companyid=@CompanyID), ";
                    // With no nearest fixed tag, the location and its name come from the gateway's
                    // reader, and only when the asset has no location yet. Otherwise both come
                    // from the fixed tag's row.
                    if(string.IsNullOrWhiteSpace(sr.NearestFixed))
                    {
                        locationid = "locationid=case when locationid is null then (select locationid from reader where physicalid=@GatewayID and companyid=@CompanyID) else locationid end,";
                        locationName = "lastobservedlocation=case when locationid is null then (select locationname from v_reader where physicalid=@GatewayID and companyid=@CompanyID) else lastobservedlocation end, ";
                    }
                    string vtagXSql = "";
                    string vtagYSql = "";
                    string vtagZSql = "";
                    // Coordinates are copied from the fixed tag only when a nearest fixed id is
                    // given. Without one, x, y and z keep their stored values.
                    if (!string.IsNullOrEmpty(nearestFixed))
                    {
                        vtagXSql = "vtagx=(select vtagx from fixedvtag where vtagid=@FixedValleVik and companyid=@CompanyID), ";
                        vtagYSql = "vtagy=(select vtagy from fixedvtag where vtagid=@FixedValleVik and companyid=@CompanyID), ";
                        vtagZSql = "vtagz=(select vtagz from fixedvtag where vtagid=@FixedValleVik and companyid=@CompanyID), ";
                    }
                    // ReaderID is used when present; otherwise the reader is looked up by gateway
                    // physical id, as in UpdateTagPosition.
                    string readerIdSql = sr.ReaderID.HasValue ? "readerid=@ReaderID " : "readerid=(select id from reader where physicalid=@GatewayID and companyid=@companyId) ";
                    string q = string.Format("UPDATE asset set unseennotified=@unseenNotified, vtagtype=@ValleVikType, vtagpositiontype=@LocationConfidence,vtaglastseen={0},batterylevel=@BatteryVolts,lastinventoried={0},lastobservedtime={0},lastmodified={0},NearestFixed=@NearestFixed, " + locationid + locationName + vtagXSql + vtagYSql + vtagZSql + readerIdSql + "WHERE vtagid=@ValleVikID and companyid=@CompanyID", time);
                    int rowCount = await con.ExecuteAsync(q, logger, new { unseenNotified = false, sr.CompanyID, sr.ValleVikType, sr.BatteryVolts, sr.X, sr.Y, sr.Z, sr.NearestFixed, sr.ValleVikID, sr.GatewayID, sr.ReaderID, sr.LocationConfidence, FixedValleVik = nearestFixed });
                    if (updateLocationHistory)
                    {
                        if(sr.ValleVikID== "00CE6E") { logger.LogError("#######################################Insert SensorReading.. Into LocationHistory for Tag 00CE6E"); }
                        await con.ExecuteAsync("insert into locationhistory (assetid, locationid, companyid) select asset.id, fixedvtag.locationid, asset.companyid from asset left join fixedvtag on fixedvtag.vtagid=asset.nearestfixed and fixedvtag.companyid=asset.companyid where asset.vtagid=@ValleVikID and asset.companyid=@CompanyID",logger,sr);
                    }

                    return rowCount;

                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns true when a trivial query runs. A connection or query failure throws instead, so
        /// false is never returned.
        /// </summary>
        public async Task<bool> TestDB()
        {
            using (DbConnection con = GetConnection())
            {
                await con.ExecuteAsync("SELECT 1",logger);
                return true;
            }
        }

        /// <summary>
        /// Selects assets that have a non-empty GPS device id and whose deviceregistered flag is
        /// false or null.
        /// </summary>
        public async Task<List<Asset>> GetUnRegisteredVTags(long? companyId, string valleVikType)
        {
           
            using (DbConnection con = GetConnection())
            {
                string sql = string.Format("SELECT * FROM v_asset WHERE (deviceregistered=@registered or deviceregistered is null) and {0} > 0", sqlFormatter.GetLength("vtaggpsdeviceid"));
                return (await con.QueryAsync<Asset>(sql, logger, new { ValleVikType = valleVikType, registered = false})).ToList();
            }

        }

        /// <summary>
        /// Matches the GPS device id without regard to case and returns the first row, or null when
        /// there is no match.
        /// </summary>
        public async Task<Asset> GetByValleVikGPSDeviceID(long? companyId, string deviceID)
        {
            using (DbConnection con = GetConnection())
            {
                string sql = string.Format("select * from v_asset where {0}=@deviceID", sqlFormatter.GetLowerCase("vtaggpsdeviceid"));
                sql = sqlFormatter.GetLimitX(sql, 1);
                return (await con.QueryFirstOrDefaultAsync<Asset>(sql, logger, new { deviceID = deviceID?.ToLower() }));

            }

        }

        /// <summary>
        /// Proposes the next free serial name, starting from the stored current serial. It only
        /// reads, so the stored serial is not advanced.
        /// </summary>
        public async Task<string> GetCurrentAssetNameSerial(long companyId)
        {
            ApplicationSetting appSetting = await applicationSettingRepository.GetMostRecent(companyId);
            int serialNumber = appSetting.CurrentAssetNameSerial;
            using (DbConnection con = GetConnection())
            {
                string s=await GetCurrentAssetNameSerial(companyId, appSetting, serialNumber, con);
                return s;
            }

        }

        /// <summary>
        /// Tries prefix plus the zero-padded serial, counting up until GetByName finds no asset.
        /// For example, with prefix "AS", length 5 and fromSerial 7, it tries AS00007, then
        /// AS00008, and so on. A length below 1 means 5 digits, and serials longer than the length
        /// are not cut, so 123456 stays six digits.
        /// </summary>
        public async Task<string> GetCurrentAssetNameSerial(long companyId, ApplicationSetting applicationSetting, int fromSerial, DbConnection con, DbTransaction transaction=null)
        {
            string prefix = applicationSetting.AssetNameSerialPrefix;
            int maxDigits = applicationSetting.AssetNameSerialLength < 1 ? 5 : applicationSetting.AssetNameSerialLength;
            int serialNumber = fromSerial;
            string assetName;
            while (true)
            {
                string ser = serialNumber.ToString();
                string num = ser.PadLeft(maxDigits, '0');
                assetName = prefix + num;
                if (await this.GetByName(companyId, assetName, con, transaction) == null) { serialNumber++;  break; }
                serialNumber++;
            }
            return assetName;

        }

        /// <summary>
        /// Returns assets whose reader lies on the given map site and whose vtagz equals oldNumber.
        /// Because of the WHERE condition on reader.mapsiteid, assets without a reader are excluded
        /// despite the LEFT JOIN.
        /// </summary>
        public async Task<List<Asset>> getRenumberableAssets(long company,long mapSiteID, int oldNumber)
        {
            using (DbConnection con = GetConnection())
            {
                StringBuilder bldr = new StringBuilder();
                bldr.Append("select v_asset.* from v_asset ");
                bldr.Append("LEFT JOIN reader on v_asset.readerid=reader.id ");
                bldr.Append("WHERE reader.mapsiteid=@mapSiteID ");
                bldr.Append("AND v_asset.vtagz=@floorLevel ");
                bldr.Append("AND v_asset.companyid=" + company);
                return (await con.QueryAsync<Asset>(bldr.ToString(), logger, new {mapSiteID = mapSiteID, floorLevel = oldNumber })).ToList();
            }
        }
    }
}
