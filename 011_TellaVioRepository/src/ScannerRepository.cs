/*
 * Manages scanner devices identified by a device id string, in a table without a companyid column,
 * so the inherited queries run without tenant filtering. Register and Activate check license seats
 * before setting a scanner active, and the seat check counts non-InfinID readers and active
 * scanners against the licensed number read from the application settings. Registration first
 * looks the device up: an active scanner is accepted as is, a deactivated one is refused, and
 * otherwise a row is inserted or reactivated. Deactivation needs no seat check.
 */
using TellaVio.Entities;
using TellaVio.Entities.Exceptions;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class ScannerRepository : RepositoryBase<Scanner>, IScannerRepository
    {
        IApplicationSettingRepository appSettingsRepository;
        /// <summary>
        /// This field hides the base class's logger member; it holds the same instance passed to
        /// the base constructor.
        /// </summary>
        private readonly ILogger<LocationHistoryRepository> logger;

        public ScannerRepository(DbOptions dbOptions, IApplicationSettingRepository appSettingsRepository, 
            ILogger<LocationHistoryRepository> logger, Entities.Libs.ISqlFormatter sqlFormatter) : base(dbOptions,sqlFormatter, logger)
        {
            this.appSettingsRepository = appSettingsRepository;
            this.logger = logger;
        }

        public override string[] SearchColumns
        {
            get { return new string[] { "deviceid", "companyname", "description" }; }
        }

        public override string TableName
        {
            get { return "Scanner"; }
        }

        public override string DefaultOrderColumn
        {
            get { return "deviceid"; }
        }

        public override string DefaultOrderDirection
        {
            get { return "asc"; }
        }

        public override string[] Columns
        {
            get { return new string[] { "deviceid", "inactive", "companyname", "description" }; }
        }

        /// <summary>
        /// False switches off every companyid condition in the inherited methods.
        /// </summary>
        public override bool HasCompanyID
        {
            get { return false; }
        }








        /// <summary>
        /// Returns true or throws; a missing device is inserted, and an existing one whose Inactive
        /// is null is updated to active.
        /// </summary>
        public async Task<bool> Register(string companyName, string deviceId)
        {
            Scanner existing = await GetByDeviceID(deviceId);

            if (existing != null && existing.Inactive == false)
            {
                return true;
            }
            // Inactive is compared to null first because the property can be null; only an
            // explicit true is refused here.
            if (existing != null && existing.Inactive != null && existing.Inactive == true)
            {
                throw new TellaVioLicenseException("Scanner with Device ID of '" + deviceId + "' is flagged as Deactivated. Change this status through the web application.");
            }


            int allowedScanners = await appSettingsRepository.GetLicenseReaders();
            // Throws a license exception when no seat is free, so nothing is written for the
            // device.
            await SeatsAvailable();



            using (DbConnection conn = GetConnection())
            {

                if (existing == null)
                {
                    await conn.ExecuteAsync("insert into scanner (companyName,deviceid,inactive) values (@companyName, @deviceId,@inactive)",logger, new
                    {
                        deviceId = deviceId,
                        companyName = companyName,
                        inactive = false
                    });
                }
                else
                {
                    // Reactivation also sets lastseen to the formatter's current time, which a
                    // fresh insert leaves unset.
                    await conn.ExecuteAsync("update scanner set inactive=@inactive, lastseen=@lastSeen WHERE deviceid=@deviceId", logger, new
                    {
                        deviceId = deviceId,
                        inactive = false,
                        lastSeen = sqlFormatter.GetCurrentTime(false)

                    });

                }
                return true;
            }

        }

        /// <summary>
        /// Throws when the license is full, except when the limit is -1 or the install is an
        /// evaluation.
        /// </summary>
        private async Task SeatsAvailable()
        {
            int allowedReaders = await appSettingsRepository.GetLicenseReaders();
            bool eval = await appSettingsRepository.GetEvaluation();


            using (DbConnection conn = GetConnection())
            {
                // Sums the readers whose model does not contain InfinID and the active scanners.
                int unusedscanners = await conn.ExecuteScalarAsync<int>(@"select sum(tbl.tab) as total from (select count(b.id) as tab from reader b where not readermodel like '%InfinID%' union all select count(a.id) as tab from scanner a WHERE inactive=@inactive) as tbl", logger, new { inactive = false });
                // With 10 allowed, 6 readers and 4 active scanners total 10, so it throws; a seat
                // is free only while the total is below the limit.
                if (allowedReaders != -1 && unusedscanners >= allowedReaders && eval == false)
                {
                    throw new TellaVioLicenseException(String.Format("Current TellaVio license only allows for {0} readers", allowedReaders));
                }

            }
        }

        public async Task<Scanner> GetByDeviceID(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {



                // QuerySingleOrDefaultAsync returns null for an unknown device and throws if more
                // than one row shares the device id.
                return await conn.QuerySingleOrDefaultAsync<Scanner>("select * from scanner where deviceId=@deviceId", logger, new { deviceId = deviceId });
            }
        }

        /// <summary>
        /// Calling GetAll() with no arguments binds to this overload rather than the inherited one,
        /// and returns all scanners unordered.
        /// </summary>
        public async Task<List<Scanner>> GetAll()
        {
            using (DbConnection conn = GetConnection())
            {
                return (await conn.QueryAsync<Scanner>("select * from scanner", logger)).ToList();

            }
        }

        /// <summary>
        /// Deactivation frees a seat, so it is not checked against the license.
        /// </summary>
        public async Task DeActivate(string deviceId)
        {
            using (DbConnection conn = GetConnection())
            {
                await conn.ExecuteAsync("update scanner set inactive=@inactive WHERE deviceid=@deviceId", logger, new { deviceId = deviceId, inactive = true });
            }
        }

        /// <summary>
        /// The seat count includes this device if it is already active, so activating it at the
        /// limit still throws.
        /// </summary>
        public async Task Activate(string deviceId)
        {
            await SeatsAvailable();
            using (DbConnection conn = GetConnection())
            {
                await conn.ExecuteAsync("update scanner set inactive=@inactive WHERE deviceid=@deviceId", logger, new { deviceId = deviceId, inactive = false });
            }
        }

    }
}
