using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using alroVel.Threading;

namespace alroVel.Collections
{
    /// <summary>
    /// Thread-safe cache of values by key that holds its values weakly: a value no one else
    /// holds drops out.
    /// </summary>
    public class WeakSynchronizedCache<TKey, TValue> where TValue : class
    {
        /// <summary>The lock guarding the cache, for use in using blocks.</summary>
        protected class LockHolder
        {
            public ReaderWriterLockSlimWrapper Lock { get; } =
                new ReaderWriterLockSlimWrapper(new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion));
        }

        /// <summary>Values by key, held weakly; guarded by _items.Lock.</summary>
        protected class WeakDictionary
        {
            private readonly Dictionary<TKey, WeakReference<TValue>> dict = new Dictionary<TKey, WeakReference<TValue>>();

            public TValue GetValueOrDefault(TKey key)
            {
                WeakReference<TValue> r;
                TValue value;
                return dict.TryGetValue(key, out r) && r.TryGetTarget(out value) ? value : null;
            }

            /// <summary>Sets the value of the key, replacing any earlier one.</summary>
            public void Add(TKey key, TValue value)
            {
                dict[key] = new WeakReference<TValue>(value);
            }

            public List<TValue> Values
            {
                get
                {
                    var result = new List<TValue>();
                    foreach (var pair in dict.ToList())
                    {
                        TValue value;
                        if (pair.Value.TryGetTarget(out value))
                            result.Add(value);
                        else
                            dict.Remove(pair.Key);
                    }
                    return result;
                }
            }
        }

        protected readonly LockHolder _items = new LockHolder();
        protected readonly WeakDictionary _weakItems = new WeakDictionary();

        public TValue this[TKey key]
        {
            get
            {
                using (_items.Lock.EnterReadLock())
                    return _weakItems.GetValueOrDefault(key);
            }
        }

        /// <summary>Live values of the cache.</summary>
        public TValue[] Values
        {
            get
            {
                using (_items.Lock.EnterWriteLock())
                    return _weakItems.Values.ToArray();
            }
        }

        /// <summary>Adds the values under their keys, replacing values held under the same keys.</summary>
        public void AddRangeValues(IEnumerable<TValue> values, Func<TValue, TKey> keySelector)
        {
            using (_items.Lock.EnterWriteLock())
                foreach (TValue value in values)
                    _weakItems.Add(keySelector(value), value);
        }
    }
}
