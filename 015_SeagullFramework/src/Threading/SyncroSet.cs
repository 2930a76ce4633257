using System;
using System.Collections.Generic;
using System.Threading;

namespace Seagull.Framework.Threading
{
    /// <summary>
    /// Pairs a wait handle with a flag that marks it as a shutdown event.
    /// </summary>
    internal class SyncroItem
    {
        private WaitHandle	m_handle;
        private bool		m_bIsShutdown;

        // Properties

        public WaitHandle Handle
        {
            get { return m_handle; }
            set	{ m_handle = value; }
        }

        public bool IsShutdown
        {
            get { return m_bIsShutdown; }
            set	{ m_bIsShutdown = value; }
        }

        // Interface

        /// <summary>
        /// Default constructor
        /// </summary>
        internal SyncroItem()
        { 
        }

        /// <summary>
        /// Constructor with initialization
        /// </summary>
        internal SyncroItem(WaitHandle handle, bool bIsShutdown)
        {
            m_handle		= handle;
            m_bIsShutdown	= bIsShutdown;
        }

        /// <summary>
        /// Whether a syncro item has the same handle as the provided one.
        /// </summary>
        /// <param name="si"> The syncro item to compare.</param>
        /// <returns>true, if the handles are the same, otherwise false.</returns>
        public bool HandleMatches(SyncroItem si)
        {
            // Matching is by reference, not by the underlying OS handle.
            return ( si.m_handle == m_handle );
        }
    }

    /// <summary>
    /// A set of unique wait handles for WaitAny and WaitAll. It has no locking, so only one thread
    /// should use it.
    /// </summary>
    public class SyncroSet
    {
        // Member variables
        private List<SyncroItem>	m_syncroItems = new List<SyncroItem>();
        private WaitHandle[]		m_waitHandles;
        private int					m_handleIndex = WaitError;

        // Constants
        public static readonly int	WaitError  = -1;

        // Properties

        public bool TimedOut
        {
            // WaitAny returns WaitHandle.WaitTimeout (258) on timeout. It can never clash with
            // WaitError (-1), since a real index is never negative.
            get { return ( m_handleIndex == WaitHandle.WaitTimeout ); }
        }

        public bool ErroredOut
        {
            get { return ( m_handleIndex == WaitError ); }
        }

        public int TriggeredIndex
        {
            get { return m_handleIndex; }
        }

        public int Count
        {
            get { return  m_syncroItems != null ? m_syncroItems.Count : 0; }
        }

        public WaitHandle TriggeredHandle
        {
            get {  
				if( m_handleIndex == WaitError || m_handleIndex == WaitHandle.WaitTimeout )
					return null;
				if( m_waitHandles == null )
					return null;
				if( m_handleIndex < 0 || m_handleIndex >= m_waitHandles.Length )
					return null;

				return m_waitHandles[m_handleIndex]; }
        }

        // Interface

        /// <summary>
        /// Waits until timeout for any of the handles contained in this set to be signalled. 
        /// </summary>
        /// <returns>The index of the signalled handle. Returns WaitError on error.
        /// Use methods TimedOut and ErroredOut to react appropriately.
        /// On return the index of the triggered handle is reflected by property TriggeredIndex.
        /// </returns>
        public int WaitAny(TimeSpan timeout)
        {
			// Reset WaitError indicator
			m_handleIndex = WaitError;

            // An empty set gives an empty array, and WaitHandle.WaitAny throws on it.
            if( !PrepareWaitHandles() )
                return WaitError;

			// WaitAny allows at most 64 handles. Passing false for exitContext keeps the caller's
			// synchronization context.
			m_handleIndex = WaitHandle.WaitAny( m_waitHandles, timeout, false );

            return m_handleIndex;
        }

        /// <summary>
        /// Waits until timeout till all handles contained in this set are signalled.
        /// </summary>
        /// <returns>true if and only if all handles were signalled timely, until the timeout.
        /// Otherwise or on error it returns false.</returns>
        public bool WaitAll(TimeSpan timeout)
        {
            if( !PrepareWaitHandles() )
                return false;

            // WaitAll throws NotSupportedException on an STA thread when given more than one
            // handle.
            return WaitHandle.WaitAll( m_waitHandles, timeout, false );
        }

        /// <summary>
        /// Adds a new handle to the set to be waited upon.
        /// </summary>
        /// <param name="handle">Handle to be added.</param>
        /// <param name="bIsShutdown">Whether the handle to be added is a shutdown event.</param>
        public void Add(WaitHandle handle, bool bIsShutdown)
        {
            if( handle == null )
                return;

            SyncroItem si = new SyncroItem(handle, bIsShutdown);

            // No duplicates
            if( m_syncroItems.Find( si.HandleMatches ) != null )
                return;

            // Add new unique handle
            m_syncroItems.Add(si);

            // Null the internal array of handles, to rebuild it next time
            m_waitHandles = null;
        }

        /// <summary>
        /// Removes a handle from the set to be waited upon.
        /// </summary>
        /// <param name="handle">Handle to be removed.</param>
        public void Remove(WaitHandle handle)
        {
            if( m_syncroItems.Count == 0 )
                return;

            // A temporary item is built only to reuse HandleMatches.
            SyncroItem si = new SyncroItem(handle, false);

            for( int i=0; i < m_syncroItems.Count; i++ )
            {
                if( m_syncroItems[i].HandleMatches(si) )
                {
                    m_syncroItems.RemoveAt(i);

                    // Null the internal array of handles, to rebuild it next time
                    m_waitHandles = null;

                    return;
                }
            }
        }

		/// <summary>
		/// Clears the contents of the set.
		/// </summary>
		public void Clear()
		{
            if( m_syncroItems != null )
				m_syncroItems.Clear();

            m_waitHandles = null;
		}

        /// <summary>
        /// Tests whether there is a shutdown signalled
        /// </summary>
        /// <returns>true if at least one shutdown event is signalled, otherwise false.</returns>
        public bool IsShutdownSignaled()
        {
            if( m_syncroItems.Count == 0 )
                return false;

            foreach( SyncroItem si in m_syncroItems )
            {
                // A zero timeout polls the handle without blocking. On an auto-reset event it also
                // consumes the signal.
                if( si.IsShutdown && si.Handle.WaitOne( TimeSpan.Zero, false ) )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests whether a handle in the specified index is a shutdown one.
        /// </summary>
        /// <param name="index">The zero-based index of the handle the caller wants to check.</param>
        /// <returns>true if the handle at the specified index is a shutdown one.</returns>
        public bool IsShutdownHandle(int index)
        {
            // The index follows the same order as the wait array, so a TriggeredIndex can be
            // passed in directly.
            if( m_syncroItems == null || index < 0 || index >= m_syncroItems.Count )
                return false;

            return m_syncroItems[index].IsShutdown;
        }

        // Protected methods
        protected bool PrepareWaitHandles()
        {
            if( m_syncroItems == null || m_syncroItems.Count == 0 )
                return false;

            // Reuse the existent array of handles
            if( m_waitHandles != null && m_syncroItems.Count == m_waitHandles.Length )
                return true;

            // Null any existing
            m_waitHandles = null;

            // Create the new one
            m_waitHandles = new WaitHandle[m_syncroItems.Count];

            for( int i=0; i < m_syncroItems.Count; i++ )
                m_waitHandles[i] = m_syncroItems[i].Handle;

            return true;
        }
    }
}
