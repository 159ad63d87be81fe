/*
 * Sorts by a key in a direction chosen at run time and returns an ordered sequence, so ThenBy
 * calls can follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvriNia.Extensions
{
    public static class EnumerableExtensions
    {
        public static IOrderedEnumerable<T> OrderByWithDirection<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key, bool ascending)
        {
            return ascending ? source.OrderBy(key) : source.OrderByDescending(key);
        }
    }
}
