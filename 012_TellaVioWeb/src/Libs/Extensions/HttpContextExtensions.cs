/*
 * Reads values from claims of the current request's user, returning null when the context, user or
 * claim is missing. The company lookup exists for both an accessor and a controller, with the same
 * parsing. The reader ID uses that parsing too, while the user name is returned as a raw string.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace TellaVio.Web.Libs.Extensions
{
    public static class HttpContextExtensions
    {
        public static long? GetCompanyID(this IHttpContextAccessor httpContextAccessor)
        {
            var company = httpContextAccessor?.HttpContext?.User?.FindFirst("cmpid")?.Value;
            long? id = null;
            long companyid;
            // A missing claim becomes "-1", which parses but is then rejected. So a missing claim,
            // an unparseable value and a literal "-1" all give null. For example, "42" gives 42
            // and "abc" gives null.
            if (long.TryParse(company ?? "-1", out companyid) && companyid != -1)
            {
                id = companyid;
            }
            return id;
        }
        public static long? GetCompanyID(this Controller controller)
        {
            var company = controller.HttpContext?.User?.FindFirst("cmpid")?.Value;
            long? id = null;
            long companyid;
            var result = long.TryParse(company ?? "-1", out companyid);
            if (result && companyid != -1)
            {
                id = companyid;
            }
            return id;
        }
        public static long? GetReaderID(this Controller controller)
        {
            var reader = controller.HttpContext?.User?.FindFirst("readerid")?.Value;
            long? id = null;
            long readerid;
            // Same sentinel rule as the company lookup, applied to the "readerid" claim.
            var result = long.TryParse(reader ?? "-1", out readerid);
            if (result && readerid != -1)
            {
                id = readerid;
            }
            return id;
        }
        public static string GetUserName(this Controller controller)
        {
            // The "name" claim is preferred, and the standard name claim type is the fallback. The
            // result is null if neither claim is present.
            var id = (controller.HttpContext?.User?.FindFirst("name") ?? controller.HttpContext?.User?.FindFirst(System.Security.Claims.ClaimTypes.Name))?.Value;

            return id;
        }
    }
}
