/*
 * Gates Librarian operations on security permissions through one static switch, ValidationEnabled,
 * which starts false and makes every check return at once while it stays false.
 * HasPotentialPermission asks SecurityManager and, if that throws, reports the permission as
 * granted only when validation is off. The Validate methods turn a revision state or a file-state
 * number into a permission. They then pass it to the two-argument ValidatePermission, which asks
 * SecurityContext and throws VaultSecurityException on refusal.
 */
using Seagull.Services.SecuritySettings.Client;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Librarian.Core
{
    // This class validates security
    internal class SecuritySupport
    {
        // If false, skip security check because the feature is disabled
        private static bool _validationEnabled = false;

        /// <summary>
        /// This is static, so setting it changes the result of every later call through this class.
        /// </summary>
        internal static bool ValidationEnabled
        {
            get { return _validationEnabled; }
            set { _validationEnabled = value; }
        }

        public static bool HasPotentialPermission( SecurityPermission permission )
        {
            bool bHasPermission = true;
            try
            {
                bHasPermission = SecurityManager.Instance.HasPotentialPermission( permission, true );
            }
            catch
            {
                // The permission could not be determined. Only report it as granted
                // when security validation is disabled.
                bHasPermission = !_validationEnabled;
            }

            return bHasPermission;
        }

        public static void ValidateOpenPermission( RepositoryRevision revision )
        {
            if ( !_validationEnabled )
            {
                return;
            }

            bool bIsPublished = WorkflowSupport.IsStatePublished( revision.State );
            // A published state requires the published-open permission, and any other state
            // requires the local-open one.
            SecurityPermission permission = bIsPublished ? SecurityPermission.LibrarianFileOpenPublished : SecurityPermission.LibrarianFileOpenLocal;
            ValidatePermission( permission );
        }

        internal static void ValidateFileStatePermission( int enumeration )
        {
            if ( !_validationEnabled )
            {
                return;
            }

            // The int is cast to uint, so a negative value wraps around; for example, -1 becomes
            // 4294967295.
            SecurityPermission permission = SecurityPermissions.GetSecurityPermission(
                SecurityApplication.LibrarianFileStates,
                (uint) enumeration );
            ValidatePermission( permission );
        }

        internal static void ValidatePermission( SecurityPermission permission )
        {
            if ( !_validationEnabled )
            {
                return;
            }

            // Callers that give no application are checked against the Librarian application.
            ValidatePermission( SecurityApplication.Librarian, permission );
        }

        internal static void ValidatePermission( SecurityApplication application, SecurityPermission permission )
        {
            if ( !_validationEnabled )
            {
                return;
            }

            bool allowed = SecurityContext.Instance.HasPermissions( null, FileSystemPermission.None, permission, null, null, null, false, false, null );
            if ( !allowed )
            {
                // Refusal surfaces only as this exception, since the method returns nothing, so
                // callers that want to recover must catch it.
                throw new VaultSecurityException( permission );
            }
        }
    }
}
