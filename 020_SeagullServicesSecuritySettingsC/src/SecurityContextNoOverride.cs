/*
 * Delegates a permission check to SecurityManager and reports success only when every file query
 * got what it requested and the allowed count matches the requested count.
 */
using System.Collections.Generic;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Services.SecuritySettings.Client
{
    public class SecurityContextNoOverride : SecurityContext
    {
        static private SecurityContextNoOverride _instance = new SecurityContextNoOverride();

        public SecurityContextNoOverride() { }
        public static SecurityContextNoOverride Instance { get { return _instance; } }

        protected override bool HasPermissions(List<FileSecurityQuery> fileSecurityQuery, List<SecurityPermission> requestedPermissions,
            out List<SecurityPermission> allowed, out List<SecurityPermission> potential, bool suppressLogging, bool suppressUI, string userName = null)
        {
            // Passes the inverse of suppressUI, so prompts may appear unless the caller suppresses
            // them.
            SecurityManager.Instance.HasPermissions(requestedPermissions, out allowed, out potential, fileSecurityQuery, !suppressUI, suppressLogging, userName);
            // A single mismatched file query fails the whole check early.
            foreach (var q in fileSecurityQuery)
                if (q.allowed != q.requested)
                    return false;
            // Only the counts are compared: 2 requested and 2 allowed returns true.
            return allowed.Count == requestedPermissions.Count;
        }
    }
}
