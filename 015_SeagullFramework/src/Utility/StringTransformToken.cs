/*
 * Holds a search text with start and end positions and compares tokens by value. Two tokens are
 * equal when their text and EndIndex match, and StartIndex is ignored. The copy constructor copies
 * the text into a new StringBuilder, so editing one token's text leaves the other unchanged.
 */
using System.ComponentModel;
using System.Text;

using System.Xml.Serialization;

namespace Seagull.Framework.Utility
{
	public class StringTransformToken
	{
		/// <summary>
		/// Starts as an empty range, with both indices set to index.
		/// </summary>
		public StringTransformToken(string searchText, int index)
		{
			SearchText = new StringBuilder(searchText);
			StartIndex = index;
			EndIndex = index;
		}
		public StringTransformToken(StringTransformToken token)
		{
			SearchText = new StringBuilder(token.SearchText.ToString());
			StartIndex = token.StartIndex;
			EndIndex = token.EndIndex;
		}
		[XmlIgnore]
		[DefaultValue("")]
		public StringBuilder SearchText { get; set; }

		[XmlIgnore]
		[DefaultValue(-1)]
		public int StartIndex { get; set; }
		
		[XmlIgnore]
		[DefaultValue(-1)]
		public int EndIndex { get; set; }

		public override bool Equals(object obj)
		{
			if ((object)obj == null)
			{
				return false;
			}			
			StringTransformToken aPair = obj as StringTransformToken;

			return this == aPair;			
		}

		public bool Equals(StringTransformToken token)
		{
			return this == token;
		}

		/// <summary>
		/// Uses the same two fields as equality, so equal tokens hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return SearchText.ToString().GetHashCode() ^ EndIndex.GetHashCode();
		}

		/// <summary>
		/// Compares the builders' text, not the builder instances.
		/// </summary>
		public static bool operator ==(StringTransformToken a, StringTransformToken b)
		{
			// If both are null, or both are same instance, return true.
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			return a.SearchText.ToString() == b.SearchText.ToString() && a.EndIndex == b.EndIndex;
		}

		public static bool operator !=(StringTransformToken a, StringTransformToken b)
		{
			return !(a == b);
		}
	}
}
