/*
 * Reads checkout history and builds asset checkout reports. GetByAsset filters the base
 * repository's custom query by asset id. GetReportCount and GetReportItems both join the
 * v_checkouthistory view to the asset table through a WHERE clause built by GetReportWhereSql,
 * which also fills the shared parameter set. Each then appends an optional company filter.
 */
using TellaVio.Entities;
using TellaVio.Entities.Libs;
using TellaVio.Repository.Interfaces;
using TellaVio.Repository.Libs;
using TellaVio.Repository.Libs.Extensions;
using Dapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace TellaVio.Repository
{
    public class CheckoutHistoryRepository : RepositoryBase<CheckoutHistory>, ICheckoutHistoryRepository
    {
        public CheckoutHistoryRepository(DbOptions dbOptions, ISqlFormatter sqlFormatter, ILogger<CheckoutHistoryRepository> logger)
            :base(dbOptions, sqlFormatter,logger)
        {
        }

        public override string[] SearchColumns => new string[] { "checkinstatus", "individual" };

        public override string TableName => "checkouthistory";

        /// <summary>
        /// The select name points at the v_checkouthistory view while TableName names the
        /// checkouthistory table; the report queries use the view's assetname column for ordering.
        /// </summary>
        public override string SelectTableName => "v_checkouthistory";

        public override string DefaultOrderColumn => "transactiontime";

        public override string DefaultOrderDirection => "desc";

        public override string[] Columns => new[] {"checkinstatus", "individual", "transactiontime", "assetid", "locationid", "companyid"};

        public async Task<List<CheckoutHistory>> GetByAsset(long? companyId, long assetId)
        {
            DynamicParameters dp = new DynamicParameters();
            dp.Add("assetid", assetId);
            // Passes an empty search string and the default ordering, so results come newest
            // transaction first.
            return (await this.GetAllCustom(companyId,string.Empty, this.DefaultOrderColumn, this.DefaultOrderDirection, "assetid=@assetid", dp)).ToList();
        }

        private string GetReportWhereSql(string name, string username, DateTimeOffset? startDate, DateTimeOffset? endDate, DynamicParameters dp)
        {
            StringBuilder sb = new StringBuilder();
            StringBuilder dates = new StringBuilder();
            StringBuilder fields = new StringBuilder();

            fields.Append("ch.assetid=asset.id ");
            if (!string.IsNullOrWhiteSpace(name))
            {
                // Name and username are bound exactly as passed; no wildcard characters are added
                // here.
                fields.Append(" AND asset.name").Append(sqlFormatter.LikeOperator).Append(" @name ");
                dp.Add("name", name);
            }

            if (!string.IsNullOrWhiteSpace(username))
            {
                fields.Append(" AND ch.individual").Append(sqlFormatter.LikeOperator).Append(" @username");
                dp.Add("username", username);
            }

            if (startDate.HasValue)
            {
                // Both date bounds are inclusive.
                dates.Append(" AND transactiontime >= @startDate ");
                dp.Add("startDate", startDate);
            }

            if (endDate.HasValue)
            {
                dates.Append(" AND transactiontime <= @endDate ");
                dp.Add("endDate", endDate);
            }

            if (fields.Length > 0)
                sb.Append(" WHERE ");

            sb.Append(fields.ToString());
            sb.Append(dates.ToString());
            return sb.ToString();
        }

        public async Task<int> GetReportCount(long? companyId, string name, DateTimeOffset? start, DateTimeOffset? end, string username)
        {
            DynamicParameters dp = new DynamicParameters();

            StringBuilder sb = new StringBuilder();
            // Counts rows matching the same filters as GetReportItems, so a count and its item
            // list agree.
            sb.Append("SELECT COUNT(ch.id) as id FROM v_checkouthistory as ch, asset ");
            sb.Append(GetReportWhereSql(name, username, start, end, dp));
            if (companyId.HasValue)
            {
                sb.Append(" AND ch.companyid=@companyId ");
                dp.Add("companyId", companyId.Value);
            }

            using (var conn = this.GetConnection())
            {
                return await conn.ExecuteScalarAsync<int>(sb.ToString(), this.logger, dp);
            }
        }

        public async Task<List<CheckoutHistory>> GetReportItems(long? companyId, string name, DateTimeOffset? start, DateTimeOffset? end, string username)
        {
            DynamicParameters dp = new DynamicParameters();

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ch.* FROM v_checkouthistory as ch, asset ");
            sb.Append(GetReportWhereSql(name, username, start, end, dp));
            if (companyId.HasValue)
            {
                sb.Append(" AND ch.companyid=@companyId ");
                dp.Add("companyId", companyId.Value);
            }

            // Groups rows by asset name, with the newest transaction first within each asset.
            sb.Append(" ORDER BY ch.assetname ASC, ch.transactiontime DESC ");
            
            using (var conn = this.GetConnection())
            {
                return (await conn.QueryAsync<CheckoutHistory>(sb.ToString(), this.logger, dp)).ToList();
            }
        }
    }
}
