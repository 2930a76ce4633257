/*
 * Stores maintenance-history rows in the local SQLite store and, after each insert, updates the
 * maintenance dates of the asset the row refers to. Insert runs the base insert first. It then
 * takes Repository.Mutex before loading the asset and issuing a raw update, so that read and write
 * don't interleave with other methods in this document that take the same lock. GetByAsset takes
 * the same lock around a table query filtered on the asset id. The name, column and ordering
 * overrides supply the metadata the base class's generic operations use.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.HandheldRepository.Services
{
    public class MaintenanceHistoryRepository : RepositoryBase<MaintenanceHistory>, IMaintenanceHistoryRepository
    {
        private ApplicationSettingRepository appSettingsRepository;

        public MaintenanceHistoryRepository(ISQLite connection, ApplicationSettingRepository appSettingsRepository, ISqlFormatter sqlFormatter): base(connection, sqlFormatter)
        {
            this.appSettingsRepository = appSettingsRepository;
        }

        /// <summary>
        /// Subset of Columns used for searching; the date, id and flag columns are left out.
        /// </summary>
        public override string[] SearchColumns => new[] { "actionperformed", "notes", "performedby" };

        public override string TableName => "MaintenanceHistory";

        public override string SelectTableName => "MaintenanceHistory";

        public override string DefaultOrderColumn => "id";

        /// <summary>
        /// Together with DefaultOrderColumn this orders by id descending, so higher ids come first.
        /// </summary>
        public override string DefaultOrderDirection => "desc";

        /// <summary>
        /// Lower-case database column names for the entity's fields; assetid is what links a
        /// history row to the asset updated in Insert.
        /// </summary>
        public override string[] Columns => new[] { "whenperformed", "actionperformed", "notes", "performedby", "assetid", "regularmaintenance" };

        public override async Task<long> Insert(MaintenanceHistory t, string madeBy)
        {
            // The history row is written first, and its new id is what the method returns unless
            // the asset lookup below comes back empty.
            long id = await base.Insert(t, madeBy);

			// The lock spans both the asset read and the update, so another caller holding
			// Repository.Mutex can't change the asset in between.
			using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
			{
                // Loads the asset whose key is the history row's AssetID.
                Asset asset = await iSqlLite.GetConnection("Insert").GetAsync<Asset>(t.AssetID).ConfigureAwait(false);

                if (asset == null)
                {
                    // A return of -1 tells the caller no matching asset was found, and the asset
                    // update below is not run.
                    return -1;
                }
                
                DateTimeOffset? nextservicedate = null;
                // Only a periodic asset with an interval gets a next-service date; for any other
                // maintenance method, or a missing interval, nextservicedate stays null.
                if (asset.MaintenanceMethod == "Periodic")
                {
                    if (asset.MaintenanceIntervalMonths.HasValue)
                    {
                        DateTimeOffset tm = DateTimeOffset.Now;
                        // AddMonths keeps the day of month where it can and clamps it otherwise:
                        // with an interval of 1, 31 January becomes 28 or 29 February.
                        nextservicedate = tm.AddMonths(asset.MaintenanceIntervalMonths.Value);
                    }
                }

                asset.LastMaintenance = DateTime.Now;

                // A null RegularMaintenance and a false one are handled alike: either leaves the
                // asset row untouched.
                if (t.RegularMaintenance != null)
                {
                    if (t.RegularMaintenance.Value)
                    {
                        // Sets both dates in one statement with positional ? parameters bound in
                        // order. nextservicedate is passed as it stands, including when it is
                        // null.
                        await iSqlLite.GetConnection("Insert").ExecuteAsync("update asset set nextmaintenance=?, lastmaintenance=? where id=?", nextservicedate, DateTimeOffset.Now, t.AssetID);
                    }
                }
			}
            return id;
        }

        public async Task<List<MaintenanceHistory>> GetByAsset(long assetId)
        {
            using (await Repository.Mutex.LockAsync().ConfigureAwait(false))
            {
                // Returns every history row for the asset without any ordering, so callers
                // shouldn't rely on DefaultOrderDirection here.
                return await iSqlLite.GetConnection("GetByAsset").Table<MaintenanceHistory>().Where(p => p.AssetID == assetId).ToListAsync();
            }
        }
    }
}
