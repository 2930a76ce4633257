/*
 * Checks whether one user, taken from the first argument or else editor, holds three Librarian
 * permissions and prints allowed or denied for each. Handlers registered first report a lost
 * service and any override or signature offer, before any check runs.
 */
using System;
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;

namespace SecuritySettings.Example
{
    /// <summary>
    /// Checks three Librarian permissions for a user through SecurityContext, against the
    /// security settings service named in App.config (stubs/SecuritySettingsService).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string user = args.Length > 0 ? args[0] : "editor";
            // told makes the lost-service message print once, however often LostService is raised.
            bool told = false;
            SecurityManager.LostService += (sender, e) =>
            {
                if (!told)
                    Console.WriteLine("The security settings service cannot be reached.");
                told = true;
            };
            SecurityManager.OverrideRequested += (sender, e) =>
                Console.WriteLine("{0} offered for: {1}", e.signature ? "Signature" : "Login override", string.Join(", ", e.permissions.ConvertAll(SecurityPermissions.PermissionName)));

            Console.WriteLine("Security enabled: {0}", SecurityManager.Instance.IsSecurityEnabled());
            // All three checks run inside one ScopedSecurityContext, disposed after the loop.
            using (new ScopedSecurityContext())
            {
                foreach (SecurityPermission permission in new[] { SecurityPermission.Librarian_Run, SecurityPermission.Librarian_FullFileControl, SecurityPermission.Librarian_Administer })
                {
                    // Named arguments pass the permission and the user name taken from args.
                    bool allowed = SecurityContext.Instance.HasPermissions(permission: permission, userName: user);
                    Console.WriteLine("{0}: {1} / {2}: {3}", user, SecurityPermissions.ApplicationName(permission),
                        SecurityPermissions.PermissionName(permission), allowed ? "allowed" : "denied");
                }
            }
            return 0;
        }
    }
}
