/*
 * Plain holder that bundles file security queries and requested permissions with allowed and
 * potential permission lists.
 */
using System.Collections.Generic;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Services.SecuritySettings.Client
{
    public class SecurityContextExtraDetails
    {
        public List<FileSecurityQuery> fileQuery;
        public List<SecurityPermission> requestedPermissions;
        /// <summary>
        /// Unlike the first two lists, these start empty rather than null.
        /// </summary>
        public List<SecurityPermission> allowed = new List<SecurityPermission>();
        public List<SecurityPermission> potential = new List<SecurityPermission>();
    }
}
