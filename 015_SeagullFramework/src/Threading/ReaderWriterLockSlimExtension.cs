using System;
using System.Threading;

namespace Seagull.Framework.Threading {
    /// <summary>
    /// <see cref="ReaderWriterLockSlim"/> that simplifies obtaining a read/write lock through utilizing a using()
    /// </summary>
    public static class ReaderWriterLockSlimExtension {

        /// <summary>
        /// Obtain a locked Reader with the wrapper class <see cref="DisposableReaderWriterLock"/>
        /// </summary>
        public static IDisposable ObtainReadLock(this ReaderWriterLockSlim readerWriterLock) {
            // The lock is taken by the DisposableReaderWriterLock constructor here; the caller
            // must dispose it, usually with using, on the same thread to release it.
            return new DisposableReaderWriterLock(readerWriterLock, DisposableReaderWriterLock.ReaderWriterLockType.Read);
        }
        /// <summary>
        /// Obtain a locked Upgradeable Reader with the wrapper class <see cref="DisposableReaderWriterLock"/>
        /// </summary>
        /// <param name="readerWriterLock"></param>
        /// <returns></returns>
        public static IDisposable ObtainUpgradeableReadLock(this ReaderWriterLockSlim readerWriterLock) {
            // Only one upgradeable reader may be held at a time; a second caller blocks until the
            // first disposes.
            return new DisposableReaderWriterLock(readerWriterLock, DisposableReaderWriterLock.ReaderWriterLockType.UpgradeableRead);
        }
        /// <summary>
        /// Obtain a locked Writer with the wrapper class <see cref="DisposableReaderWriterLock"/>
        /// </summary>
        /// <param name="readerWriterLock"></param>
        /// <returns></returns>
        public static IDisposable ObtainWriteLock(this ReaderWriterLockSlim readerWriterLock) {
            // The returned handle must be disposed on the thread that took it, since
            // ReaderWriterLockSlim ties ownership to the thread.
            return new DisposableReaderWriterLock(readerWriterLock, DisposableReaderWriterLock.ReaderWriterLockType.Write);
        }
    }
}
