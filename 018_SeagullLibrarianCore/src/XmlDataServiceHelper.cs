using System;

namespace Seagull.Librarian.Core
{
	/// <summary>
	/// Provides helper methods for the client-side data service.
	/// </summary>
	public static class XmlDataServiceHelper
	{
		#region Diff Methods

		/// <summary>
		/// Diffs a client-side data object with that send to the data service.
		/// </summary>
		/// <typeparam name="T">Type of object being diffed.</typeparam>
		/// <param name="me">Reference to client-side object</param>
		/// <param name="other">Object passed to the data service.</param>
		public static void Diff<T>(ref T me, T other)
			where T : class, IDifferable<T>, IEquatable<T>
		{
			if (me != null)
			{
				if (me.Equals(other))
				{
					me = default(T);
				}
				else if (other != null)
				{
					me.Diff(other);
				}
			}
		}

		/// <summary>
		/// Diffs a client-side value type with that send to the data service.
		/// </summary>
		/// <typeparam name="T">Type of object being diffed.</typeparam>
		/// <param name="meSpecified">Whether the client-side value has been specified.</param>
		/// <param name="otherSpecified">Whether the value passed to the data service has been specified.</param>
		/// <param name="me">Client-side value.</param>
		/// <param name="other">Value passed to the data service.</param>
		public static void Diff<T>(ref bool meSpecified, bool otherSpecified, T me, T other)
			where T : struct
		{
			// Both the specified flag and the value must match before the field is marked
			// unspecified and left out of what is sent.
			if (meSpecified == otherSpecified && me.Equals(other))
			{
				meSpecified = false;
			}
		}

		#endregion

		#region Equals

		/// <summary>
		/// Compares two equatable objects.
		/// </summary>
		/// <typeparam name="T">Type of objects being compared.</typeparam>
		/// <param name="x">Object of type T.</param>
		/// <param name="y">Object of type T.</param>
		/// <returns>True if the objects are reference equals or both x and y are null; False if either object is not null and the objects are not equal.</returns>
		public static bool Equal<T>(T x, T y)
			where T : class, IEquatable<T>
		{
			if (ReferenceEquals(x, y))
				return true;

			// Both null was handled above, so this is the case where exactly one is null.
			if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
				return false;

			return x.Equals(y);
		}

		/// <summary>
		/// Compares an equatable object with an unknown object type.
		/// </summary>
		/// <typeparam name="T">The type to compare the object against</typeparam>
		/// <param name="me">The object on which this method is called</param>
		/// <param name="obj">The object passed to this method</param>
		/// <returns>True if the objects are equal; False if they are not.</returns>
		public static bool Equals<T>(T me, object obj)
			where T : class, IEquatable<T>
		{
			if (obj == null)
				return false;

			// A wrong type gives null from as, and the result is false rather than a cast
			// exception.
			T other = obj as T;
			if (other == null)
				return false;

			// Call the strongly typed equals overload for T
			return me.Equals(other);
		}

		#endregion
	}
}
