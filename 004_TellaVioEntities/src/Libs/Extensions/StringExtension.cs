/*
 * Case-insensitive string helpers that lowercase both sides before comparing. Two nulls count as a
 * match, a single null counts as a mismatch, and any exception thrown inside is swallowed and
 * returned as false.
 */
namespace TellaVio.Entities.Libs.Extensions
{
    public static class StringExtension
    {
        public static bool EqualsNoCase(this string s, string compare)
        {
            try
            {
                if (s == null && compare == null)
                    return true;
                if (s != null)
                    return s.ToLower().Equals(compare?.ToLower());
                if (compare != null)
                    return compare.ToLower().Equals(s);
            }
            catch
            { }
            return false;
        }

        public static bool ContainsNoCase(this string s, string compare)
        {
            try
            {
                if (compare != null)
                    compare = compare.ToLower();
                var formattedString = s?.ToLower();
                if (formattedString == null && compare == null)
                    return true;
                // Example: "Asset Tag" with "TAG" finds "tag" at index 6, so the result is true.
                // An empty compare matches at index 0, and a null compare throws here, which ends
                // as false.
                if (formattedString != null)
                    return !(formattedString.IndexOf(compare) == -1);
                if (compare != null)
                    return compare.Equals(formattedString);
            }
            catch
            { }
            return false;
        }
    }
}
