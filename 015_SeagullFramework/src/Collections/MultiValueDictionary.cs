/*
 * Maps each key to a set of values, storing every value collection as a HashSet so repeated values
 * under a key collapse to one. All adds go through the two AddImpl overloads: the plain Add paths
 * throw when a value is already present for the key, while SafeAdd and the indexer setter merge
 * silently. The inner dictionary is also held as a collection of pairs to reach its explicit
 * interface members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Framework.Collections
{
    [Serializable]
    public class MultiValueDictionary<TKey, TValue> : IDictionary<TKey, ICollection<TValue>>
    {
        private readonly Dictionary<TKey, ICollection<TValue>> _dictionary;
        /// <summary>
        /// Same object as _dictionary; this interface view reaches Dictionary's explicit
        /// pair-collection members used by CopyTo, Remove(pair) and IsReadOnly.
        /// </summary>
        private readonly ICollection<KeyValuePair<TKey, ICollection<TValue>>> _collection;

        public MultiValueDictionary(IEqualityComparer<TKey> comparer = null)
        {
            if (comparer == null)
                comparer = EqualityComparer<TKey>.Default;
            this._dictionary = new Dictionary<TKey, ICollection<TValue>>(comparer);
            this._collection = this._dictionary;
        }

        public MultiValueDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer = null) : this(comparer)
        {
            foreach(var pair in dictionary)
            {
                // Each source value becomes a one-element set; if the supplied comparer treats two
                // source keys as equal, Dictionary.Add throws ArgumentException.
                _dictionary.Add(pair.Key, new HashSet<TValue> { pair.Value });
            }
        }

        public MultiValueDictionary(IDictionary<TKey, ICollection<TValue>> dictionary, IEqualityComparer<TKey> comparer = null) : this(comparer)
        {
            foreach (var pair in dictionary)
            {
                // Copies into a new set, so duplicates drop out: a source list [1, 1, 2] is stored
                // as {1, 2}, and later changes to the source are not seen.
                _dictionary.Add(pair.Key, new HashSet<TValue>(pair.Value));
            }
        }

        public MultiValueDictionary(int capacity, IEqualityComparer<TKey> comparer = null)
        {
            if (comparer == null)
                comparer = EqualityComparer<TKey>.Default;
            this._dictionary = new Dictionary<TKey, ICollection<TValue>>(capacity, comparer);
            this._collection = this._dictionary;
        }

        public void Add(TKey key, TValue value)
        {
            AddImpl(key, value, false);
        }

        public void SafeAdd(TKey key, TValue value)
        {
            AddImpl(key, value, true);
        }

        public void SafeAdd(TKey key, ICollection<TValue> value)
        {
            AddImpl(key, value, true);
        }

        public void Clear(TKey key)
        {
            ICollection<TValue> items;
            // The key stays mapped to an empty set, so KeyCount still counts it.
            if(TryGetValue(key, out items))
            {
                items.Clear();
            }
        }

        public bool Remove(TKey key, TValue value)
        {
            ICollection<TValue> items;
            // Removing the last value likewise leaves the key with an empty set.
            return TryGetValue(key, out items) && items.Remove(value);
        }

        public bool Contains(TKey key, TValue value)
        {
            ICollection<TValue> items;
            return TryGetValue(key, out items) && items.Contains(value);
        }

        public int KeyCount
        {
            get
            {
                return Count;
            }
        }

        public int ValueCount
        {
            get
            {
                // Sums the set sizes: {a: {1, 2}, b: {3}} gives 3, while KeyCount gives 2.
                return Values.Sum(value => value.Count);
            }
        }

        public IEqualityComparer<TKey> Comparer
        {
            get
            {
                return _dictionary.Comparer;
            }
        }

        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        private void AddImpl(TKey key, TValue value, bool safe)
        {
            if(ContainsKey(key))
            {
                // With safe set, an existing value goes to HashSet.Add, which ignores it, so there
                // is neither an exception nor a duplicate.
                if(!safe && _dictionary[key].Contains(value))
                    throw new ArgumentException("An item with the same key and value has already been added.");
                _dictionary[key].Add(value);
            }
            else
            {
                _dictionary.Add(key, new HashSet<TValue> { value });
            }
        }

        private void AddImpl(TKey key, ICollection<TValue> value, bool safe)
        {
            if(ContainsKey(key))
            {
                // Every stored collection is created as a HashSet by this class, which this cast
                // relies on; a non-safe add throws if it shares any element with the existing set.
                var set = (_dictionary[key] as HashSet<TValue>);
                if(!safe && set.Overlaps(value))
                    throw new ArgumentException("An item with the same key and value has already been added.");
                set.UnionWith(value);
            }
            else
            {
                _dictionary.Add(key, new HashSet<TValue>(value));
            }
        }

        public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(KeyValuePair<TKey, ICollection<TValue>> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        public bool Contains(KeyValuePair<TKey, ICollection<TValue>> item)
        {
            var key = item.Key;
            // Compares the stored set and item.Value element by element in enumeration order, so
            // equal contents in a different order do not match.
            return ContainsKey(key) && this[key].SequenceEqual(item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, ICollection<TValue>>[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public bool Remove(KeyValuePair<TKey, ICollection<TValue>> item)
        {
            // Removes the key only when its stored collection equals item.Value by default
            // equality, which for a HashSet means the same instance.
            return _collection.Remove(item);
        }

        public int Count
        {
            get { return _collection.Count; }
        }

        public bool IsReadOnly
        {
            get { return _collection.IsReadOnly; }
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public void Add(TKey key, ICollection<TValue> value)
        {
            AddImpl(key, value, false);
        }

        public bool Remove(TKey key)
        {
            return _dictionary.Remove(key);
        }

        public bool TryGetValue(TKey key, out ICollection<TValue> value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public ICollection<TValue> this[TKey key]
        {
            get
            {
                return _dictionary[key];
            }
            set
            {
                // Clears the existing set in place and merges the new values into it, so a
                // collection obtained earlier from the getter sees the replacement; a new key gets
                // a fresh set.
                Clear(key);
                SafeAdd(key, value);
            }
        }

        public ICollection<TKey> Keys
        {
            get { return _dictionary.Keys; }
        }

        public ICollection<ICollection<TValue>> Values
        {
            get { return _dictionary.Values; }
        }
    }
}
