/*
 * Reads and changes the application settings table, which also holds the licence key. The licence
 * helpers all load the most recent settings row, return zero when there is no key, and otherwise
 * decode the key to get one limit from it. ExtraReaderSeatsAvailable compares the reader limit
 * with a live count of readers and scanners. Several update methods run direct UPDATE statements
 * with no WHERE clause, so they change every row of the table. Delete is blocked outright.
 */
using System;
using TellaVio.Entities;
using Dapper;
using System.Data.Common;
using System.Threading.Tasks;
using TellaVio.Entities.Libs;
using System.Linq;
using TellaVio.Entities.Exceptions;
using TellaVio.Repository.Interfaces;
using Microsoft.Extensions.Logging;
using TellaVio.Repository.Libs.Extensions;
using System.Reflection;

namespace TellaVio.Repository
{
    public class ApplicationSettingRepository : RepositoryBase<ApplicationSetting>, IApplicationSettingRepository
    {
        public ApplicationSettingRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<ApplicationSettingRepository> logger) : base(dbOptions, sqlFormatter, logger)
        {
        }

        public override string[] SearchColumns => new string[] { "company" };

        public override string TableName => "applicationsetting";
        /// <summary>
        /// Settings rows are declared to have no company id, unlike the other repositories.
        /// </summary>
        public override bool HasCompanyID => false;
        public override string DefaultOrderColumn => "id";

        public override string DefaultOrderDirection => "desc";

