/*
 * Two items are equal when their keys are equal. Any key type is allowed, and keys are compared
 * with object.Equals, so a type that overrides Equals compares by value. Hash codes come from the
 * same key, so the comparer stays consistent for dictionaries and sets.
 */
using System;
using System.Collections.Generic;

namespace alroVel
{
    /// <summary>
    /// Compares items by a key taken from each of them.
    /// </summary>
    public class ProjectionEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object> _key;

        private ProjectionEqualityComparer(Func<T, object> key)
        {
            _key = key;
        }

        public static ProjectionEqualityComparer<T> Create<K>(Func<T, K> key)
        {
            // Wraps the typed key function in one that returns object, which boxes value-type
            // keys.
            return new ProjectionEqualityComparer<T>(x => key(x));
        }

        public bool Equals(T x, T y)
        {
            return object.Equals(_key(x), _key(y));
        }

        public int GetHashCode(T obj)
        {
            var k = _key(obj);
            // A null key hashes to 0, which agrees with Equals, because object.Equals treats two
            // null keys as equal.
            return k == null ? 0 : k.GetHashCode();
        }
    }
}
