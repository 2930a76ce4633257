/*
 * Sequential layout mirroring the native security descriptor fields in order; they are all
 * private, so other managed code cannot set them.
 */
using System;
using System.Runtime.InteropServices;
namespace Seagull.Framework.Win32
{
    /// SECURITY_DESCRIPTOR structure
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_DESCRIPTOR
    {
        byte Revision;
        byte Sbz1;
        ushort Control;
        IntPtr Owner;
        IntPtr Group;
        IntPtr Sacl;
        IntPtr Dacl;
    }
}
