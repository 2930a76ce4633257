/*
 * Groups refresh items of any type under a single change kind, exposed read-only.
 */
using System.Collections.ObjectModel;

namespace Seagull.Librarian.Refresh
{
    public interface IRefreshChange<T>
    {
        ReadOnlyCollection<RefreshItem<T>> Items { get; }
        ChangeType ChangeType { get; }
    }
}
