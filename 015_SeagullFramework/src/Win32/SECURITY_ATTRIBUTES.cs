/*
 * Sequential layout matching the Win32 SECURITY_ATTRIBUTES structure, whose nLength must hold the
 * structure's byte size.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
namespace Seagull.Framework.Win32
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public Int32 nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }
}
