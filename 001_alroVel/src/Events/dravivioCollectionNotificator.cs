/*
 * Wraps a List<T> behind a recursive reader-writer lock and reports membership changes through
 * weak events. Every mutator changes the list under the write lock and only after releasing it
 * calls Attach or Detach. Those subscribe or unsubscribe the item's PropertyChanged and raise
 * ItemAdded or ItemRemoved. Because events run outside the lock, handlers may read or change the
 * collection. Clear, AddRange, RemoveAll and Update work from a snapshot, so they are not atomic
 * and each item raises its own event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace alroVel
{
    /// <summary>
    /// Thread-safe list that reports added and removed items and property changes of its items
    /// through weak events. Serializes to XML as a plain list.
    /// </summary>
    public class dravivioCollectionNotificator<T> : dravivioPropertyChangeNotificator, IList<T>
    {
        /// <summary>
        /// Subclasses that touch internalList directly must hold rwLockList, as the methods here
        /// do.
        /// </summary>
        protected List<T> internalList = new List<T>();
        /// <summary>
        /// Recursion lets a predicate given to Exists or Find read the collection again on the same
        /// thread.
        /// </summary>
        protected ReaderWriterLockSlim rwLockList = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private dravivioWeakEvent<EventHandler> _ItemAdded = new dravivioWeakEvent<EventHandler>();
        private dravivioWeakEvent<EventHandler> _ItemRemoved = new dravivioWeakEvent<EventHandler>();
        private dravivioWeakEvent<PropertyChangedEventHandler> _ItemChanged = new dravivioWeakEvent<PropertyChangedEventHandler>();

        /// <summary>Raised with the added item as sender.</summary>
        public event EventHandler ItemAdded
        {
            add { _ItemAdded += value; }
            remove { _ItemAdded -= value; }
        }

        /// <summary>Raised with the removed item as sender.</summary>
        public event EventHandler ItemRemoved
        {
            add { _ItemRemoved += value; }
            remove { _ItemRemoved -= value; }
        }

        /// <summary>Raised with the changed item as sender.</summary>
        public event PropertyChangedEventHandler ItemChanged
        {
            add { _ItemChanged += value; }
            remove { _ItemChanged -= value; }
        }

        /// <summary>
        /// When false, no events are raised and items' property changes are not followed.
        /// </summary>
        public bool IsNotifying { get; set; } = true;

        /// <summary>
        /// Forwards an item's PropertyChanged with the item as sender.
        /// </summary>
        protected virtual void propChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsNotifying)
                CallEvent(_ItemChanged, sender, e);
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps a single subscription per item when the same
        /// instance is added twice. An item added while IsNotifying is false stays unsubscribed
        /// even after notifying is turned back on.
        /// </summary>
        private void Attach(T item)
        {
            var n = item as INotifyPropertyChanged;
            if (n != null && IsNotifying)
            {
                n.PropertyChanged -= propChanger_PropertyChanged;
                n.PropertyChanged += propChanger_PropertyChanged;
            }
            if (IsNotifying)
                CallEvent(_ItemAdded, item, EventArgs.Empty);
        }

        /// <summary>
        /// Unsubscribes regardless of IsNotifying, so a removed item stops forwarding its changes.
        /// </summary>
        private void Detach(T item)
        {
            var n = item as INotifyPropertyChanged;
            if (n != null)
                n.PropertyChanged -= propChanger_PropertyChanged;
            if (IsNotifying)
                CallEvent(_ItemRemoved, item, EventArgs.Empty);
        }

        public virtual void Add(T item)
        {
            rwLockList.EnterWriteLock();
            try { internalList.Add(item); }
            finally { rwLockList.ExitWriteLock(); }
            Attach(item);
        }

        public virtual void Insert(int index, T item)
        {
            rwLockList.EnterWriteLock();
            try { internalList.Insert(index, item); }
            finally { rwLockList.ExitWriteLock(); }
            Attach(item);
        }

        /// <summary>
        /// Removes only the first equal item; ItemRemoved is raised only when something was
        /// removed.
        /// </summary>
        public virtual bool Remove(T item)
        {
            bool removed;
            rwLockList.EnterWriteLock();
            try { removed = internalList.Remove(item); }
            finally { rwLockList.ExitWriteLock(); }
            if (removed)
                Detach(item);
            return removed;
        }

        /// <summary>True while Clear runs: the items leave the list, not the store.</summary>
        internal bool Clearing { get; private set; }

        public virtual void Clear()
        {
            // Set for the whole loop, so ItemRemoved handlers can tell a Clear from a single
            // Remove.
            Clearing = true;
            try
            {
                // Walks a snapshot: items that handlers add during Clear remain in the list.
                foreach (T item in ToArray())
                    Remove(item);
            }
            finally { Clearing = false; }
        }

        public void RemoveAt(int index)
        {
            Remove(this[index]);
        }

        public void AddRange(IEnumerable<T> items)
        {
            // The sequence is read in full before any Add runs, so a lazy source that depends on
            // this collection sees it unchanged.
            foreach (T item in items.ToArray())
                Add(item);
        }

        /// <summary>
        /// match runs outside the lock; an item removed by another thread in the meantime is not
        /// counted.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            int count = 0;
            foreach (T item in ToArray())
                if (match(item) && Remove(item))
                    count++;
            return count;
        }

        public bool Exists(Predicate<T> match)
        {
            rwLockList.EnterReadLock();
            try { return internalList.Exists(match); }
            finally { rwLockList.ExitReadLock(); }
        }

        public T Find(Predicate<T> match)
        {
            rwLockList.EnterReadLock();
            try { return internalList.Find(match); }
            finally { rwLockList.ExitReadLock(); }
        }

        public T[] ToArray()
        {
            rwLockList.EnterReadLock();
            try { return internalList.ToArray(); }
            finally { rwLockList.ExitReadLock(); }
        }

        /// <summary>
        /// Makes the list hold the given items in their order: an item whose key is already held
        /// keeps the held instance, updated by updater; items whose key is not given are removed.
        /// </summary>
        public void Update<TKey>(IEnumerable<T> items, Func<T, TKey> keySelector, Action<T, T> updater)
        {
            // Example: held [A(k1), B(k2)], given [B2(k2), C(k3)]: updater(B, B2) runs and the
            // list becomes [B, C]. A raises ItemRemoved and C raises ItemAdded, while B keeps its
            // instance and subscription and raises neither.
            T[] current = ToArray();
            var byKey = new Dictionary<TKey, T>();
            // When held items share a key, the last one wins and the others are removed.
            foreach (T item in current)
                byKey[keySelector(item)] = item;
            var result = new List<T>();
            var added = new List<T>();
            foreach (T item in items)
            {
                T old;
                if (byKey.TryGetValue(keySelector(item), out old))
                {
                    updater(old, item);
                    // A key given twice keeps one held instance, updated once per occurrence; new
                    // items that share a key are all added.
                    if (!result.Contains(old)) result.Add(old);
                }
                else
                {
                    result.Add(item);
                    added.Add(item);
                }
            }
            // The whole content is replaced in one locked step; events follow after the lock is
            // released, removals first.
            rwLockList.EnterWriteLock();
            try
            {
                internalList.Clear();
                internalList.AddRange(result);
            }
            finally { rwLockList.ExitWriteLock(); }
            foreach (T item in current)
                if (!result.Contains(item))
                    Detach(item);
            foreach (T item in added)
                Attach(item);
        }

        public int IndexOf(T item)
        {
            rwLockList.EnterReadLock();
            try { return internalList.IndexOf(item); }
            finally { rwLockList.ExitReadLock(); }
        }

        public T this[int index]
        {
            get
            {
                rwLockList.EnterReadLock();
                try { return internalList[index]; }
                finally { rwLockList.ExitReadLock(); }
            }
            set
            {
                T old;
                rwLockList.EnterWriteLock();
                try
                {
                    old = internalList[index];
                    internalList[index] = value;
                }
                finally { rwLockList.ExitWriteLock(); }
                // A replacement reports the old item removed, then the new one added.
                Detach(old);
                Attach(value);
            }
        }

        public bool Contains(T item)
        {
            rwLockList.EnterReadLock();
            try { return internalList.Contains(item); }
            finally { rwLockList.ExitReadLock(); }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            ToArray().CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                rwLockList.EnterReadLock();
                try { return internalList.Count; }
                finally { rwLockList.ExitReadLock(); }
            }
        }

        public bool IsReadOnly { get { return false; } }

        /// <summary>Enumerates a copy, so the list may change while it is walked.</summary>
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
