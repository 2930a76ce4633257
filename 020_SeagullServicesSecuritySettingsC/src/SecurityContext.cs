using System;
using System.Collections.Generic;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Services.SecuritySettings.Client
{
	public abstract class SecurityContext
	{
		// static factory method for access to singleton that follows invariants
		public static SecurityContext Instance { get { return _instance; } }

		public delegate void SDDLsource (List<FileSecurityQuery> fq);
		public static SDDLsource SDDL;

		/// <summary>
		/// Starts on the override context; DisableSecurityCaching replaces it for every later
		/// caller.
		/// </summary>
		private static SecurityContext _instance = new SecurityContextOverride();

        public static void DisableSecurityCaching()
        {
            _instance = SecurityContextNoOverride.Instance;
        }

		public virtual void DisableDoublePromptCheck (){}

		/// <summary>
		/// Signal start of a transaction (everything within one MFC message pump?)
		/// Should cache the response of the first query, and just return that during
		/// subsequent queries until the authorization is cleared by the corresponding
		/// EndTransaction() call.
		/// </summary>
		/// <exception cref="InvalidOperationException"><c>InvalidOperationException</c>.</exception>
		public virtual void BeginTransaction () {}

		/// <summary>
		/// Signal end of transaction (pump returns control for a top-level menu operation)
		/// Clears the authorization for a transaction (pass an empty query for that transaction).
		/// </summary>
		/// <exception cref="InvalidOperationException"><c>InvalidOperationException</c>.</exception>
		public virtual void EndTransaction () {}

		public virtual void ResetTransaction () {}

		public virtual void SuppressUI () {}
		public virtual void EndUISuppression () {}
		public virtual bool IsUIsuppressed () { return false; }

		public virtual void SuppressLogging () {}
		public virtual void EndLogSuppression () {}
		public virtual bool IsLogSuppressed () { return false; }

		public virtual bool HasPermissions (
			string path = null, FileSystemPermission filePermission = 0,
			SecurityPermission permission = 0,
			List<FileSecurityQuery> fileQuery = null,
			List<SecurityPermission> requestedPermissions = null,
			SecurityContextExtraDetails extra = null,
			bool suppressLogging = false, bool suppressUI = false,
			string userName = null)
		{
			// prefer:
			//   HasPermissions (null, FileSystemPermission.empty, SecurityPermission.Read, null, null, deets)
			// to:
			//   HasPermissions()
			// to:
			//   HasPermissions (".", FileSystemPermission.Read, SecurityPermission.empty, null, null, deets)
			if ((path == null) != (filePermission == 0))
			{ // exactly one is null but not both
				throw new ArgumentException ("IVaultSecurity: path and filePermission must be set together.");
			}
			// A single path and a fileQuery list cannot both be used, and neither can a single
			// permission and a requestedPermissions list.
			if (path != null && fileQuery != null)
			{ // path is set and fileQuery is not...ambiguous
				throw new ArgumentException ("IVaultSecurity: set either path or fileSecurityQuery, but not both.");
			}
			if (permission != 0 && requestedPermissions != null)
			{ // permission is set and requestedPermissions is not...ambiguous
				throw new ArgumentException ("IVaultSecurity: set either permission or requestedPermissions, but not both.");
			}
			// The caller expressed their intent some way or another, and none of it conflicted.
			if (fileQuery == null)
			{
				fileQuery = new List<FileSecurityQuery> ();
				// Leaving both file and permission arguments at their defaults builds empty lists
				// and still runs the check.
				if (filePermission != 0) // so path is known to be non-null, due to path/filePermission invariant
				{
					fileQuery.Add (new FileSecurityQuery (path, (uint) filePermission));
				}
			}
			if (requestedPermissions == null)
			{
				requestedPermissions = new List<SecurityPermission> ();
				if (permission != 0)
				{
					requestedPermissions.Add (permission);
				}
			}
			if (extra == null)
			{ // they didn't need any extra to pass
				// (for now), so we create the object, copy input
				// here, and...
				extra = new SecurityContextExtraDetails ();
			}
			// ...always get the requestedPermissions and fileQuery into
			// extra here.
			extra.requestedPermissions = requestedPermissions;
			extra.fileQuery = fileQuery;

			// Bypass mode sends the check to the no-override context rather than the current
			// instance.
			SecurityContext context = _instance.IsBypassMode () ? SecurityContextNoOverride.Instance : _instance;
			if (fileQuery.Count > 0)
			{
				// SDDL is invoked only when file queries exist; if no delegate has been assigned,
				// this call throws.
				SDDL (fileQuery);
			}
			// The instance-level suppression flags are ORed in, so a per-call false cannot turn
			// suppression off.
			return context.HasPermissions (fileQuery, requestedPermissions, out extra.allowed, out extra.potential, suppressLogging || IsLogSuppressed(), suppressUI || IsUIsuppressed (), userName);
		}

		protected abstract bool HasPermissions (List<FileSecurityQuery> fileSecurityQuery, List<SecurityPermission> requestedPermissions, out List<SecurityPermission> allowed, out List<SecurityPermission> potential, bool suppressLogging, bool suppressUI, string userName);
		protected virtual bool IsBypassMode () { return false; }
		protected virtual void SetBypassMode () { }
	}
}
