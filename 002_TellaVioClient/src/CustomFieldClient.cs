/*
 * Reads and replaces the whole set of custom fields through the inherited EntityClient helpers.
 * Both calls use the plural resource name with an empty sub-path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaVio.Client.Interface;
using TellaVio.Client.Libs;
using TellaVio.Entities;

namespace TellaVio.Client
{
    public class CustomFieldClient : EntityClient<CustomField>, ICustomFieldRepository
    {
        public CustomFieldClient(ServiceOptions serviceOptions, AuthToken authToken) : base(serviceOptions, authToken)
        {
        }

        protected string ServiceName
        {
            get { return "CustomField"; }
        }

        protected string ServicesName
        {
            get { return "CustomFields"; }
        }

        public async Task<List<CustomField>> GetAll()
        {
            return await DoGet<List<CustomField>>(ServicesName, "");
        }

        /// <summary>
        /// The entire list goes as one PUT body, so no call is made per item.
        /// </summary>
        public async Task Update(List<CustomField> pojos)
        {
            await DoPut(ServicesName, "", pojos);
        }
    }
}
