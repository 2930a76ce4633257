using System;
using System.IO;
using System.Windows.Forms;
using Seagull.Framework.Utility;

namespace Seagull.Librarian
{
  /// <summary>
  /// Checks a local file into the vault with a comment and state chosen in SubmitForm. The lock is
  /// never released by this operation itself.
  /// </summary>
  class SubmitOperation : RepositoryClientOperation
  {
    private string _fileSystemPath;
    private SubmitForm _submitForm;
    private bool _success;

    public SubmitOperation(RepositoryClientSupport marshal, string path, string fileSystemPath, IntPtr parentWindow)
      : base(marshal, path, parentWindow, true, true)
    {
      _fileSystemPath = fileSystemPath;
    }

    /// <summary>
    /// The user can cancel here, before the lock step. Any result other than OK stops the
    /// operation.
    /// </summary>
    protected override bool OnBeforeLock()
    {
      if (!base.OnBeforeLock())
        return false;

      _submitForm = new SubmitForm(_path, SubmitForm.SubmitMode.CheckIn);
      _submitForm.LeaveCheckedOut = !_doUnlock;
      _submitForm.Comments = null;
      _submitForm.RepositoryClientSupport = _support;
      _submitForm.CheckEditPermission = !_hasEditPermission;

      DialogResult result = _submitForm.ShowDialog(new WindowWrapper(_parentWindow));

      // The form's checkbox overrides the unlock choice passed to the constructor.
      _doUnlock = !_submitForm.LeaveCheckedOut;

      return result == DialogResult.OK;
    }

    protected override void OnLocked()
    {
      // A null or empty file system path submits no file data, for example when only metadata
      // changes.
      byte[] data = null;
      if (!String.IsNullOrEmpty(_fileSystemPath))
        data = File.ReadAllBytes(_fileSystemPath);

      Seagull.Librarian.Core.VaultItem item = new Seagull.Librarian.Core.VaultItem();
      item.FileData = data;
      item.Comment = _submitForm.Comments;
      // The vault item stays locked when the user chooses to keep the file checked out.
      item.Locked = !_doUnlock;  // We get here by checking in the locked file.  If doUnlock is True, we want to unlock the file.  In this case we want to set item.Locked to false.  If doUnlock is False then we want to set item.Lock to true
      if (_submitForm.SelectedFileState != null)
        item.State = _submitForm.SelectedFileState.Name;

      _success = Seagull.Librarian.Core.Vault.Put(_path, item);

      // On failure, lock state, draft and cached properties are left untouched.
      if (!_success)
        return;

      _isLocked = !_doUnlock;

      // Once the check-in succeeds, the local draft is no longer needed.
      _support.DeleteDraft(_path);

      _exists = true;

      // Cached properties are re-read from the vault so later reads reflect the new revision.
      _support.Properties[_path] = Seagull.Librarian.Core.Vault.Get(_path, _support.CachedProperties);
    }

    protected override bool OnBeforeUnlock()
    {
      // Checkin op never unlocks
      return false;
    }

    protected override bool GetSuccess()
    {
      return _success;
    }
  }
}
