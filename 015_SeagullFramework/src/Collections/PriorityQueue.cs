/*
 * Keeps values in buckets keyed by priority. The highest key is served first, and values with the
 * same key come out first-in, first-out. A SortedDictionary ordered by a reversed comparer holds
 * one Queue per key. _count tracks the total across all buckets, so Count, Dequeue and Peek need
 * not add them up. Enqueue creates a bucket on first use of a key, Dequeue drops a bucket as soon
 * as it empties, and enumeration and CopyTo walk the buckets in the same highest-first order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Seagull.Framework.Collections
{
    public class PriorityQueue<TKey, TValue> : IEnumerable<TValue>, System.Collections.ICollection, System.Collections.IEnumerable 
    {
        /// <summary>
        /// The reversed comparer makes the dictionary iterate from the largest key down, so the
        /// first bucket met in any foreach is the highest priority: with keys 1 and 5, the bucket
        /// for 5 comes first.
        /// </summary>
        private SortedDictionary<TKey, Queue<TValue>> _dictionary =
            new SortedDictionary<TKey, Queue<TValue>>(new ReverseComparer<TKey>());

        #region Properties
        /// <summary>
        /// Total number of items in all buckets, kept in step by Enqueue, Dequeue and Clear.
        /// </summary>
        private int _count;
        public int Count { get { return _count; } }
        #endregion

        #region Methods

        #region Enqueue

        public void Enqueue(TKey priority, TValue item)
        {
            if (!_dictionary.ContainsKey(priority))
                _dictionary.Add(priority, new Queue<TValue>());

            _dictionary[priority].Enqueue(item);
            _count++;
        }
        #endregion

        #region Dequeue

        public TValue Dequeue()
        {
            if (_count < 1)
                throw new System.InvalidOperationException(
                    "Attempted a dequeue operation on a empty priority queue object");

            // Takes from the first non-empty bucket and returns straight after removing an emptied
            // bucket, so the loop never moves on over a dictionary that has just changed.
            foreach (var kvp in _dictionary)
            {
                if (kvp.Value.Count > 0)
                {
                    var result = kvp.Value.Dequeue();
                    _count--;
                    if (kvp.Value.Count == 0)
                    {
                        _dictionary.Remove(kvp.Key);
                    }
                    return result;
                }
            }

            // we must be out of sync, so reset Count
            _count = 0;
            throw new System.InvalidOperationException();
        }

        #endregion

        #region Peek

        public TValue Peek()
        {
            if (_count < 1)
                throw new System.InvalidOperationException(
                    "Attempted to peek on an empty priority queue object");

            foreach (var kvp in _dictionary)
            {
                if (kvp.Value.Count > 0)
                {
                    var result = kvp.Value.Peek();
                    return result;
                }
            }

            // we must be out of sync, so reset Count
            _count = 0;
            throw new System.InvalidOperationException();
        }

        #endregion
        #endregion
        #region IEnumerable<TValue> Members

        public IEnumerator<TValue> GetEnumerator()
        {
            foreach (var kvp in _dictionary)
            {
                foreach (var value in kvp.Value)
                {
                    yield return value;
                }
            }
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
        #region ICollection Members
        public void Clear() { 
             _dictionary.Clear(); 
             _count = 0;
        }
        public void CopyTo(System.Array array, int index)
        {
            if (array == null)
            {
                throw new System.ArgumentNullException();
            }

            if (index < 0)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            // The space from index to the end must hold every item: a length of 5 with index 3
            // leaves 2 slots, so 3 items throw.
            if (array.Length - index < _count)
            {
                throw new System.ArgumentException();
            }

            foreach (var item in this)
            {
                array.SetValue(item, index++);
            }
        }
        public bool IsSynchronized { get { return false; } }

        public object SyncRoot
        {
            // we aren't synchronized so don't need a SyncRoot
            get { throw new System.NotImplementedException(); }
        }
        #endregion

        #region implementation
        private sealed class ReverseComparer<T> : IComparer<T>
        {
            private readonly IComparer<T> _comparer;

            public ReverseComparer() : this(null)
            {
            }

            public ReverseComparer(IComparer<T> comparer)
            {
               _comparer = comparer ?? System.Collections.Generic.Comparer<T>.Default;
            }

            /// <summary>
            /// The arguments are swapped, so a key that the wrapped comparer ranks greater sorts
            /// earlier.
            /// </summary>
            int IComparer<T>.Compare(T x, T y)
            {
                return _comparer.Compare(y, x);
            }
        }
        #endregion
    }
}
