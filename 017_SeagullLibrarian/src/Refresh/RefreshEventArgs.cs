/*
 * Declares a refresh callback that receives the changes and an exception together.
 */
using System;

namespace Seagull.Librarian.Refresh
{
    public delegate void RefreshEventHandler(object sender, RefreshChanges changes, Exception ex);
}
