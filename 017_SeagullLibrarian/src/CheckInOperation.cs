/*
 * Check-in operation built on RepositoryClientOperation; it counts as successful whenever the item
 * does not exist or is not locked.
 */
using System;

namespace Seagull.Librarian
{
  class CheckInOperation : RepositoryClientOperation
  {
    public CheckInOperation(RepositoryClientSupport support, string path, IntPtr parentWindow)
      : base(support, path, parentWindow, false, true) {
    }

    protected override bool GetSuccess() {
      return !_exists || !_isLocked;
    }
  }
}
