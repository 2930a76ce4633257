/*
 * Checkout-history client on the shared base client. It adds a per-asset lookup under the plural
 * root and a report list with a matching count. The report list and count share the same name and
 * username query filters.
 */
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Client
{
    public class CheckoutHistoryClient : BaseClient<CheckoutHistory>, ICheckoutHistoryRepository
    {
        public CheckoutHistoryClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected override string ServiceName => "CheckoutHistory";

        protected override string ServicesName => "CheckoutHistories";

        /// <summary>
        /// The asset ID is concatenated into the path, so asset 15 gives the sub-route "Asset/15".
        /// </summary>
        public async Task<List<CheckoutHistory>> GetByAsset(long assetId)
        {
            return await DoGet<List<CheckoutHistory>>(ServicesName, "Asset/" + assetId);
        }

        /// <summary>
        /// Takes the same two filters as GetReportItems below, so the count matches that list only
        /// when both get identical values.
        /// </summary>
        public async Task<int> GetReportCount(string name, string username)
        {
            return await DoGet<int>(ServicesName, "ReportCount", new QueryParam("name", name), new QueryParam("username", username));
        }

        public async Task<List<CheckoutHistory>> GetReportItems(string name, string username)
        {
            return await DoGet<List<CheckoutHistory>>(ServicesName, "Report", new QueryParam("name", name), new QueryParam("username", username));
        }
    }
}
