using System.Collections.Generic;
using System;
using Seagull.Framework.Threading;

namespace Seagull.Framework.Collections
{

    /// <summary>
    /// Least-recently-used cache: the dictionary finds nodes, the list holds them most recently
    /// used first, at most maxItems entries.
    /// </summary>
    public class Cache<TKey, TValue>
    {

        public Cache( int maxItems = 100 )
        {
            // Zero or negative sizes become 1.
            _maxItems = Math.Max( maxItems, 1 );
        }


        public void Set( TKey key, TValue value )
        {
            using (_readWriterLock.ObtainWriteLock())
            {
                if ( _table.ContainsKey( key ) ) {
                    // Found it. Update it and move it to the top of the list.
                    var node = _table[key];
                    // KeyValuePair is immutable, so the node gets a new pair instead of an edited
                    // one.
                    node.Value = new KeyValuePair<TKey, TValue>( key, value );
                    MoveToFirst( node );
                }
                else {
                    // Doesn't exit. New node. Add it to the top.
                    var node = new LinkedListNode<KeyValuePair<TKey, TValue>>( new KeyValuePair<TKey, TValue>( key, value ) );
                    _list.AddFirst( node );
                    _table[key] = node;

                    // Keep the list from growing beyond the specified maximum number of items.
                    while ( _list.Count > _maxItems ) {
                        // Pull the last node out of the queue and table.
                        var lastNode = _list.Last;
                        _list.RemoveLast();
                        _table.Remove( lastNode.Value.Key );
                    }
                }
            }
        }


        /// <summary>
        /// Returns null both for a missing key and for a stored null. A hit reorders the list, so
        /// even reads take the write lock.
        /// </summary>
        public object Get( TKey key )
        {
            using ( _readWriterLock.ObtainWriteLock() ) {
                if ( _table.ContainsKey( key ) ) {
                    // Found it. Move it to the top of the list and return it.
                    var node = _table[key];
                    MoveToFirst( node );
                    return node.Value.Value;
                }
                else {
                    // Not found. Return null.
                    return null;
                }
            }
        }


        private void MoveToFirst( LinkedListNode<KeyValuePair<TKey, TValue>> node )
        {
            _list.Remove( node );
            _list.AddFirst( node );
        }


        private int _maxItems;
        private Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _table = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private LinkedList<KeyValuePair<TKey, TValue>> _list = new LinkedList<KeyValuePair<TKey, TValue>>();
        private System.Threading.ReaderWriterLockSlim _readWriterLock = new System.Threading.ReaderWriterLockSlim();

    }
}
