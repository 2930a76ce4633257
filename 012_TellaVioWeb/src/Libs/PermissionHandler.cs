/*
 * Decides ASP.NET Core authorization requirements from the user's claims and a cached user record.
 * HandleAsync walks a snapshot of the pending requirements and, for each requirement type, checks
 * admin-flag claims and the looked-up user's UserType and CompanyID. It succeeds at most one
 * requirement per call, because it returns right after the first success. It never calls Fail, so
 * requirements it does not satisfy stay pending. GetUser finds the record by the "email" claim
 * first and falls back to the claim named by ConfigSettings.ExternalTokenUsernameField.
 */
using TellaVio.Entities;
using TellaVio.Repository;
using TellaVio.Web.Libs.Caching;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace TellaVio.Web.Libs
{
    public class PermissionHandler : IAuthorizationHandler
    {
        private readonly ConfigSettings configSettings;
        private readonly ILogger<PermissionHandler> logger;
        private readonly IDataCache dataCache;

        public PermissionHandler(IDataCache dataCache, ConfigSettings configSettings, ILogger<PermissionHandler> logger)
        {
            this.dataCache = dataCache;
            this.configSettings = configSettings;
            this.logger = logger;
        }

        public async Task HandleAsync(AuthorizationHandlerContext context)
        {
            // Iterating a copy keeps the loop unaffected by changes that Succeed makes to the
            // pending set.
            var pendingRequirements = context.PendingRequirements.ToList();
            foreach (var requirement in pendingRequirements)
            {
                // Add and Edit share one rule: the tellavioadmin claim, or a known user who is not
                // "View Only" and belongs to a company.
                if (requirement is AddPerimission || requirement is EditPermission)
                {
                    logger.LogDebug("PermissionHandler.HandleAsync ADD");
                    bool isAdmin = IsTellaVioAdmin(context.User);
                    logger.LogDebug($"PermissionHandler.HandleAsync isAdmin = {isAdmin}");
                    var user = await GetUser(context.User);
                    var userNull = user == null;
                    logger.LogDebug($"PermissionHandler.HandleAsync userNull = {userNull}");
                   
                    // Example: a user with UserType "Create, Edit, Delete" and a null CompanyID
                    // fails here unless the admin claim is present, because a company is required.
                    if (isAdmin || (user != null && user.UserType != "View Only"
                        && user.CompanyID != null))
                    {
                        logger.LogDebug("PermissionHandler.HandleAsync SUCCESS");
                        context.Succeed(requirement);
                        return;
                    }

                    logger.LogDebug("PermissionHandler.HandleAsync Add FAILED");
                    if(user != null)
                        logger.LogDebug($"PermissionHandler.HandleAsync user.UserType={user.UserType} and cmpId={user.CompanyID}");
                }
                else if (requirement is DeletePermission)
                {
                    bool isAdmin = IsTellaVioAdmin(context.User);
                    var user = await GetUser(context.User);

                    // Delete needs the admin claim or the exact UserType "Create, Edit, Delete";
                    // company membership is not checked.
                    if (isAdmin || (user != null && user.UserType == "Create, Edit, Delete"))
                    {
                        context.Succeed(requirement);
                        return;
                    }

                }
                else if (requirement is AdminOrSuperAdminPermission)
                {
                    var user = await GetUser(context.User);
                    var isAdminSuperAdmin = IsTellaVioAdmin(context.User);
                    // A user counts as a system admin here when they have full rights and no
                    // CompanyID, the reverse of the company rule for Add and Edit.
                    var isNormalSysAdmin = (user != null && user.UserType == "Create, Edit, Delete" && user.CompanyID == null);
                    if (isAdminSuperAdmin || isNormalSysAdmin)
                    {
                        context.Succeed(requirement);
                        return;
                    }
                }
                else if (requirement is SuperAdminPermission)
                {
                    // Only the tellaviosuperadmin claim decides; the user is still looked up but
                    // the result is not used.
                    var user = await GetUser(context.User);
                    bool isSuperAdmin = IsTellaVioSuperAdmin(context.User);

                    if (isSuperAdmin)
                    {
                        context.Succeed(requirement);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// If several claims share a type, the last one wins. A missing claim leaves its value
        /// null, and that value is passed to the cache unchanged. The result is null when neither
        /// lookup finds a user.
        /// </summary>
        private async Task<Sysuser?> GetUser(ClaimsPrincipal principal)
        {
            String? email = null;
            String? username = null;
            foreach (var claim in principal.Claims)
            {
                logger.LogDebug($"PermissionHandler.GetUser claim={claim}");
                if (claim.Type == "email")
                {
                    email = claim.Value;
                }
                else if (claim.Type == configSettings.ExternalTokenUsernameField)
                {
                    username = claim.Value;
                }
            }

            logger.LogDebug("PermissionHandler.GetUser got email =" + email +", username="+username);
            Sysuser? user = await dataCache.UserExistsByEmail(email);

            if (user == null)
                user = await dataCache.UserExistsByUsername(username);

            return user;
        }

        /// <summary>
        /// Only the claim's presence counts; its value is never examined.
        /// </summary>
        public bool IsTellaVioAdmin(ClaimsPrincipal principal)
        {
            foreach (var claim in principal.Claims)
            {
                if (claim.Type == "tellavioadmin")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Presence-only test like IsTellaVioAdmin but for a separate claim, so a principal with
        /// only tellaviosuperadmin fails Add, Edit, Delete and AdminOrSuperAdmin unless its user
        /// record qualifies.
        /// </summary>
        public bool IsTellaVioSuperAdmin(ClaimsPrincipal principal)
        {
            foreach (var claim in principal.Claims)
            {
                if (claim.Type == "tellaviosuperadmin")
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsOwner(ClaimsPrincipal user, object resource)
        {
            return true;
        }

        private bool IsSponsor(ClaimsPrincipal user, object resource)
        {
            return true;
        }
    }
}
