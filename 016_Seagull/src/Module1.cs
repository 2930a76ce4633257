/*
 * Static helpers for a partial class: stream callbacks on a native FileStream that return
 * E_NOTIMPL, conversion of ATL strings to managed strings through a native character accessor,
 * Unix-time conversion, fixed answers for data-services queries, and string wrappers that turn
 * text into UTF-8 bytes and Base64 around byte-level Encrypt and Decrypt overloads.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

internal partial class Module1
{
	/// <summary>
	/// COM HRESULT for "not implemented"; unchecked is needed because 0x80004001 exceeds
	/// int.MaxValue, so the constant is negative, which COM callers read as failure.
	/// </summary>
	private const int E_NOTIMPL = unchecked((int)0x80004001);

	/// <summary>
	/// Yields a pointer to the string's characters; ConvertToSystemString copies them up to the
	/// first null character into a new managed string.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe char* GetStringChars(ATL.CSimpleStringT* str);

	internal static unsafe int FileStreamSetSize(Seagull.Interop.FileStream* stream, _ULARGE_INTEGER libNewSize)
	{
		return E_NOTIMPL;
	}

	internal static unsafe int FileStreamCopyTo(Seagull.Interop.FileStream* stream, IStream* target, _ULARGE_INTEGER cb, _ULARGE_INTEGER* pcbRead, _ULARGE_INTEGER* pcbWritten)
	{
		return E_NOTIMPL;
	}

	internal static unsafe int FileStreamCommit(Seagull.Interop.FileStream* stream, uint grfCommitFlags)
	{
		return E_NOTIMPL;
	}

	internal static unsafe int FileStreamRevert(Seagull.Interop.FileStream* stream)
	{
		return E_NOTIMPL;
	}

	internal static unsafe int FileStreamLockRegion(Seagull.Interop.FileStream* stream, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType)
	{
		return E_NOTIMPL;
	}

	internal static unsafe int FileStreamUnlockRegion(Seagull.Interop.FileStream* stream, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType)
	{
		return E_NOTIMPL;
	}

	internal static unsafe int FileStreamClone(Seagull.Interop.FileStream* stream, IStream** ppstm)
	{
		return E_NOTIMPL;
	}

	/// <summary>
	/// Leaves lpNewFilePointer unwritten, so callers must check the result before reading it.
	/// </summary>
	internal static unsafe int FileStreamSeek(Seagull.Interop.FileStream* stream, _LARGE_INTEGER liDistanceToMove, uint dwOrigin, _ULARGE_INTEGER* lpNewFilePointer)
	{
		return E_NOTIMPL;
	}

	internal static unsafe int FileStreamStat(Seagull.Interop.FileStream* stream, tagSTATSTG* pStatstg, uint grfStatFlag)
	{
		return E_NOTIMPL;
	}

	internal static unsafe string ToSystemString(ATL.CStringT* source)
	{
		return ConvertToSystemString(source);
	}

	/// <summary>
	/// Counts date as seconds from 1970-01-01 UTC, with a Utc result; 86400 gives 1970-01-02 00:00
	/// UTC and negative values fall before 1970.
	/// </summary>
	internal static DateTime FromUnixTime(long date)
	{
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		return epoch.AddSeconds(date);
	}

	internal static long ToUnixTime(DateTime date)
	{
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// Local and Unspecified kinds are both shifted as local time before subtracting; the long
		// cast drops fractions toward zero, so 1.9 seconds becomes 1.
		TimeSpan span = date.ToUniversalTime() - epoch;
		return (long)span.TotalSeconds;
	}

	internal static unsafe string ConvertToSystemString(ATL.CStringT* source)
	{
		return new string(GetStringChars((ATL.CSimpleStringT*)source));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DataServicesIsAvailable(SMsgTargetDataServices* services)
	{
		return true;
	}

	internal static unsafe uint DataServicesDefaultSize(SMsgTargetDataServices* services)
	{
		// Gives 32 whatever services points to.
		return 32u;
	}

	internal static string Encrypt(string plainText, [MarshalAs(UnmanagedType.U1)] bool deterministic, int keyNumber)
	{
		// A null byte result from the inner overload passes through as a null string rather than
		// empty Base64.
		byte[] cipherBytes = Encrypt(Encoding.UTF8.GetBytes(plainText), deterministic, keyNumber);
		if (cipherBytes != null)
		{
			return Convert.ToBase64String(cipherBytes);
		}
		return null;
	}

	internal static string Decrypt(string cipherText, int keyNumber)
	{
		// Invalid Base64 throws FormatException here, before the byte-level Decrypt runs.
		byte[] plainBytes = Decrypt(Convert.FromBase64String(cipherText), keyNumber);
		if (plainBytes != null)
		{
			return Encoding.UTF8.GetString(plainBytes);
		}
		return null;
	}
}
