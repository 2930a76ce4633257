using System;

namespace Seagull.Services.SecuritySettings.Client
{
    /// <summary>
    /// Tracks the parent window handle.
    /// </summary>
    public class ParentWindowTracker : IDisposable
    {
        private bool _disposed;
        private IntPtr HWND;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentWindowTracker"/> class.
        /// </summary>
        public ParentWindowTracker()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentWindowTracker"/> class.
        /// </summary>
        /// <param name="HWND">The HWND.</param>
        public ParentWindowTracker(IntPtr HWND)
        {
            Set(HWND);
        }

        /// <summary>
        /// Sets the specified HWND.
        /// </summary>
        /// <param name="HWND">The HWND.</param>
        public void Set(IntPtr HWND)
        {
            this.HWND = HWND;
            // Each Set pushes onto the stack. Dispose removes only the handle stored by the last
            // Set.
            SecurityManager.Instance.AddParentWindowToStack(HWND);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ParentWindowTracker"/> class.
        /// </summary>
        ~ParentWindowTracker()
        {
            // Removes the window from the stack even if the caller never disposed the tracker.
            Dispose();
        }

        /// <summary>
        /// Releases the instance.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // Set before the handle is removed, so a second Dispose or the finalizer never removes
            // it twice.
            _disposed = true;

            // A tracker built without a handle and never Set has nothing registered to remove.
            if (HWND != IntPtr.Zero)
            {
                SecurityManager.Instance.RemoveParentWindow(HWND);
            }

            GC.SuppressFinalize(this);
        }
    }
}
