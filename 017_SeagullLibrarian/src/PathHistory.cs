using System;
using System.Collections.Generic;

namespace Seagull.Librarian
{
	/// <summary>
	/// The folders visited in the file dialog, oldest first, with a current position for Back and
	/// Forward. Adding a location drops the entries after the current one, as a browser does.
	/// </summary>
	internal class PathHistory
	{
		private readonly List<string> _locations = new List<string>();
		private int _current = -1;

		public bool BackwardHistoryAvailable
		{
			get { return _current > 0; }
		}

		public bool ForwardHistoryAvailable
		{
			get { return _current >= 0 && _current < _locations.Count - 1; }
		}

		public string CurrentLocation
		{
			get { return _current >= 0 ? _locations[_current] : string.Empty; }
		}

		/// <summary>
		/// Records a visit; visiting the current location again records nothing.
		/// </summary>
		public void Add(string path)
		{
			if (string.IsNullOrEmpty(path) || string.Equals(CurrentLocation, path, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			_locations.RemoveRange(_current + 1, _locations.Count - _current - 1);
			_locations.Add(path);
			_current = _locations.Count - 1;
		}

		public void Back()
		{
			if (BackwardHistoryAvailable)
			{
				_current--;
			}
		}

		public void Forward()
		{
			if (ForwardHistoryAvailable)
			{
				_current++;
			}
		}

		/// <summary>
		/// Drops every visit of a location (for example a deleted folder); the current position
		/// stays on the same entry where that entry remains.
		/// </summary>
		public void Remove(string path)
		{
			for (int i = _locations.Count - 1; i >= 0; i--)
			{
				if (string.Equals(_locations[i], path, StringComparison.OrdinalIgnoreCase))
				{
					_locations.RemoveAt(i);
					if (i <= _current && _current > 0)
					{
						_current--;
					}
				}
			}

			if (_locations.Count == 0)
			{
				_current = -1;
			}
		}

		/// <summary>
		/// The visited locations, oldest first; null when nothing was visited.
		/// </summary>
		public string[] GetLocationList()
		{
			return _locations.Count == 0 ? null : _locations.ToArray();
		}
	}
}
