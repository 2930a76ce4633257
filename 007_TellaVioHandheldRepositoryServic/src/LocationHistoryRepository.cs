/*
 * Gives access to location history. Writes go to the "LocationHistory" table with time seen, asset
 * and location. Reads go to "v_locationhistory", ordered by id descending. Search covers
 * assetname, assetdescription and locationname, none of which are among the written columns. It
 * adds a lookup of all history rows for one asset.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.HandheldRepository.Libs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TellaVio.HandheldRepository.Services
{
    public class LocationHistoryRepository : RepositoryBase<LocationHistory>, ILocationHistoryRepository
    {
        private ApplicationSettingRepository appSettingsRepository;

        /// <summary>
        /// The ApplicationSettingRepository passed in is kept in a field alongside the base
        /// connection and formatter.
        /// </summary>
        public LocationHistoryRepository(ISQLite connection,ApplicationSettingRepository appSettingsRepository, ISqlFormatter sqlFormatter) :base(connection,sqlFormatter)
        {
            this.appSettingsRepository = appSettingsRepository;
        }

        public override string[] SearchColumns
        {
            get {
                return new[] { "assetname", "assetdescription", "locationname" };
            }
        }
        public override string TableName { get { return "LocationHistory"; } }
        public override string SelectTableName => "v_locationhistory";
        public override string DefaultOrderColumn { get { return "id"; } }
        public override string DefaultOrderDirection { get { return "desc"; } }

        public override string[] Columns { get { return new[] { "timeseen", "assetid", "locationid" }; } }

        public async Task<List<LocationHistory>> GetByAsset(long assetId)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))
            {
                // Queries through the typed Table<LocationHistory>() mapping rather than through
                // SelectTableName. No ordering is applied, so rows do not follow the default
                // id-descending order.
                return await iSqlLite.GetConnection("GetByAsset").Table<LocationHistory>().Where(p => p.AssetID == assetId).ToListAsync();
            }
        }
    }
}
