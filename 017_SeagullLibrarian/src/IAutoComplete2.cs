/*
 * Declares the COM autocomplete interface: Init binds an edit window handle to a list source
 * object, and Enable and the option methods then control it. Because of PreserveSig, Init and
 * SetOptions return their HRESULT codes instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Seagull.Librarian
{
	[SuppressUnmanagedCodeSecurity]
	[ComImport]
	[Guid("EAC04BC0-3791-11d2-BB95-0060977B464C")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAutoComplete2
	{
		[PreserveSig]
		int Init(
			[In] HandleRef hwndEdit,
			[In, MarshalAs(UnmanagedType.IUnknown)] object punkACL,
			[In] String pwszRegKeyPath,
			[In] String pwszQuickComplete);

		void Enable(
			[In] bool fEnable);

		[PreserveSig]
		int SetOptions(
			[In] Int32 dwFlag);

		void GetOptions(
			[Out] IntPtr pdwFlag);
	}
}
