using System.Collections.Generic;
using System.Linq;

namespace alroVel
{
    public static class dravivioCollectionExtensions
    {
        /// <summary>Array of the first count items (fewer when the sequence is shorter).</summary>
        public static T[] ToArray<T>(this IEnumerable<T> source, int count)
        {
            var result = new List<T>(count);
            foreach (T item in source)
            {
                if (result.Count == count) break;
                result.Add(item);
            }
            return result.ToArray();
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key)
        {
            TValue value;
            return dict.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>Dictionary of the pairs; null gives null.</summary>
        public static Dictionary<TKey, TValue> KeyValuePairToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            return pairs == null ? null : pairs.ToDictionary(p => p.Key, p => p.Value);
        }

        /// <summary>Two upper-case hex digits, e.g. 0x0A gives "0A".</summary>
        public static string Hex2String(this byte b)
        {
            return b.ToString("X2");
        }
    }
}
