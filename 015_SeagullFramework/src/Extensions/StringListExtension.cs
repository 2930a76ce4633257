using System.Collections.Generic;

namespace Seagull.Framework.Extensions
{
    public static class StringListExtension
    {
        /// <summary>
        /// Determines whether the List(string) contains a specific value.
        /// </summary>
        public static bool Contains(this List<string> list, string item, bool ignoreCase)
        {
            //  return if item is in list, optionally ignoring the case
            return list.Find(x => string.Compare(x, item, ignoreCase) == 0) != null;
        }


        public static KeyValuePair<string, string>? Find(this List<KeyValuePair<string, string>> list, string key, bool ignoreCase)
        {
            KeyValuePair<string, string> keyValuePair = list.Find(pair => string.Compare(pair.Key, key, ignoreCase) == 0);
            // Find returns a default pair with a null key when nothing matches; comparing again
            // tells that apart from a real match. A null key therefore always yields a pair.
            if (string.Compare(key, keyValuePair.Key, ignoreCase) == 0)
            {
                return keyValuePair;
            }
            return null;
        }
    }
}
