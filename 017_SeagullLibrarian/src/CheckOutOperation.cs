using System;

namespace Seagull.Librarian
{
  /// <summary>
  /// Locks a vault file without releasing it, the counterpart of CheckInOperation.
  /// </summary>
  class CheckOutOperation : RepositoryClientOperation
  {
    public CheckOutOperation(RepositoryClientSupport support, string path, IntPtr parentWindow)
      : base(support, path, parentWindow, true, false) {
    }

    /// <summary>
    /// Success means the file is now checked out.
    /// </summary>
    protected override bool GetSuccess() {
      return _isLocked;
    }
  }
}
