/*
 * Declares a COM interface, imported by its GUID and based on IUnknown, through which a caller can
 * expand an autocomplete list for a given string and set or read its option flags.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Seagull.Librarian
{
	[SuppressUnmanagedCodeSecurity]
	[ComImport]
	[Guid("470141A0-5186-11D2-BBB6-0060977B464C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IACList2
	{
		int Expand([MarshalAs(UnmanagedType.LPWStr)] String pszExpand);
		int SetOptions(uint dwFlag); // Actually an ACLO_ enumeration
		int GetOptions(out uint pdwFlag);  // Actually an ACLO_ enumeration
	}
}
