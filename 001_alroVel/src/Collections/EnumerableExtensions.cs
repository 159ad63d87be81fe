using System.Collections.Generic;

namespace alroVel.Collections
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// ToArray for a sequence whose length is known: fills an array of that size (a shorter
        /// sequence leaves default values at the end, a longer one is cut).
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<T> source, int count)
        {
            var result = new T[count];
            int i = 0;
            foreach (var item in source)
            {
                if (i >= count)
                    break;
                result[i++] = item;
            }
            return result;
        }
    }
}
