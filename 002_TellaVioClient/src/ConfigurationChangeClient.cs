/*
 * Wraps HTTP calls for configuration-change records, passing each call to the inherited DoGet,
 * DoDelete and DoPost helpers with a service name and query parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Libs;
using TellaVio.Entities;
using TellaVio.Client.Interface;

namespace TellaVio.Client
{
    public class ConfigurationChangeClient : EntityClient<ConfigurationChange>, IConfigurationChangeRepository
    {
        public ConfigurationChangeClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        /// <summary>
        /// Singular route, used for fetching the most recent change and for inserting one.
        /// </summary>
        protected string ServiceName => "ConfigurationChange";

        /// <summary>
        /// Plural route, used for list queries and bulk deletion.
        /// </summary>
        protected string ServicesName => "ConfigurationChanges"; 

        public async Task<List<ConfigurationChange>> GetAfter(long id, string notMadeBy)
        {
            // Both filters go as query parameters under an empty sub-path.
            return await DoGet<List<ConfigurationChange>>(ServicesName, "", new QueryParam("id", id.ToString()), new QueryParam("notMadeBy", notMadeBy));
        }

        public async Task<ConfigurationChange> GetMostRecent()
        {
            return await DoGet<ConfigurationChange>(ServiceName);
        }

        public async Task DeleteOld()
        {
            // The "Old" sub-path selects the deletion.
            await DoDelete(ServicesName, "Old");
        }

        public async Task Insert(string tablename, long recordId, string changeEvent, string madeBy)
        {
            // All fields go as query parameters, with a null body.
            await DoPost(ServiceName, "", null, new QueryParam("tableName", tablename), new QueryParam("recordId", recordId), new QueryParam("changeEvent", changeEvent), new QueryParam("madeBy", madeBy));
        }

    }
}
