/*
 * An eight-byte struct holding one long, whose static Assign and Release pass raw pointers to
 * instances straight to Module1.ait and Module1.ail without reading the field themselves.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace ATL
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [DebugInfoInPDB(), MiscellaneousBits(64), NativeCppClass]
    struct NativeHandle
    {
        private long _value;

        public static unsafe void Assign(NativeHandle* destination, NativeHandle* source)
        {
            Module1.ait(destination, source);
        }

        public static unsafe void Release(NativeHandle* handle)
        {
            Module1.ail(handle);
        }
    }
}
