/*
 * Returns the current user's "jti" claim as an int. If the claim is missing or its value is not an
 * int, the method returns 0.
 */
using Microsoft.AspNetCore.Http;

namespace TellaVio.Web.Libs.Extensions
{
        public static class IHttpContextAccessorExtension
        {
                public static int CurrentUser(this IHttpContextAccessor httpContextAccessor)
                    {
                    var id = httpContextAccessor?.HttpContext?.User?.FindFirst("jti")?.Value;
                    int user;
                    int.TryParse(id ?? "0", out user);
                    return user;
                    }
         }
    }
