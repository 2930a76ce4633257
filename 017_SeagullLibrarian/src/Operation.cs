/*
 * Runs a lock, unlock or lock-then-act cycle on one vault item. Execute calls OnExecute, which
 * records whether the item exists and is checked out. If locking was requested, it then checks
 * edit permission and any other user's lock, and asks for confirmation through OnBeforeLock before
 * locking. OnLocked runs next, and the unlock step runs last. Subclasses choose the lock and
 * unlock flags, react in OnLocked and define success through GetSuccess. SaveDraftOperation locks,
 * copies the item to a draft, and reports that copy as its result.
 */
using System;
using global::Seagull.Librarian.Core;
using Seagull.Librarian.Core;
using SecurityPermission = Seagull.Services.SecuritySettings.Contracts.SecurityPermission;
using System.Windows.Forms;
using Seagull.Services.SecuritySettings.Contracts;
using System.Security.Principal;
using Seagull.Framework.Utility;

namespace Seagull.Librarian
{
	#region 抽象操作

	internal abstract class RepositoryClientOperation
	{
		protected RepositoryClientSupport _support;
		protected string _path;
		protected bool _doLock;
		protected bool _doUnlock;
		protected IntPtr _parentWindow;

		/// <summary>
		/// Set again at the start of every Execute. _isLocked then follows the lock taken or
		/// released during that call.
		/// </summary>
		protected bool _exists;
		protected bool _isLocked;
		protected bool _hasEditPermission;

		private IWorkflow _workflow;

		protected abstract bool GetSuccess();

		public bool IsItemLocked
		{
			get { return _isLocked; }
		}

		public bool Success
		{
			get
			{
				return GetSuccess();
			}
		}

		public IWorkflow Workflow
		{
			get
			{
				// Fetched from the support object on first read and cached for the life of the
				// operation.
				if (_workflow == null)
				{
					_workflow = _support.GetWorkflow(_path);
				}
				return _workflow;
			}
		}

		protected virtual bool OnBeforeLock()
		{
			// A missing item or an item already checked out needs no check-out prompt, so the
			// confirmation setting is only consulted for an existing, unlocked item.
			if (!_exists || _isLocked)
			{
				return true;
			}

			VaultSettings settings = VaultSettings.Load();
			if (settings.ConfirmOnCheckOut)
			{
				string path = RepositoryClientSupport.GetBaseLibrarianPath(_path);
				return _support.OnCheckingOut(path);
			}

			return true;
		}

		protected virtual void OnLocked()
		{
		}

		protected virtual bool OnBeforeUnlock()
		{
			return true;
		}

		public RepositoryClientOperation(RepositoryClientSupport support, string path, IntPtr parentWindow, bool doLock, bool doUnlock)
		{
			_support = support;
			_path = path;
			_parentWindow = parentWindow;

			_doLock = doLock;
			_doUnlock = doUnlock;
		}

		public bool Execute()
		{
			OnExecute();
			return GetSuccess();
		}

		private void OnExecute()
		{
			_exists = Vault.Exists(_path, null);
			// Short-circuit: IsCheckedOut is only queried for items that exist.
			_isLocked = _exists && _support.IsCheckedOut(_path);

			if (_doLock)
			{
				_support.GetCurrentState(_path);

				bool canLock = true;
				if (_exists && !_isLocked)
				{
					_hasEditPermission = _support.HasPermission(SecurityPermission.Modify | SecurityPermission.Write, true);
					if (!_hasEditPermission)
					{
						canLock = false;
					}
					else
					{
						string lockUser = _support.GetLockUser(_path);
						// A lock held by a different account, compared case-insensitively with the
						// current Windows identity name, blocks locking and is reported. An empty
						// lock user or the current user's own name lets locking go on.
						if (!string.IsNullOrEmpty(lockUser) &&
							!StringUtility.EqualInvariantCultureIgnoreCase(lockUser, WindowsIdentity.GetCurrent().Name))
						{
							string filePath = RepositoryClientSupport.GetBaseLibrarianPath(_path);
							_support.OnFileLockedByOtherUser(filePath);
							canLock = false;
						}
					}
				}

				// OnBeforeLock is only evaluated when canLock is true, so no confirmation is shown
				// when permission is lacking or another user holds the lock.
				if (canLock && OnBeforeLock())
				{
					if (_exists && !_isLocked)
					{
						// The cached revision is passed only when the support's properties for
						// this path contain one; otherwise null is passed.
						int? revision = null;
						if (_support.Properties.ContainsKey(_path) &&
							_support.Properties[_path].ContainsKey(VaultItem.Property.Revision))
						{
							revision = _support.Properties[_path].Revision;
						}
						try
						{
							Vault.Lock(_path, revision);
							_isLocked = true;
						}
						catch (VaultException vx)
						{
							// OldRevision means the cached revision is stale. If the user accepts,
							// the item is locked again without a revision. Other codes leave
							// _isLocked false.
							if (vx.ExceptionCode == VaultException.Code.OldRevision)
							{
								string filePath = RepositoryClientSupport.GetBaseLibrarianPath(_path);
								if (_support.OnFileModifiedByOtherUser(filePath))
								{
									Vault.Lock(_path);
									_isLocked = true;
								}
							}
							else if (vx.ExceptionCode == VaultException.Code.NoPermission)
							{
								_support.OnPermissionDenied(SecurityPermission.Modify | SecurityPermission.Write);
							}
						}
					}

					// OnLocked also runs for an item that does not exist yet, so a new item can be
					// acted on without a lock.
					if (_isLocked || !_exists)
					{
						OnLocked();
					}
				}
			}

			// Also releases a lock taken earlier in this same call when both flags are set.
			if (_doUnlock && _exists && _isLocked)
			{
				if (OnBeforeUnlock())
				{
					Vault.Unlock(_path);
					_isLocked = false;
				}
			}
		}
	}

	#endregion

	#region 存为草稿

	internal class SaveDraftOperation : RepositoryClientOperation
	{
		bool _saved;

		/// <summary>
		/// Locks without unlocking, so the item stays checked out after the draft copy.
		/// </summary>
		public SaveDraftOperation(RepositoryClientSupport support, string path, IntPtr parentWindow)
			: base(support, path, parentWindow, true, false)
		{ }

		protected override void OnLocked()
		{
			_saved = _support.CopyToDraft(_path);
		}

		/// <summary>
		/// Stays false when OnLocked never ran, for example when locking was refused.
		/// </summary>
		protected override bool GetSuccess()
		{
			return _saved;
		}
	}

	#endregion
}
