/*
 * Exception raised when a permission check fails, always with the PermissionDenied code. It
 * records the application permission, the file-system permission or both, and builds its message
 * from resource format strings that name the current Windows user.
 */
using System;
using System.Security.Principal;
using Seagull.Services.SecuritySettings.Contracts;

namespace Seagull.Librarian.Core {
	public class VaultSecurityException : VaultException {

		public SecurityPermission SecurityPermission => _securityPermission;

		public FileSystemPermission FileSystemPermission => _fileSystemPermission;

		/// <summary>
		/// True only when the exception carries a non-blank path and a file-system permission other
		/// than None; the permission-only constructor passes no path to the base.
		/// </summary>
		public bool HasFileSystemPermissionViolation => !String.IsNullOrWhiteSpace(Path) && FileSystemPermission != FileSystemPermission.None;

		public VaultSecurityException(SecurityPermission permission) : base(GetApplicationPermissionViolationMessage(permission), VaultException.Code.PermissionDenied) {
			_securityPermission = permission;
		}

		public VaultSecurityException(string path, FileSystemPermission permission) : base(GetFileSystemPermissionViolationMessage(path, permission), VaultException.Code.PermissionDenied, path) {
			_fileSystemPermission = permission;
		}

		public VaultSecurityException(string path, FileSystemPermission fileSystemPermission, SecurityPermission securityPermission, bool violateBothPermissions) : base(GetPermissionViolationMessage(path, fileSystemPermission, securityPermission, violateBothPermissions), VaultException.Code.PermissionDenied, path) {
			_securityPermission = securityPermission;
			_fileSystemPermission = fileSystemPermission;
		}

		/// <summary>
		/// Chooses the text by which checks apply: a file-system violation alone, or an application
		/// violation alone, reuses the matching single message. When both apply, or neither does,
		/// the combined text is used, and violateBothPermissions picks the wording that needs both
		/// permissions or the one that needs either.
		/// </summary>
		private static string GetPermissionViolationMessage(string fileSystemPath, FileSystemPermission fileSystemPermission, SecurityPermission securityPermission, bool violateBothPermissions) {
			var fileSystemPermissionViolation = !String.IsNullOrWhiteSpace(fileSystemPath) && fileSystemPermission != FileSystemPermission.None;
			var securityPermissionViolation = securityPermission != SecurityPermission.None;

			if (fileSystemPermissionViolation && !securityPermissionViolation) {
				return GetFileSystemPermissionViolationMessage(fileSystemPath, fileSystemPermission);
			}
			else if (!fileSystemPermissionViolation && securityPermissionViolation) {
				return GetApplicationPermissionViolationMessage(securityPermission);
			}

			// Only five arguments are passed, {0} to {4}, and the combined texts use only those.
			var message = violateBothPermissions ? Properties.Resources.ErrorFileSystemPermission_ApplicationPermission_Denied_NeedBoth : Properties.Resources.ErrorFileSystemPermission_ApplicationPermission_Denied_NeedEither;
			return string.Format(message, WindowsIdentity.GetCurrent().Name, fileSystemPath, SecurityPermissions.FileSystemPermissionName(fileSystemPermission), GetSecurityApplicationName(securityPermission), SecurityPermissions.PermissionName(securityPermission));
		}

		private static string GetApplicationPermissionViolationMessage(SecurityPermission permission) {
			// Arguments go in this order: {0} the user name, {1} the permission name, {2} the
			// application name.
			return string.Format(Seagull.Librarian.Core.Properties.Resources.ErrorApplicationPermissionDenied, WindowsIdentity.GetCurrent().Name, SecurityPermissions.PermissionName(permission), GetSecurityApplicationName(permission));
		}

		private static string GetFileSystemPermissionViolationMessage(string path, FileSystemPermission permission) {
			return string.Format(Seagull.Librarian.Core.Properties.Resources.ErrorFileSystemPermissionDenied, WindowsIdentity.GetCurrent().Name, path, SecurityPermissions.FileSystemPermissionName(permission));
		}

		private static string GetSecurityApplicationName(SecurityPermission permission) {
			// When ApplicationName returns null, the message gets an empty string instead.
			return SecurityPermissions.ApplicationName(SecurityPermissions.GetSecurityApplication(permission)) ?? "";
		}

		private SecurityPermission _securityPermission;
		private FileSystemPermission _fileSystemPermission;
	}
}
