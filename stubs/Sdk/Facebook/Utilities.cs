// Stand-in for the Facebook SDK for Unity's Facebook.Unity.Utilities helpers used by the game.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class Utilities
    {
        /// <summary>
        /// Joins the items with commas; null gives "".
        /// </summary>
        public static string ToCommaSeparateList(this IEnumerable<string> list)
        {
            return list == null ? string.Empty : string.Join(",", list);
        }

        /// <summary>
        /// True when the key is present and its value is a T.
        /// </summary>
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object obj;
            if (dictionary != null && dictionary.TryGetValue(key, out obj) && obj is T)
            {
                value = (T)obj;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
