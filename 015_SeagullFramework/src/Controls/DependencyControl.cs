/*
 * Keeps a set of items in _items, keyed by id, and lets the user tick which other items the
 * selected one depends on. Fill Items before setting SelectedItemId, because the setter calls
 * RefreshList, which builds the check list from _items and ticks the entries found in the selected
 * item's Dependencies. A tick calls AddDependency, which uses the depth-first search in DependsOn
 * to refuse a circle. An untick calls RemoveDependency and then asks DependsOn whether the link
 * still holds through other items. The _filling flag keeps ItemCheck events raised while the list
 * is rebuilt from being handled as user edits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Seagull.Framework.Properties;

namespace Seagull.Framework.Controls
{
    /// <summary>
    /// One item of a DependencyControl: its id, the name shown for it and the ids it depends on.
    /// </summary>
    public class DependencyItem
    {
        public DependencyItem(object id, string name, IList dependencies)
        {
            Id = id;
            Name = name;
            // A null list becomes an empty ArrayList, so Contains, Add and Remove never meet null.
            Dependencies = dependencies ?? new ArrayList();
        }

        public object Id { get; private set; }
        public string Name { get; set; }
        public IList Dependencies { get; private set; }

        /// <summary>
        /// CheckedListBox shows each entry by its ToString, so the list displays Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Edits the dependencies of the selected item (_itemId) with a check list of the other items.
    /// A dependency that would close a circle is refused with a message.
    /// </summary>
    public class DependencyControl<T> : UserControl
    {
        protected T _itemId;
        protected Dictionary<T, DependencyItem> _items = new Dictionary<T, DependencyItem>();
        /// <summary>
        /// With CheckOnClick, one click toggles an entry instead of first selecting it.
        /// </summary>
        private readonly CheckedListBox _dependencyList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private bool _filling;

        public DependencyControl()
        {
            Controls.Add(_dependencyList);
            _dependencyList.ItemCheck += OnItemCheck;
        }

        public IDictionary<T, DependencyItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// The item whose dependencies are edited.
        /// </summary>
        public T SelectedItemId
        {
            get { return _itemId; }
            set
            {
                _itemId = value;
                RefreshList();
            }
        }

        /// <summary>
        /// True when item depends on dependency, directly or through other items.
        /// </summary>
        public bool DependsOn(T item, T dependency)
        {
            // This is an iterative depth-first walk over Dependencies. For example, with A→B and
            // B→C, DependsOn(A, C) pops A, pushes B, pops B and meets C, so it returns true. The
            // start item itself is never compared with dependency.
            var visited = new HashSet<T>();
            var pending = new Stack<T>();
            pending.Push(item);
            while (pending.Count > 0)
            {
                T current = pending.Pop();
                DependencyItem currentItem;
                // The visited set stops the walk from looping on an existing circle. Ids missing
                // from _items are still compared when they are pushed, but they are not expanded.
                if (!visited.Add(current) || !_items.TryGetValue(current, out currentItem))
                    continue;
                // OfType skips list entries that are not of type T.
                foreach (T next in currentItem.Dependencies.OfType<T>())
                {
                    if (EqualityComparer<T>.Default.Equals(next, dependency))
                        return true;
                    pending.Push(next);
                }
            }
            return false;
        }

        /// <summary>
        /// Adds dependency to item's list unless dependency already depends on item (a circle).
        /// </summary>
        public bool AddDependency(T item, T dependency)
        {
            // A circle would close if dependency already reaches item. For example, if B→A exists,
            // then AddDependency(A, B) calls DependsOn(B, A), gets true, and refuses.
            if (EqualityComparer<T>.Default.Equals(item, dependency) || DependsOn(dependency, item))
                return false;
            // An existing entry is not added twice, but the method still returns true.
            if (!_items[item].Dependencies.Contains(dependency))
                _items[item].Dependencies.Add(dependency);
            return true;
        }

        public void RemoveDependency(T item, T dependency)
        {
            _items[item].Dependencies.Remove(dependency);
        }

        protected void RefreshList()
        {
            // The try/finally clears the flag even on the early return.
            _filling = true;
            try
            {
                _dependencyList.Items.Clear();
                DependencyItem selected;
                // A null or unknown selection leaves the list empty.
                if (_itemId == null || !_items.TryGetValue(_itemId, out selected))
                    return;
                // Every item except the selected one is listed, ticked when the selected item
                // already depends on its key.
                foreach (var pair in _items.Where(p => !EqualityComparer<T>.Default.Equals(p.Key, _itemId)))
                    _dependencyList.Items.Add(pair.Value, selected.Dependencies.Contains(pair.Key));
            }
            finally
            {
                _filling = false;
            }
        }

        private void OnItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_filling)
                return;

            var item = (DependencyItem)_dependencyList.Items[e.Index];
            // Id has to hold a T, or this cast throws.
            T dependency = (T)item.Id;
            if (e.NewValue == CheckState.Checked)
            {
                // ItemCheck fires before the state changes, so setting NewValue to Unchecked
                // cancels the tick.
                if (!AddDependency(_itemId, dependency))
                {
                    e.NewValue = CheckState.Unchecked;
                    MessageBox.Show(this, string.Format(Resources.DependencyControl_CircularDependency, _items[_itemId].Name, item.Name));
                }
            }
            else
            {
                RemoveDependency(_itemId, dependency);
                // Only the direct link was removed, so the message tells the user the dependency
                // still holds through other items.
                if (DependsOn(_itemId, dependency))
                    MessageBox.Show(this, string.Format(Resources.DependencyControl_IndirectDependency, _items[_itemId].Name, item.Name));
            }
        }
    }
}
