/*
 * Empty class with only a parameterless constructor; it holds no state or behavior.
 */
using TellaVio.Entities;
using TellaVio.Web.Libs.Caching;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace TellaVio.Web.Libs
{
    public class TagGatewayCache
    {
        public TagGatewayCache()
        {

        }

    }
    
}
