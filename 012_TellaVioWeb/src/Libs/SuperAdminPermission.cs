/*
 * Marker authorization requirement with no data; an authorization handler decides whether it is
 * met.
 */
using Microsoft.AspNetCore.Authorization;

namespace TellaVio.Web.Libs
{
    public class SuperAdminPermission : IAuthorizationRequirement
    {
    }
}