        /// <summary>
        /// Column names handed to the base class. They include licence, trim-day, SMTP,
        /// authentication, message-toggle and asset-serial settings.
        /// </summary>
        public override string[] Columns => new[] { "version",
                                                    "type",
                                                    "licensekey",
                                                    "company",
                                                    "lastrfidserialnumber",
                                                    "temperatureformat",
                                                    "lastmodifiedby",
                                                    "usemeters",
                                                    "assetdisplaycolumns",
                                                    "vtagpopupdisplayrows",
                                                    "cmdmaprefresh",
                                                    "cmdactivetimeout",
                                                    "cmdmappinzoominenabled",
                                                    "cmdmappindisplacepixels",
                                                    "eventtrim",
                                                    "alarmtrim",
                                                    "sensorreadingtrim",
                                                    "locationhistorytrim",
                                                    "commandtrim",
                                                    "sensorstattrim",
                                                    "audittrim",
                                                    "auditenabled",
                                                    "smtpemailenablessl",
                                                    "smtpemailfrom",
                                                    "smtpemailhost",
                                                    "smtpemailpassword",
                                                    "smtpemailport",
                                                    "smtpemailto",
                                                    "smtpemailusername",
                                                    "emailmethod",
                                                    "emailcloudusername",
                                                    "emailcloudpassword",
                                                    "dateformat",
                                                    "vtagpositionreportingmode",
                                                    "alarmunassociatedassets",
                                                    "vtaggpsserveraddress",
                                                    "vtaggpsserverport",
                                                    "vtaggpsserverusername",
                                                    "vtaggpsserverpassword",
                                                    "automaticallyserializeassetname",
                                                    "assetnameserialprefix",
                                                    "assetnameseriallength",
                                                    "currentassetnameserial",
                                                    "twofactorauthenabled",
                                                    "authenticationserver",
                                                    "authenticationserverusesjwt",
                                                    "introspectthumbprint",
                                                    "mqttenabled",
                                                    "webclientid",
                                                    "webclientsecret",
                                                    "mobileclientid",
                                                    "mobileclientsecret",
                                                    "webclientuselocalstorage",
                                                    "enableassetunseen",
                                                    "enableglobaleventmessages",
                                                    "enableglobalalarmmessages",
                                                    "enableglobalgatewaymessages",
                                                    "enableglobalsensorreadingmessages",
                                                    "enableglobaltagmovementmessages",
                                                    "enableglobaltagobservationmessages",
                                                    "updatelastinventoriedformovedassets",
                                                    "fixedtagsmovetodiffmap",
                                                    "defaultcheckinlocationid",
                                                    "defaultcheckoutlocationid"
        };
        public async Task<string> GetAppVersion()
        {
              // Reports the version of the running entry assembly, not anything stored in the
              // database.
              return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }
        public async Task<bool> GetEvaluation()
        {
            var settings = await this.GetMostRecent();
            // Evaluation mode is reported when there is no settings row, or when its licence key
            // is null, empty or whitespace.
            if (string.IsNullOrWhiteSpace(settings?.LicenseKey))
                return true;
            return false;
        }
        public async Task<bool> ExtraReaderSeatsAvailable()
        {
            // GetLicenseReaders returns 0 when there is no licence key; with that value the check
            // below always throws, because any count is at least 0.
            int allowedReaders = await this.GetLicenseReaders();
            using (DbConnection conn = this.GetConnection())
            {
                // Counts readers whose model does not contain InfinID, plus scanners whose
                // inactive flag is false; the two counts are added into one total.
                string sql = $@"select sum(tbl.tab) as total from (select count(b.id) as tab from reader b where not readermodel like '%InfinID%' union all
                                                     select count(a.id) as tab from scanner a WHERE inactive=@inactive) as tbl";
                int current = await conn.ExecuteScalarAsync<int>(sql, logger, new { inactive = false});
                // A limit of -1 skips the check. Otherwise reaching the limit fails: with 5
                // allowed and 5 counted, the exception is thrown.
                if (allowedReaders != -1 && current >= allowedReaders)
                {
                    throw new TellaVioLicenseException(string.Format("Current TellaVio license only allows for {0} readers", allowedReaders));
                }
                return true;
            }
        }
        public override Task Delete(long companyId, long[] ids, string madeBy)
        {
            // Always throws, so settings rows cannot be removed through this repository.
            throw new Exception("Cannot delete ApplicationSettings.");
        }
        /// <summary>
        /// Zero when there is no licence key. Any failure decoding the key is replaced by
        /// TellaVioException without the inner exception.
        /// </summary>
        public async Task<int> GetLicenseSeats()
        {
            var settings = await this.GetMostRecent();
            if (string.IsNullOrWhiteSpace(settings?.LicenseKey))
                return 0;
            try
            {
                return License.GetLicenseKeyInstance(settings.LicenseKey).Seats;
            }
            catch (Exception)
            {
                throw new TellaVioException("Error returning license key seats.");
            }
        }
        public async Task<int> GetLicenseReaders()
        {
            // Zero when there is no licence key; otherwise the reader limit decoded from the key,
            // with any decode error replaced by TellaVioException.
            var settings = await this.GetMostRecent();
            if (string.IsNullOrWhiteSpace(settings?.LicenseKey))
                return 0;
            try
            {
                return License.GetLicenseKeyInstance(settings.LicenseKey).Readers;
            }
            catch (Exception)
            {
                throw new TellaVioException("Error returning license key readers.");
            }
        }
        /// <summary>
        /// Zero when there is no licence key. Decode failures surface as TellaVioException.
        /// </summary>
        public async Task<int> GetLicenseTenants()
        {
            var settings = await this.GetMostRecent();
            if (string.IsNullOrWhiteSpace(settings?.LicenseKey))
                return 0;
            try
            {
                return License.GetLicenseKeyInstance(settings.LicenseKey).Tenants;
            }
            catch (Exception)
            {
                throw new TellaVioException("Error returning license key seats.");
            }
        }
        public async Task<string> GetLicenseSummary(long? companyId)
        {
            // Unlike the other licence helpers, this one passes the company id on to
            // GetMostRecent.
            var settings = await this.GetMostRecent(companyId);
            if (string.IsNullOrWhiteSpace(settings?.LicenseKey))
                return "Evaluation Copy Limited to 50 assets.";
            try
            {
                // The key is decoded twice: first into a License, and then its LicenseKey is
                // wrapped in a LicenseKey to read Summary.
                return new LicenseKey(new License(settings?.LicenseKey).LicenseKey).Summary;
            }
            catch (Exception)
            {
                throw new TellaVioException("Error returning license key summary.");
            }
        }

        /// <summary>
        /// The key is verified before anything is written. A rejected key and a database error both
        /// surface as the same TellaVioException, with the cause dropped.
        /// </summary>
        public async Task UpdateLicense(long companyId, string newLicense)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    if (!License.VerifyLicense(newLicense))
                        throw new Exception("Bad License Key.");
                    // No WHERE clause: the new key is written to every settings row.
                    await conn.ExecuteAsync("UPDATE applicationsetting set licensekey=@licenseKey", logger, new { licenseKey = newLicense });
                }
                catch (Exception)
                {
                    throw new TellaVioException("Error updating license key.");
                }
            }
        }
        public async Task UpdateValleVikPositionReportingMode(long companyId, string mode)
        {
            using (DbConnection conn = GetConnection())
            {
                try
                {
                    // Any value other than exactly "EXACT" or "OFFSET", including null or
                    // lowercase text, is stored as "EXACT".
                    if (mode != "EXACT" && mode != "OFFSET")
                        mode = "EXACT";
                    await conn.ExecuteAsync("UPDATE applicationsetting set vtagpositionreportingmode=@mode", logger, new { mode = mode });
                }
                catch (Exception x)
                {
                    // Unlike the licence methods, the cause's message is kept in the new
                    // exception's text.
                    throw new TellaVioException("Error updating vtagpositionreportingmode:" + x.Message);
                }
            }
        }

        public override async Task<long> Insert(long companyId, ApplicationSetting t, string madeBy)
        {
            // The modifier name is stamped before the base insert.
            t.LastModifiedBy = madeBy;
            return await base.Insert(companyId, t, madeBy);
        }

        public override async Task Update(long? companyId, ApplicationSetting t, string madeBy)
        {
            t.LastModifiedBy = madeBy;
           // The modifier name is stamped before the base update.
           await base.Update(companyId, t, madeBy);
        }

        public async Task AdvanceAssetNameSerial(long companyId)
        {
            using (DbConnection conn = GetConnection())
            {
                // The serial is raised inside the database in one statement, so no read-then-write
                // is done here. Every row is changed.
                await conn.ExecuteAsync("UPDATE applicationsetting set currentassetnameserial=currentassetnameserial+1", logger);
            }
        }
        public async Task AdvanceAssetNameSerial(long companyId, int newSerial)
        {
            using (DbConnection conn = GetConnection())
            {
                // Values below 1 are raised to 1: passing 0 or -5 stores 1.
                if (newSerial < 1)
                    newSerial = 1;
                await conn.ExecuteAsync("UPDATE applicationsetting set currentassetnameserial=@newSerial", logger, new { newSerial = newSerial});
            }
        }
    }
}
