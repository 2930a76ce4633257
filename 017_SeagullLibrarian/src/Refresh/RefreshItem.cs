using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Seagull.Librarian.Refresh
{
	/// <summary>
	/// One changed item of a refresh, with the changes found below it (null when none were looked
	/// for).
	/// </summary>
	public class RefreshItem<T>
	{
		public RefreshItem(T item, ChangeType changeType, List<RefreshItem<T>> children)
		{
			Item = item;
			ChangeType = changeType;
			Children = children == null ? null : new ReadOnlyCollection<RefreshItem<T>>(children);
		}

		public T Item { get; private set; }

		public ChangeType ChangeType { get; private set; }

		public ReadOnlyCollection<RefreshItem<T>> Children { get; private set; }
	}

	/// <summary>
	/// The outcome of refreshing one cached scope (a folder path): its own change and the changed
	/// items below it.
	/// </summary>
	public class RefreshChange<T> : IRefreshChange<T>
	{
		public RefreshChange(string path, ChangeType changeType, List<RefreshItem<T>> items)
		{
			Path = path;
			ChangeType = changeType;
			Items = new ReadOnlyCollection<RefreshItem<T>>(items ?? new List<RefreshItem<T>>());
		}

		public string Path { get; private set; }

		public ChangeType ChangeType { get; private set; }

		public ReadOnlyCollection<RefreshItem<T>> Items { get; private set; }
	}

	/// <summary>
	/// The changes of one refresh, by item type; a type that was not refreshed gives null.
	/// </summary>
	public class RefreshChanges
	{
		private readonly Dictionary<ItemType, RefreshChange<Seagull.Librarian.Core.VaultItem>> _changes;

		public RefreshChanges(Dictionary<ItemType, RefreshChange<Seagull.Librarian.Core.VaultItem>> changes)
		{
			_changes = changes;
		}

		public RefreshChange<Seagull.Librarian.Core.VaultItem> this[ItemType itemType]
		{
			get
			{
				RefreshChange<Seagull.Librarian.Core.VaultItem> change;
				_changes.TryGetValue(itemType, out change);
				return change;
			}
		}
	}
}
