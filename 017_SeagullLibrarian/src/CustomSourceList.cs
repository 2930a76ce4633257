using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Seagull.Librarian
{
	/// <summary>
	/// A list of strings handed to the shell auto-complete object as one of its sources (the COM
	/// string enumerator it reads suggestions from). RefreshList swaps the strings in place.
	/// </summary>
	[ComVisible(true)]
	public class CustomSourceList : IEnumString
	{
		private string[] _items;
		private int _position;

		public CustomSourceList(string[] customSource)
		{
			_items = customSource ?? new string[0];
		}

		public void RefreshList(string[] customSource)
		{
			lock (this)
			{
				_items = customSource ?? new string[0];
				_position = 0;
			}
		}

		public int Next(int celt, string[] rgelt, IntPtr pceltFetched)
		{
			int fetched = 0;
			lock (this)
			{
				while (fetched < celt && _position < _items.Length)
				{
					rgelt[fetched++] = _items[_position++];
				}
			}

			if (pceltFetched != IntPtr.Zero)
			{
				Marshal.WriteInt32(pceltFetched, fetched);
			}

			return fetched == celt ? 0 : 1;
		}

		public int Skip(int celt)
		{
			lock (this)
			{
				_position = Math.Min(_items.Length, _position + celt);
				return _position < _items.Length ? 0 : 1;
			}
		}

		public void Reset()
		{
			lock (this)
			{
				_position = 0;
			}
		}

		public void Clone(out IEnumString ppenum)
		{
			lock (this)
			{
				ppenum = new CustomSourceList(_items) { _position = _position };
			}
		}
	}
}
