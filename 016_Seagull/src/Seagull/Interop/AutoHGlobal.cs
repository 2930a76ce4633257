/*
 * Owns one block allocated by Marshal's HGlobal functions and releases it with Marshal.FreeHGlobal
 * on Free, Dispose or finalization. A zero pointer means nothing is owned. Detach and the copying
 * constructor move ownership out and leave the source at zero, so the block is freed only once.
 */
using System;
using System.Runtime.InteropServices;

namespace Seagull.Interop
{
    class AutoHGlobal : IDisposable
    {
        private IntPtr _ptr;

        public AutoHGlobal(string @string)
        {
            // A null string yields IntPtr.Zero, which leaves the object empty.
            this.Attach(Marshal.StringToHGlobalUni(@string));
        }

        public AutoHGlobal(AutoHGlobal ptr)
        {
            this.Attach(ptr.Detach());
        }

        public AutoHGlobal(IntPtr ptr)
        {
            this._ptr = ptr;
        }

        public AutoHGlobal()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            this.Free();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Attach(IntPtr ptr)
        {
            // Re-attaching the pointer already held does nothing, so that pointer is not freed
            // while it is still in use.
            if (this._ptr != ptr)
            {
                this.Free();
                this._ptr = ptr;
            }
        }

        public IntPtr Detach()
        {
            IntPtr ptr = this._ptr;
            this._ptr = IntPtr.Zero;
            return ptr;
        }

        public IntPtr IntPtr
        {
            get
            {
                return this._ptr;
            }
            set
            {
                this.Free();
                this._ptr = value;
            }
        }

        private void Free()
        {
            if (this._ptr != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ptr);
                this._ptr = IntPtr.Zero;
            }
        }

        ~AutoHGlobal()
        {
            this.Free();
        }
    }
}
