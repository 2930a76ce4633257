/*
 * Passes messages of type T between threads through a queue guarded by a lock and paired with a
 * counting semaphore. Send adds an item and raises the semaphore count by one, and
 * MessageAvailable exposes that count so threads can wait on it. Receive and Peek never block and
 * return default(T) when the queue is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Seagull.Framework.Threading
{
    /// <summary>
    /// Creates a message queue with thread synchronization built in.
    /// </summary>
    public class ThreadMessageQueue<T>
    {
        private Queue<T> m_q = new Queue<T>();
        /// <summary>
        /// The count starts at zero and can rise to int.MaxValue. Release runs inside the same lock
        /// as Enqueue, so the count goes up together with the item being added.
        /// </summary>
        private Semaphore m_msgAvailable = new Semaphore(0, int.MaxValue);

        public WaitHandle MessageAvailable
        {
            get { return m_msgAvailable; }
        }

        public void Send(T message)
        {
            lock (m_q)
            {
                m_q.Enqueue(message);
                m_msgAvailable.Release();
            }
        }

        /// <summary>
        /// Receive does not wait on the semaphore or lower its count; only a wait on
        /// MessageAvailable takes a count. When the queue is empty it returns default(T), which
        /// looks the same as a queued default value.
        /// </summary>
        public T Receive()
        {
            T msg = default(T);
            lock (m_q)
            {
                if (m_q.Count > 0)
                    msg = m_q.Dequeue();
            }
            return msg;
        }

        public T Peek()
        {
            T msg = default(T);
            lock (m_q)
            {
                if (m_q.Count > 0)
                    msg = m_q.Peek();
            }
            return msg;
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public void Clear()
        {
            lock (m_q)
            {
                if (m_q.Count > 0)
                {
                    // Clear takes the semaphore once for each dropped item, draining its count
                    // without blocking.
                    for (int i = 0; i < m_q.Count; i++)
                        m_msgAvailable.WaitOne(0);
                    m_q.Clear();
                    m_q.TrimExcess();
                }
            }
        }
    }
}
