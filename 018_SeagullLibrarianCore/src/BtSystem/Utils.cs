using System;

namespace Seagull.BtSystem.Support
{
	/// <summary>
	/// String helpers of the system support layer.
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Compares two strings with the invariant culture, optionally ignoring case.
		/// </summary>
		public static bool EqualInvariantCulture(this string string1, string string2, bool ignoreCase = false)
		{
			return string.Compare(string1, string2,
				ignoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture) == 0;
		}
	}
}
