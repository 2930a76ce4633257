/*
 * Carries a Code that classifies the vault failure and, for one constructor, the path involved, on
 * top of the usual message and inner exception.
 */
using System;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Represents an exception that occurs while using the Seagull Vault
	/// </summary>
	public class VaultException : ApplicationException
	{
		#region Members
		/// <summary>
		/// Stays Unspecified when the message-only constructor is used, because Unspecified is the
		/// enum's zero value.
		/// </summary>
		private Code _code;
		/// <summary>
		/// Set only by the path constructor; null for every other constructor.
		/// </summary>
		private string _path;
		#endregion

		#region Properties

		public VaultException.Code ExceptionCode
		{
			get { return _code; }
		}

		public string Path
		{
			get { return _path; }
		}
		#endregion

		#region Constructor

		public VaultException(string msg, VaultException.Code code)
			: base(msg)
		{
			this._code = code;
		}

		public VaultException(string msg, VaultException.Code code, string path)
			: base(msg)
		{
			this._code = code;
			this._path = path;
		}

		public VaultException(string msg, VaultException.Code code, Exception innerException)
			: base(msg, innerException)
		{
			this._code = code;
		}

		public VaultException(string msg)
			: base(msg)
		{
		}
		#endregion

		#region Code Enumeration

		/// <summary>
		/// The members after FileIsCheckedIn add no new values: each aliases an earlier code, so
		/// FileLocked equals LockedByAnotherUser and the two names compare equal.
		/// </summary>
		public enum Code
		{
			Unspecified,
			DbNotConfigured,
			DbCantConnect,
			DbSchemaMismatch,
			InvalidPath,
			InvalidOperation,
			InvalidPropertyValue,
			PathNotFound,
			DirectoryNotFound,
			DirectoryCreateFailed,
			DirectoryAlreadyExists,
			DirectoryHasChildren,
			LockedByAnotherUser,
			FileNotFound,
			FileAlreadyExists,
			FileAlreadyExistsDeleted,
			FileModified,
			RevisionNotFound,
			RevisionCreateFailed,
			TransactionNotFound,
			TransactionCreateFailed,
			StateNotFound,
			StateAlreadyExists,
			StateMaxedOut,
			StateInUse,
			StateNotAllowed,
			PermissionDenied,
			IsDirectory,
			DirectoryExists,
			DirectoryIsARoot,
			FileIsCheckedIn,
			// The names the Librarian dialogs use for the codes above.
			FileOrDirectoryNotFound = PathNotFound,
			DataBaseAccessError = DbCantConnect,
			DirectoryNameExists = DirectoryAlreadyExists,
			FileExists = FileAlreadyExists,
			FileExistsDeleted = FileAlreadyExistsDeleted,
			FileLocked = LockedByAnotherUser,
			NoPermission = PermissionDenied,
			OldRevision = FileModified,
		};

		#endregion
	}
}
