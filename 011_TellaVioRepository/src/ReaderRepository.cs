/*
 * Reads and writes reader rows for many companies. Most lookups start from the base class's
 * SelectSection, add WHERE filters and map rows to Reader through query extensions that also take
 * the logger. Company ids are appended to the SQL as numbers, and several text lookups lower both
 * the column and the parameter so that matches ignore case. The gateway upkeep methods count
 * matching rows first, then run an INSERT or an UPDATE on the same open connection. Inserting a
 * passive reader first runs a seat check, which reads licence settings from the injected setting
 * repository and can throw before any row is written.
 */
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class ReaderRepository : RepositoryBase<Reader>, IReaderRepository
    {
        /// <summary>
        /// Source of the licence reader limit and the evaluation flag; only SeatsAvailable reads
        /// it.
        /// </summary>
        private readonly IApplicationSettingRepository applicationSettingRepository;

        public ReaderRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, IApplicationSettingRepository applicationSettingRepository, ILogger<ReaderRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
            this.applicationSettingRepository = applicationSettingRepository;
        }

        public override string[] SearchColumns { get { return new string[] { "name", "readermodel", "physicalid" }; } }
        public override string TableName { get { return "reader"; } }
        /// <summary>
        /// The queries in GetBySite and GetChangedBySite also select from v_reader, while every raw
        /// write in this class targets the reader table.
        /// </summary>
        public override string SelectTableName { get { return "v_reader"; } }
        public override string DefaultOrderColumn { get { return "id"; } }
        public override string DefaultOrderDirection { get { return "desc"; } }
        /// <summary>
        /// Id is not in this list, while lastmodified and lastmodifiedby are. This fits the Insert
        /// and Update overrides, which stamp those two fields on the entity before calling the
        /// base.
        /// </summary>
        public override string[] Columns
        {
            get
            {
                return new string[]{   "name","readermodel",
                                "radsmodeenabled","ipaddress","port",
                                "username","password",
                                "devicesettings","connectionstatus","usewithservice",
                                "vtagx","vtagy","vtagz","vtaggpsgatewayid",
                                "locationid", "assetmovedalertingactionid",
                                "securityindicationalertingactionid",
                                "lowbatteryalertingactionid",
                                "sensorthresholdalertingactionid",
                                "innerdirectionalertingactionid",
                                "outerdirectionalertingactionid",
                                "readerdisconnectedalertingactionid",
                                "mapsiteid", "deviceregistered",
                                "lastmodifiedby", "physicalid",
                                "lastseen","lastmodified",
                                "companyid","mqttcontroltopic"};
            }
        }


        /// <summary>
        /// Returns the company's readers whose usewithservice matches serviceName, ignoring case:
        /// the formatter lowers the column in SQL and the parameter is lowered in C#. A null
        /// serviceName stays null, and because comparing with NULL is never true in SQL, that call
        /// returns an empty list.
        /// </summary>
        public async Task<List<Reader>> GetAllByService(long companyId, string serviceName)
        {
            StringBuilder sqlString = new StringBuilder();

            sqlString.Append(SelectSection)
                .Append(" WHERE (")
                .Append(sqlFormatter.GetLowerCase("usewithservice"))
                .Append("=@serviceName) ")
                .Append("AND companyid=").Append(companyId);

            using (DbConnection conn = GetConnection())
            {
                // ToList runs on the awaited results before the using block disposes the
                // connection.
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger, new { serviceName = serviceName?.ToLower() })).ToList();
            }
        }

        /// <summary>
        /// Compares username and password exactly as stored, with no lowering and no company
        /// filter. Returns the first matching reader, or null when none matches.
        /// </summary>
        public async Task<Reader> GetByUsernamePassword(string username, string password)
        {
           
            using (var conn = GetConnection())
            {
                StringBuilder sqlString = new StringBuilder();

                sqlString.Append(SelectSection)
                   .Append(" WHERE username=@username and password=@password");

                return await conn.QueryFirstOrDefaultAsync<Reader>(sqlString.ToString(), logger, new
                {
                    username = username,
                    password = password,
                });
            }
        }

        /// <summary>
        /// Uses the same service and company match as GetAllByService, narrowed to rows whose
        /// lastmodified is strictly later than lastChecked. Passing the time of the previous poll
        /// therefore returns only rows changed since then.
        /// </summary>
        public async Task<List<Reader>> GetAllByServiceModified(long companyId, string serviceName, DateTimeOffset lastChecked)
        {
            StringBuilder sqlString = new StringBuilder();

            sqlString.Append(SelectSection)
                .Append(" WHERE (").Append(sqlFormatter.GetLowerCase("usewithservice")).Append("=@serviceName and lastmodified>@lastChecked ")
                .Append("AND companyid=").Append(companyId).Append(") ");

            using (DbConnection conn = GetConnection())
            {
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger, new { serviceName = serviceName?.ToLower(), lastChecked })).ToList();
            }
        }

        /// <summary>
        /// Looks up physicalid ignoring case across all companies. A null serialNumber stays null,
        /// matches nothing and yields null.
        /// </summary>
        public async Task<Reader> GetByGatewaySerial(string serialNumber)
        {
            StringBuilder sqlString = new StringBuilder();

            sqlString.Append(SelectSection).Append(" WHERE (").Append(sqlFormatter.GetLowerCase("physicalid")).Append("=@serialNumber) ");

            using (DbConnection conn = GetConnection())
            {
                return await conn.QueryFirstOrDefaultAsync<Reader>(sqlString.ToString(), logger, new { serialNumber = serialNumber?.ToLower() });
            }
        }

        /// <summary>
        /// Unlike GetByGatewaySerial, this lookup is limited to one company. physicalId is lowered
        /// without a null check, so a null id throws NullReferenceException before the query is
        /// sent.
        /// </summary>
        public async Task<Reader> GetByPhysicalID(long companyId, string physicalId)
        {
            StringBuilder sqlString = new StringBuilder();

            sqlString.Append(SelectSection)
                    .Append(" WHERE ").Append(sqlFormatter.GetLowerCase("physicalid")).Append("=@name AND companyid=").Append(companyId);

            using (DbConnection conn = GetConnection())
            {
                return await conn.QueryFirstOrDefaultAsync<Reader>(sqlString.ToString(), logger, new { name = physicalId.ToLower() });
            }
        }

        /// <summary>
        /// Matches name within one company, ignoring case. As in GetByPhysicalID, a null name
        /// throws NullReferenceException at ToLower.
        /// </summary>
        public async Task<Reader> GetByName(long companyId, string name)
        {
            StringBuilder sqlString = new StringBuilder();
            sqlString.Append(SelectSection)
                    .Append(" WHERE ").Append(sqlFormatter.GetLowerCase("name")).Append("=@name")
                    .Append(" AND companyid=").Append(companyId);

            using (DbConnection conn = GetConnection())
            {
                return await conn.QueryFirstOrDefaultAsync<Reader>(sqlString.ToString(), logger, new { name = name.ToLower() });
            }
        }

        /// <summary>
        /// A gateway is any reader whose readermodel is one of four fixed model strings. A null
        /// companyId returns the gateways of every company.
        /// </summary>
        public async Task<List<Reader>> GetGateways(long? companyId)
        {
            StringBuilder sqlString = new StringBuilder();
            // The parentheses keep the OR group together, so the AND companyid appended later
            // applies to all four models.
            sqlString.Append(SelectSection)
                    .Append(" WHERE (readermodel='InfinID VG200-1' or readermodel='InfinID VG100-1' or readermodel='InfinID VGGPS100-1' or readermodel='InfinID VGGPS200-1') ");

            if (companyId.HasValue)
            {
                sqlString.Append(" AND companyid=").Append(companyId);
            }
            using (DbConnection conn = GetConnection())
            {
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger)).ToList();
            }
        }



        /// <summary>
        /// The inverse of GetGateways: readers whose model is none of the same four strings. A row
        /// with a null readermodel makes each NOT comparison unknown in SQL, so such rows are left
        /// out.
        /// </summary>
        public async Task<List<Reader>> GetPassiveReaders(long? companyId)
        {
            StringBuilder sqlString = new StringBuilder();
            sqlString.Append(SelectSection)
                    .Append(" WHERE (not readermodel='InfinID VG200-1' and not readermodel='InfinID VG100-1' and not readermodel='InfinID VGGPS100-1' and not readermodel='InfinID VGGPS200-1') ");

            if (companyId.HasValue)
            {
                sqlString.Append(" AND companyid=").Append(companyId);
            }
            using (DbConnection conn = GetConnection())
            {
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger)).ToList();
            }
        }

        /// <summary>
        /// Returns the company's gateways of two of those models that are either assigned to
        /// serviceName or not assigned at all (null or zero length). Here the service is compared
        /// as stored, without lowering.
        /// </summary>
        public async Task<List<Reader>> GetGatewaysByService(long companyId, string serviceName)
        {
            StringBuilder sqlString = new StringBuilder();
            sqlString.Append(SelectSection)
                    .Append(" WHERE (readermodel='InfinID VG100-1' or readermodel='InfinID VGGPS100-1') AND (usewithservice=@serviceName OR usewithservice is null OR ")
                    .Append(sqlFormatter.GetLength("usewithservice")).Append(" = 0) AND companyid=").Append(companyId);

            using (DbConnection conn = GetConnection())
            {
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger, new { serviceName })).ToList();
            }
        }

        /// <summary>
        /// Readers whose radsmodeenabled is null or false, optionally limited to one company. False
        /// is passed as a parameter, so the provider maps it to the database's boolean type.
        /// </summary>
        public async Task<List<Reader>> GetServerReaders(long? companyId)
        {
            StringBuilder sqlString = new StringBuilder();
            sqlString.Append(SelectSection)
                    .Append(" WHERE (radsmodeenabled is null or radsmodeenabled = @norads) ");

            if (companyId.HasValue)
            {
                sqlString.Append(" AND companyid=").Append(companyId);
            }
            using (DbConnection conn = GetConnection())
            {
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger, new { norads = false })).ToList();
            }
        }

        /// <summary>
        /// Sets connectionstatus to Up or Down and records serviceName as the modifier. Only Up
        /// also stamps lastseen, so Down keeps the last time the reader was seen. Returns the
        /// affected row count, which is 0 when no reader has that id.
        /// </summary>
        public async Task<int> UpdateConnectionStatus(long readerId, bool up, string serviceName)
        {
            StringBuilder sqlString = new StringBuilder();

            string connectionStatus = up ? "Up" : "Down";
            // The leading comma lets this fragment follow lastmodifiedby directly. When the
            // fragment is empty, the statement is still valid.
            string lastSeen = up ? ", lastseen=" + sqlFormatter.GetCurrentTime(addUTCOffset: false) : "";
            sqlString.Append($"UPDATE reader SET connectionstatus=@connectionstatus, lastmodifiedby=@serviceName {lastSeen} WHERE id=@id");

            using (DbConnection conn = GetConnection())
            {
                return await conn.ExecuteAsync(sqlString.ToString(), logger, new { id = readerId, connectionstatus = connectionStatus, serviceName });
            }
        }

        /// <summary>
        /// used by ADS to record last seen time.
        /// </summary>
        public async Task DirectGatewayUpdate(long companyId, string physicalID,string readerModel)
        {
            using (DbConnection conn = GetConnection())
            {
                // The formatter returns SQL text that is inlined into the statement rather than
                // bound as a parameter.
                string currTime = sqlFormatter.GetCurrentTime(addUTCOffset: false);
                // A missing model defaults to one of the two models GetGatewaysByService looks
                // for, so such gateways can appear there.
                if (readerModel == null)
                {
                    readerModel = "InfinID VG100-1";
                }
                // Checks for the physicalid within the company. A new row uses the physical id as
                // both name and physicalid and gets a model and lastseen. An existing row only has
                // lastseen refreshed and keeps its model.
                int count = await conn.ExecuteScalarAsync<int>($"SELECT count(id) from reader where physicalid=@PhysicalID and companyid={companyId}", logger, new { PhysicalID = physicalID });
                string sql = count == 0
                        ? $"INSERT INTO reader (name,readermodel,physicalid,lastseen,companyid) VALUES (@PhysicalID, @ReaderModel, @PhysicalID,{currTime},@CompanyID)"
                        : $"UPDATE reader SET lastseen={currTime} WHERE PhysicalID=@PhysicalID AND companyid=" + companyId.ToString();
                await conn.ExecuteAsync(sql, logger, new { PhysicalID = physicalID, ReaderModel = readerModel, CompanyID= companyId });
            }

        }


        /// <summary>
        /// used by ADS to record last seen time.
        /// </summary>
        public async Task DirectGatewayUpdate(long companyId, long readerId)
        {
            using (DbConnection conn = GetConnection())
            {
                string currTime = sqlFormatter.GetCurrentTime(addUTCOffset: false);
                // Refreshes lastseen only when the id also belongs to companyId. No row is created
                // when nothing matches.
                string sql = $"UPDATE reader SET lastseen={currTime} WHERE id=" + readerId.ToString()+ " AND companyid="+ companyId.ToString();
                await conn.ExecuteAsync(sql, logger);
            }

        }

        /// <summary>
        /// This is only used by ADS discovery to allow us to populate readers and password details for our V2 Gateways.
        /// </summary>
        public async Task AddOrUpdateGatewayV2(long companyId, string physicalId,string username,string password)
        {
            using (DbConnection conn = GetConnection())
            {
                var readerModel = "InfinID VG200-1";
                int count =  await conn.ExecuteScalarAsync<int>("SELECT count(id) from reader where physicalid=@physicalId", logger, new { physicalId });
                // A new row takes the physical id as its name. An existing row has its model set
                // to the V2 model and its username and password replaced.
                string sql = count == 0
                        ? $"INSERT INTO reader (name,readermodel,physicalid,username,password,companyid) VALUES (@physicalId, @readerModel, @physicalId,@username,@password,@companyId)"
                        : $"UPDATE reader SET readermodel=@readerModel, username=@username, password=@password WHERE PhysicalID=@PhysicalID AND companyid=" + companyId.ToString();
                await conn.ExecuteAsync(sql, logger, new { physicalId=physicalId,readerModel=readerModel ,username=username,password=password, companyId=companyId });
            }

        }

        /// <summary>
        /// Registers or refreshes a BLE gateway with the same count-then-insert-or-update flow and
        /// a fixed model. createdByAms only decides usewithservice on insert: NULL when true, the
        /// physical id otherwise. Updates in both cases just refresh lastseen.
        /// </summary>
        public async Task InsertBleGateway(long companyId, string physicalID,bool createdByAms)
        {
            using (DbConnection conn = GetConnection())
            {
                var currTime = sqlFormatter.GetCurrentTime(addUTCOffset: false);
                string readerModel = "InfinID BLE";
                int count = await conn.ExecuteScalarAsync<int>("SELECT count(id) from reader where physicalid=@PhysicalID", logger, new { PhysicalID = physicalID });

                string sql;

                if (createdByAms)
                {
                    sql = count == 0
                    ? $"INSERT INTO reader (name,readermodel,usewithservice,physicalid,lastseen,companyid) VALUES (@PhysicalID, @ReaderModel, NULL, @PhysicalID,{currTime},@companyId)"
                    : $"UPDATE reader SET lastseen={currTime} WHERE PhysicalID=@PhysicalID AND companyId=@companyId";
                } else
                {
                    sql = count == 0
                    ? $"INSERT INTO reader (name,readermodel,usewithservice,physicalid,lastseen,companyId) VALUES (@PhysicalID, @ReaderModel, @PhysicalID, @PhysicalID,{currTime},@companyId)"
                    : $"UPDATE reader SET lastseen={currTime} WHERE PhysicalID=@PhysicalID AND companyId=@companyId";
                }

                await conn.ExecuteAsync(sql, logger, new { PhysicalID = physicalID, ReaderModel = readerModel, companyId = companyId });
            }
        }



        /// <summary>
        /// Joins each reader to the map areas whose floorlevel equals the reader's vtagz. The OR
        /// keeps readers without a vtagz. A reader whose floor level is shared by several areas of
        /// the site can appear once per matching area. GetOrderString supplies the sort.
        /// </summary>
        public async Task<List<Reader>> GetBySite(long mapSiteId)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sqlString = new StringBuilder();

                sqlString.Append("SELECT v_reader.* FROM v_reader ")
                    .Append(" LEFT JOIN maparea on v_reader.vtagz=maparea.floorlevel WHERE (maparea.mapsiteid="+ mapSiteId.ToString() + " OR v_reader.vtagz is null) ");
                sqlString.Append(GetOrderString());
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger)).ToList();
            }
        }


        /// <summary>
        /// Uses the same site filter as GetBySite, further limited to readers seen after
        /// lastChecked. lastseen passes through the formatter's GetColumnAtUtcTime before it is
        /// compared with the DateTimeOffset parameter.
        /// </summary>
        public async Task<List<Reader>> GetChangedBySite(long mapSiteId, DateTimeOffset lastChecked)
        {
            using (DbConnection conn = GetConnection())
            {
                StringBuilder sqlString = new StringBuilder();

                sqlString.Append("SELECT v_reader.* FROM v_reader ")
                    .Append(" LEFT JOIN maparea on v_reader.vtagz=maparea.floorlevel WHERE (maparea.mapsiteid=").Append(mapSiteId).Append(" OR v_reader.vtagz is null) AND ")
                    .Append(sqlFormatter.GetColumnAtUtcTime("v_reader.lastseen")).Append(" > @lastChecked ")
                    .Append(GetOrderString());
                return (await conn.QueryAsync<Reader>(sqlString.ToString(), logger, new { lastChecked })).ToList();

            }
        }

        /// <summary>
        /// Passive readers must pass the licence seat check first, which throws
        /// TellaVioLicenseException when no seat is left.
        /// </summary>
        public override async Task<long> Insert(long companyId, Reader t, string madeBy)
        {
            
            // Only passive readers count against the licence. SeatsAvailable throws before the
            // entity is stamped or written, so a refused insert leaves both the entity and the
            // table unchanged.
            if(t.IsPassiveReader)
            {
                await SeatsAvailable();
            }
            t.LastModifiedBy = madeBy;
            // DateTimeOffset.Now is the server's local time with its offset, and it overwrites any
            // value the caller set.
            t.LastModified = DateTimeOffset.Now;
            return await base.Insert(companyId, t, madeBy);
        }

        /// <summary>
        /// Adds readers whose model fails the LIKE pattern to active scanners, and throws once that
        /// total reaches the limit. A limit of -1 or an evaluation licence skips the refusal.
        /// Example: with a limit of 10, 7 such readers and 3 active scanners, 10 &gt;= 10, so the
        /// insert is refused.
        /// </summary>
        private async Task SeatsAvailable ()
        {
            var allowedReaders = await applicationSettingRepository.GetLicenseReaders();
            var eval = await applicationSettingRepository.GetEvaluation();
            using (var conn = GetConnection())
            {
                // UNION ALL keeps both counts even when they are equal, which plain UNION would
                // merge into one. SUM then adds them into a single total.
                var currentReaders = await conn.ExecuteScalarAsync<int>("select sum(tbl.tab) as total from (select count(b.id) as tab from reader b where not readermodel like '%InfinID%' union all select count(a.id) as tab from scanner a WHERE inactive=@inactive) as tbl", logger, new { inactive = false });
                if(allowedReaders != -1 && currentReaders >= allowedReaders && !eval)
                {
                    throw new TellaVioLicenseException($"Current TellaVio license only allows for {allowedReaders} readers");
                }
            }
        }

        /// <summary>
        /// Stamps the modifier and the local time before delegating. No seat check runs on update,
        /// even when the reader becomes passive.
        /// </summary>
        public override async Task Update(long? companyId, Reader t, string madeBy)
        {

            t.LastModifiedBy = madeBy;
            t.LastModified = DateTimeOffset.Now;
            await base.Update(companyId, t, madeBy);
        }

        /// <summary>
        /// Reads the reader table directly and spans all companies. A reader counts as unregistered
        /// when deviceregistered is false or null.
        /// </summary>
        public async Task<List<Reader>> GetUnRegistered(string readerModel)
        {
            using (DbConnection conn = GetConnection())
            {
                string sqlQuery = "SELECT * FROM reader WHERE readermodel=@readerModel and (deviceregistered=@registered or deviceregistered is null)";

                return (await conn.QueryAsync<Reader>(sqlQuery, logger, new
                {
                    readerModel = readerModel,
                    registered = false
                })).ToList();

            }
        }

        /// <summary>
        /// Matches vtaggpsgatewayid ignoring case in the reader table. A null companyId searches
        /// every company. Returns the first matching row, or null.
        /// </summary>
        public async Task<Reader> GetByValleVikGPSGatewayID (long? companyId, string valleVikGPSGatewayID)
        {
            StringBuilder sqlString = new StringBuilder(
                    $"select * from reader WHERE ").Append(sqlFormatter.GetLowerCase("vtaggpsgatewayid")).Append("=@valleVikGPSGatewayID ");

            if (companyId.HasValue)
            {
                sqlString.Append("and companyid=")
                         .Append(companyId);
            }
            using (DbConnection conn = GetConnection())
            {
                // A null id stays null and matches no row, because comparing with NULL is never
                // true in SQL.
                valleVikGPSGatewayID = valleVikGPSGatewayID?.ToLower();
                return await conn.QueryFirstOrDefaultAsync<Reader>(sqlString.ToString(), logger, new { valleVikGPSGatewayID });
            }
        }

        /// <summary>
        /// Returns the company's readers on one map site whose vtagz equals oldNumber, that is, the
        /// readers on that floor level. GetBySite joins vtagz to floorlevel in the same way.
        /// </summary>
        public async Task<List<Reader>> getRenumberableReaders(long company, long mapSiteID, int oldNumber)
        {
            using (var conn = GetConnection())
            {
                StringBuilder sqlQuery = new StringBuilder();
                sqlQuery.Append("select * from reader ");
                sqlQuery.Append("WHERE reader.mapsiteid=@mapSiteID ");
                sqlQuery.Append("AND reader.vtagz=@floorLevel ");
                sqlQuery.Append("AND reader.companyid=" + company.ToString());
                return (await conn.QueryAsync<Reader>(sqlQuery.ToString(), logger, new {
                    mapSiteID = mapSiteID,
                    floorLevel = oldNumber
                })).ToList();
            }
        }
    }
}
