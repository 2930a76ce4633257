using System;
using System.Threading;

namespace Seagull.Framework.Threading
{
    /// <summary>
    /// Provides a disposable type to synchronize thread access using reader-writer locks.  The instance
    /// should always be used in a using ({""}) statement.
    /// </summary>
    /// <example>
    /// <![CDATA[
    /// using(new DisposableReaderWriterLock(_readerWriterLock,DisposableReaderWriterLock.ReaderWriterLockType.Write))
    /// {
    ///     Console.WriteLine("This code is running in the ReadWriterLock.");
    /// }
    /// ]]>
    /// </example>
    public class DisposableReaderWriterLock : IDisposable
    {
        /// <summary>
        /// The types of locks available.
        /// </summary>
        public enum ReaderWriterLockType
        {
            /// <summary>Read lock.</summary>
            Read,
            /// <summary>Upgradable read lock.</summary>
            UpgradeableRead,
            /// <summary>Write lock.</summary>
            Write,
        }

        /// <summary>
        /// The caller owns the lock. This class only enters it and exits it.
        /// </summary>
        private readonly ReaderWriterLockSlim _readerWriterLock;
        private readonly ReaderWriterLockType _lockType;

        /// <summary>
        /// Initialize a new instance of the Seagull.Framework.DisposableReaderWriterLock.
        /// </summary>
        /// <param name="readerWriterLock">System.ReaderWriterLockSlim.</param>
        /// <param name="lockType">Lock type to use.</param>
        public DisposableReaderWriterLock(ReaderWriterLockSlim readerWriterLock, ReaderWriterLockType lockType)
        {
            _readerWriterLock = readerWriterLock;
            _lockType = lockType;

            // The lock is entered in the constructor, so it is held from the start of the using
            // block.
            switch (_lockType)
            {
                case ReaderWriterLockType.Read:
                    _readerWriterLock.EnterReadLock();
                    break;
                case ReaderWriterLockType.UpgradeableRead:
                    _readerWriterLock.EnterUpgradeableReadLock();
                    break;
                case ReaderWriterLockType.Write:
                    _readerWriterLock.EnterWriteLock();
                    break;
            }
        }

        /// <summary>
        /// Frees resources held by the lock object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(false) releases nothing, because a ReaderWriterLockSlim must be exited on
            // the thread that entered it.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Releases the lock.
        /// </summary>
        /// <param name="disposing">True to relase resources (called by Dispose method).</param>
        protected virtual void Dispose(bool disposing)
        {
            // The exit always matches the enter, because _lockType is fixed at construction.
            // Dispose should run once, on the constructing thread.
            if (disposing)
                switch (_lockType)
                {
                    case ReaderWriterLockType.Read:
                        _readerWriterLock.ExitReadLock();
                        break;
                    case ReaderWriterLockType.UpgradeableRead:
                        _readerWriterLock.ExitUpgradeableReadLock();
                        break;
                    case ReaderWriterLockType.Write:
                        _readerWriterLock.ExitWriteLock();
                        break;
                }
        }
    }
}
