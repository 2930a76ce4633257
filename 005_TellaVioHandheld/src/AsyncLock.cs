/*
 * Serializes async callers through a one-slot semaphore: LockAsync yields a shared disposable, and
 * disposing it frees the slot, so callers await it inside a using block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TellaVio.Handheld
{
    public sealed class AsyncLock
    {
        private readonly Task<IDisposable> m_releaser;
        private readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);

        public AsyncLock()
        {
            // One releaser is shared by every acquisition.
            m_releaser = Task.FromResult<IDisposable>(new Releaser(this));
        }

        public Task<IDisposable> LockAsync()
        {
            Task wait = m_semaphore.WaitAsync();

            // A free slot completes the wait at once, so the cached finished task is returned;
            // otherwise a continuation yields the same releaser later.
            if (!wait.IsCompleted)
            {
                return wait.ContinueWith((_, state) => (IDisposable)state,
                                         m_releaser.Result, CancellationToken.None,
                                         TaskContinuationOptions.ExecuteSynchronously,
                                         TaskScheduler.Default);
            }

            return m_releaser;
        }

        private sealed class Releaser : IDisposable
        {
            private readonly AsyncLock m_toRelease;

            internal Releaser(AsyncLock toRelease) => m_toRelease = toRelease;

            public void Dispose() => m_toRelease.m_semaphore.Release();
        }
    }
}
