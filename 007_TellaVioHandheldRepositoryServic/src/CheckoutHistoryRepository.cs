/*
 * Gives access to checkout history stored in the "checkouthistory" table. It tells the base
 * repository which columns are searched and written and sorts newest first by transaction time. It
 * adds a lookup of all checkouts for one asset.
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
	public class CheckoutHistoryRepository : RepositoryBase<CheckoutHistory>, ICheckoutHistoryRepository
	{
		public CheckoutHistoryRepository(ISQLite connection,ISqlFormatter sqlFormatter ):base(connection,sqlFormatter)
		{
            
		}
        public override string[] SearchColumns => new[] {"checkinstatus", "individual"};
        public override string TableName => "checkouthistory";
        public override string DefaultOrderColumn => "transactiontime";
        public override string DefaultOrderDirection => "desc";
        public override string[] Columns => new[]
        {
            "checkinstatus", "individual", "transactiontime", "assetid", "locationid"
        };

        public async Task<List<CheckoutHistory>> GetByAsset(long assetId)
        {
            using (await Mutex.LockAsync().ConfigureAwait(false))            {
                // Holds the shared Mutex for the whole query. It returns every row whose AssetID
                // matches, through the typed Table query, with no ordering applied, so the default
                // transactiontime order does not apply here.
                return await iSqlLite.GetConnection("GetByAsset").Table<CheckoutHistory>().Where(p => p.AssetID == assetId).ToListAsync();
            }
        }
    }
}
