/*
 * Client for template records that adds no methods of its own. All of its behavior comes from the
 * base client, which uses the Template and Templates route roots given here.
 */
using TellaVio.Client.Libs;
using TellaVio.Client.Interface;
using TellaVio.Entities;
using System.Net.Http;
using System.Net.Http.Headers;

namespace TellaVio.Client
{
    public class TemplateClient : BaseClient<Template>, ITemplateRepository
    {
        public TemplateClient(ServiceOptions serviceOptions,AuthToken authToken) : base(serviceOptions,authToken)
        {
        }

        protected override string ServicesName => "Templates";

        protected override string ServiceName => "Template";
    }
}
