/*
 * Creates and queries print jobs for asset, location and employee records, and makes sure each
 * printed record carries an RFID tag value. Print loads the record through the matching repository
 * and either reuses its tag or draws a new one from GenerateRfid. GenerateRfid advances a serial
 * counter kept in the most recent application setting. Print then writes the tag back to the
 * record and inserts the job with that value. Prints repeats this for each job, and the two GetNew
 * overloads let a polling service fetch jobs it has not handled yet.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using TellaVio.Entities;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using TellaVio.Repository.Interfaces;
using System.Text;
using TellaVio.Repository.Libs;
using System.Data.Common;
using TellaVio.Repository.Libs.Extensions;

namespace TellaVio.Repository
{
    public class PrintJobRepository : RepositoryBase<PrintJob>, IPrintJobRepository
    {
        /// <summary>
        /// Holds the serial counter that GenerateRfid reads and advances on each new tag.
        /// </summary>
        private IApplicationSettingRepository appSettingsRepository;
        private IAssetRepository assetRepository;
        private readonly IEmployeeRepository employeeRepository;
        private ILocationRepository locationRepository;

        public PrintJobRepository(DbOptions dbOptions, IAssetRepository assetRepository, IEmployeeRepository employeeRepository, ILocationRepository locationRepository, IApplicationSettingRepository appSettingsRepository, TellaVio.Entities.Libs.ISqlFormatter sqlFormatter, ILogger<PrintJobRepository> logger)
            : base(dbOptions, sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
            this.assetRepository = assetRepository;
            this.locationRepository = locationRepository;
            this.employeeRepository = employeeRepository;
        }

        public override string[] SearchColumns => new[] { "tablename" };

        public override string TableName => "PrintJob";

        /// <summary>
        /// Reads go through the v_printjob view, while writes target the PrintJob table named by
        /// TableName.
        /// </summary>
        public override string SelectTableName => "v_printjob";

        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns => new[] {
            "recordid", "tablename", "templateid", "generatedrfid", "completed", "companyid", "message", "usewithservice"
        };

        /// <summary>
        /// Sets the completion flag and message on one job, matched by id alone with no company
        /// filter.
        /// </summary>
        public async Task UpdateStatus(long printJobId, bool completed, string message)
        {
            var sql = "update printjob set completed=@completed, message=@message WHERE id=@printJobId";
            using (DbConnection conn = this.GetConnection())
            {
                await conn.ExecuteAsync(sql, this.Logger, new { completed, message, printJobId });
            }
        }

        public async Task<long> Print(long companyId, PrintJob printJob)
        {
            string generated = null;

            // A table name other than the three cases leaves generated null, so the job is stored
            // with no GeneratedRfid.
            switch (printJob.TableName)
            {
                case "Asset":
                    
                    var asset = await this.assetRepository.Get(companyId, printJob.RecordID);
                    // A blank or whitespace-only tag counts as missing. The new tag is saved on
                    // the asset before the job is inserted, so a later print of the same asset
                    // reuses it instead of drawing another serial.
                    if(string.IsNullOrWhiteSpace(asset.RfidTag))
                    {
                        generated = await this.GenerateRfid(companyId);
                        asset.RfidTag = generated;
                        await this.assetRepository.Update(companyId, asset, "print server");
                    }
                    else
                    {
                        generated = asset.RfidTag;
                    }
                    
                    break;
                case "Location":
                    var location = await this.locationRepository.Get(companyId, printJob.RecordID);
                    if(string.IsNullOrWhiteSpace(location.RfidTag))
                    {
                        generated = await this.GenerateRfid(companyId);
                        location.RfidTag = generated;
                        await this.locationRepository.Update(companyId, location, "print server");
                    }
                    else
                    {
                        generated = location.RfidTag;
                    }
                    break;
                case "Employee":
                    var entity = await this.employeeRepository.Get(companyId, printJob.RecordID);
                    if(string.IsNullOrWhiteSpace(entity.RfidTag))
                    {
                        generated = await this.GenerateRfid(companyId);
                        entity.RfidTag = generated;
                        await this.employeeRepository.Update(companyId, entity, "print server");
                    }
                    else
                    {
                        generated = entity.RfidTag;
                    }
                    break;
            }

            // Whether the tag was reused or generated, the job records the value the record now
            // holds.
            printJob.GeneratedRfid = generated;
            // Whatever base.Insert returns is handed back to the caller; Prints collects these
            // values as the job ids.
            return await base.Insert(companyId, printJob, "print server");            
        }

        public async Task<List<long>> Prints(long companyId, List<PrintJob> printJobs)
        {
            List<long> ids = new List<long>();

            // Jobs are printed one after another, so ids come back in input order. If one job
            // throws, the jobs before it are already inserted but their ids never reach the
            // caller.
            foreach (PrintJob p in printJobs)
            {
                var id = await this.Print(companyId, p);
                ids.Add(id);
            }

            return ids;
        }

        public async Task<List<PrintJob>> GetNew(long companyId, string amsName, long lastId)
        {
            StringBuilder sql = new StringBuilder();

            // Matches jobs meant for any service (usewithservice null or zero-length) or for
            // amsName, that are not completed and have an id above lastId. For example, lastId 40
            // returns ids 41 and up for the company.
            sql.Append(this.SelectSection)
                .Append(" WHERE (usewithservice is null OR ")
                .Append(SqlFormatter.GetLength("usewithservice"))
                .Append(" = 0 OR usewithservice=@amsName) ")
                .Append("AND completed=@completed AND id>@lastId and companyId=" +companyId);
            using (DbConnection conn = this.GetConnection())
            {
                var result = await conn.QueryAsync<PrintJob>(sql.ToString(), this.Logger, new
                {
                    amsName,
                    lastId,
                    completed = false
                });

                return result.ToList();
            }
        }

        /// <summary>
        /// Unlike the other overload, this one has no company filter and accepts only jobs assigned
        /// to the named computer. The column and the argument are both lower-cased, so the match
        /// ignores case.
        /// </summary>
        public async Task<List<PrintJob>> GetNew(string computerName, long lastId)
        {
            StringBuilder sql = new StringBuilder();                     

            sql.Append(this.SelectSection)
                .Append(" WHERE ")
                .Append(SqlFormatter.GetLowerCase("usewithservice"))
                .Append("=@computerName ")
                .Append("AND completed=@completed AND id>@lastId ");
           
            using (DbConnection conn = this.GetConnection())
            {
                var result = await conn.QueryAsync<PrintJob>(sql.ToString(), this.Logger, new
                {
                    computerName = computerName.ToLower(),
                    lastId,
                    completed = false
                });

                return result.ToList();
            }
        }

        public async Task<string> GenerateRfid(long companyId)
        {
            var entity = await this.appSettingsRepository.GetMostRecent();

            // The tag text is taken from the stored serial before nextTag advances it. So the
            // returned value uses the current serial, and the setting saves whatever SerialNumber
            // holds after the advance for the next caller.
            SimpleTag tag = new SimpleTag(false, entity.Company, entity.LastRfidSerialNumber);
            string generated = tag.ToString();
            tag.nextTag();

            entity.LastRfidSerialNumber = tag.SerialNumber;
            
            // Persisting the advanced serial is what keeps the next call from producing the same
            // tag again.
            await this.appSettingsRepository.Update(companyId, entity, "print server");

            return generated;
        }
    }
}
