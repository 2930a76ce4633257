/*
 * Owns one desktop handle plus a name and size, and closes the handle through Module1.CloseDesktop
 * from Close, Dispose or the finalizer. Whenever the handle is dropped, by Close or Detach, the
 * name becomes empty and the size zero. Close does nothing when no handle is held. The static
 * constructor stores the result of GetCreateDesktopExPtr once, and UsingNewApi reports whether
 * that result was non-null.
 */
using System;

namespace Seagull.Interop
{
    partial class AutoDesktop : IDisposable
    {
        private unsafe HDESK__* _desktop;
        private string _name;
        private int _size;

        public AutoDesktop()
        {
        }

        public unsafe void Close()
        {
            if (_desktop != null)
            {
                Module1.CloseDesktop(_desktop);
                _desktop = null;
                _name = string.Empty;
                _size = 0;
            }
        }

        public unsafe void Attach(HDESK__* desktop)
        {
            this.Close();
            _desktop = desktop;
        }

        /// <summary>
        /// Hands the handle to the caller without closing it, so this object no longer owns it.
        /// </summary>
        public unsafe HDESK__* Detach()
        {
            HDESK__* desktop = this._desktop;
            this._desktop = null;
            this._name = string.Empty;
            this._size = 0;
            return desktop;
        }

        public string Name { get { return _name; } }
        public int Size { get { return _size; } }

        public unsafe static bool UsingNewApi
        {
            get
            {
                return AutoDesktop.s_pCreateDesktopEx != null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            this.Close();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        static AutoDesktop()
        {
            AutoDesktop.s_pCreateDesktopEx = AutoDesktop.GetCreateDesktopExPtr();
        }

        /// <summary>
        /// Returns the raw handle while ownership stays here, and throws NullReferenceException
        /// when desktop is null.
        /// </summary>
        public unsafe static implicit operator HDESK__*(AutoDesktop desktop)
        {
            HDESK__* result = desktop._desktop;
            return result;
        }

        public unsafe static implicit operator bool(AutoDesktop desktop)
        {
            return desktop._desktop != null;
        }

        ~AutoDesktop()
        {
            this.Close();
        }
    }
}
