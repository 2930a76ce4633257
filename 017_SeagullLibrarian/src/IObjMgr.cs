/*
 * Declares a COM interface that lets a caller add objects to a manager's set, or take them out,
 * passing each one as IUnknown.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Seagull.Librarian
{
	[SuppressUnmanagedCodeSecurity]
	[ComImport]
	[Guid("00BB2761-6A77-11D0-A535-00C04FD7D062")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IObjMgr
	{
		int Append([MarshalAs(UnmanagedType.IUnknown)] object punk);
		int Remove([MarshalAs(UnmanagedType.IUnknown)] object punk);
	}
}
