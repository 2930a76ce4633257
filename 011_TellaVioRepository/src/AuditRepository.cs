/*
 * Records audit rows for changes to assets, locations and employees, and trims old audit rows.
 * Each Note method first refreshes a cached audit-enabled flag from the most recent application
 * setting. It then skips callers that the sysuser repository does not report as human. Next it
 * copies the entity's fields into a new Audit and inserts it only when a company id is given. The
 * flag and its refresh time are instance state shared by all three Note methods, while DeleteOld
 * reads the trim setting afresh on each call.
 */
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using Dapper;
using System;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class AuditRepository : RepositoryBase<Audit>, IAuditRepository
    {
        private readonly SysuserRepository sysuserRepository;
        private readonly ApplicationSettingRepository applicationSettingRepository;

        /// <summary>
        /// Cached copy of the setting's AuditEnabled value; it stays false until the first refresh
        /// loads it.
        /// </summary>
        private bool auditEnabled;
        /// <summary>
        /// Time of the last settings load; its default value lies far in the past, so the first
        /// refresh always queries the settings.
        /// </summary>
        private DateTime lastRefresh;

        public AuditRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, SysuserRepository sysuserRepository, ApplicationSettingRepository applicationSettingRepository, ILogger<AuditRepository> logger)
            :base(dbOptions, sqlFormatter, logger)
        {
            this.sysuserRepository = sysuserRepository;
            this.applicationSettingRepository = applicationSettingRepository;
        }

        /// <summary>
        /// Only text-like columns are searchable; the date, time, action, recordtype and companyid
        /// columns listed in Columns are left out.
        /// </summary>
        public override string[] SearchColumns => new string[] { "username", "recordid", "name", "description", "rfidtag", "vtagid", "vtaggpsdeviceid", "assettype", "departmentcode", "lastobservedlocation",
                                                                 "listvalue1", "listvalue2", "listvalue3", "listvalue4", "listvalue5",
                                                                 "text1", "text2", "text3", "text4", "text5", "text6", "text7", "text8", "text9", "text10", "text11", "text12", "text13", "text14", "text15", "text16", "text17", "text18", "text19", "text20"};

        public override string TableName => "Audit";

        /// <summary>
        /// The default sort is newest id first.
        /// </summary>
        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns => new[] {"eventtime", "username", "action", "recordtype", "recordid", "name", "description", "rfidtag", "vtagid", "vtaggpsdeviceid", "assettype", "departmentcode", "lastobservedlocation", "lastobservedtime", "companyid",
                                                   "date1", "date2", "date3", "date4", "date5",
                                                   "listvalue1", "listvalue2", "listvalue3", "listvalue4", "listvalue5",
                                                   "text1", "text2", "text3", "text4", "text5", "text6", "text7", "text8", "text9", "text10", "text11", "text12", "text13", "text14", "text15", "text16", "text17", "text18", "text19", "text20"};

        /// <summary>
        /// Deletes audit rows older than the AuditTrim setting, counted in days; a value of zero
        /// keeps everything.
        /// </summary>
        public async Task DeleteOld()
        {
            var settings = await this.applicationSettingRepository.GetMostRecent();
            int days = settings.AuditTrim;
            if (days == 0)
                return;
            // One day is subtracted before the cutoff is computed. With AuditTrim 30 the cutoff is
            // now minus 29 days, and with AuditTrim 1 the cutoff is the current moment, so every
            // earlier row is removed.
            days = days - 1;
            var ts = DateTimeOffset.Now.AddDays(-1 * days);

            using (var conn = this.GetConnection())
            {
                string sql = $"DELETE FROM audit WHERE eventtime < @cutoff";
                await conn.ExecuteAsync(sql, this.logger, new { cutoff = ts });
            }
        }

        /// <summary>
        /// Builds a snapshot of the asset as it currently stands, including all custom text, date
        /// and list fields, tagged with the given action.
        /// </summary>
        public async Task NoteAssetChange(long? companyId, Asset asset, string action, string madeBy)
        {
            await refreshApplicationSetting();
            if (!this.auditEnabled)
                return;

            // Changes made by accounts that are not human are not audited.
            if (!await sysuserRepository.IsHuman(madeBy))
                return;

            var a = new Audit();
            a.Username = madeBy;
            a.Action = action;
            a.RecordType = "Asset";
            // The record id is stored as text with an ID: prefix, so asset 42 becomes ID:42.
            a.RecordID = $"ID:{asset.ID.ToString()}";
            a.Name = asset.Name;
            a.Description = asset.Description;
            a.RfidTag = asset.RfidTag;
            a.ValleVikID = asset.ValleVikID;
            a.ValleVikGpsDeviceID = asset.ValleVikGpsDeviceID;
            a.AssetType = asset.AssetType;
            a.DepartmentCode = asset.DepartmentCode;
            a.LastObservedLocation = asset.LastObservedLocation;
            a.LastObservedTime = asset.LastObservedTime;

            a.Text1 = asset.Text1;
            a.Text2 = asset.Text2;
            a.Text3 = asset.Text3;
            a.Text4 = asset.Text4;
            a.Text5 = asset.Text5;
            a.Text6 = asset.Text6;
            a.Text7 = asset.Text7;
            a.Text8 = asset.Text8;
            a.Text9 = asset.Text9;
            a.Text10 = asset.Text10;
            a.Text11 = asset.Text11;
            a.Text12 = asset.Text12;
            a.Text13 = asset.Text13;
            a.Text14 = asset.Text14;
            a.Text15 = asset.Text15;
            a.Text16 = asset.Text16;
            a.Text17 = asset.Text17;
            a.Text18 = asset.Text18;
            a.Text19 = asset.Text19;
            a.Text20 = asset.Text20;

            a.Date1 = asset.Date1;
            a.Date2 = asset.Date2;
            a.Date3 = asset.Date3;
            a.Date4 = asset.Date4;
            a.Date5 = asset.Date5;

            a.ListValue1 = asset.ListValue1;
            a.ListValue2 = asset.ListValue2;
            a.ListValue3 = asset.ListValue3;
            a.ListValue4 = asset.ListValue4;
            a.ListValue5 = asset.ListValue5;

            // Without a company id the audit row is built but never stored.
            if (companyId.HasValue)
                await this.Insert(companyId.Value, a, madeBy);
        }

        /// <summary>
        /// Location audits carry only name, description and RFID tag; the asset-specific columns
        /// stay unset.
        /// </summary>
        public async Task NoteLocationChange(long? companyId, Location loc, string action, string madeBy)
        {
            await refreshApplicationSetting();
            if (!this.auditEnabled)
                return;

            if (!await sysuserRepository.IsHuman(madeBy))
                return;

            var a = new Audit();
            a.Username = madeBy;
            a.Action = action;
            a.RecordType = "Location";
            a.RecordID = $"ID:{loc.ID.ToString()}";
            a.Name = loc.Name;
            a.Description = loc.Description;
            a.RfidTag = loc.RfidTag;

            if (companyId.HasValue)
                await this.Insert(companyId.Value, a, madeBy);
        }

        public async Task NoteEmployeeChange(long? companyId, Employee employee, string action, string madeBy)
        {
            await refreshApplicationSetting();
            if(!this.auditEnabled)
                return;

            if (!await sysuserRepository.IsHuman(madeBy))
                return;

            var a = new Audit();
            a.Username = madeBy;
            a.Action = action;
            a.RecordType = "Employee";
            a.RecordID = $"ID:{employee.ID.ToString()}";
            // The name joins first and last name with a space; a null part becomes an empty
            // string, leaving a leading or trailing space.
            a.Name = $"{employee.FirstName} {employee.LastName}";
            a.RfidTag = employee.RfidTag;

            if (companyId.HasValue)
                await this.Insert(companyId.Value, a, madeBy);
        }

        /// <summary>
        /// Reloads the audit-enabled flag at most once every 20 seconds. For example, after a load
        /// at 10:00:00, calls up to 10:00:20 use the cached value and the next later call queries
        /// again.
        /// </summary>
        private async Task refreshApplicationSetting()
        {
            var seconds = DateTime.Now.Subtract(lastRefresh).TotalSeconds;
            if(seconds > 20)
            {
                var setting = await this.applicationSettingRepository.GetMostRecent();
                this.auditEnabled = setting.AuditEnabled;
                this.lastRefresh = DateTime.Now;
            }
        }
    }
}
