using System;

namespace alroVel
{
    /// <summary>
    /// Keeps a list and its store in step: items added to, removed from or saved in the bound
    /// list go to AddStoreItem, RemoveStoreItem and SaveStoreItem. Clearing the list removes no
    /// stored item. The base class stores nothing.
    /// </summary>
    public class dravivioStorageManager<T>
    {
        private dravivioCollectionNotificator<T> items;

        public dravivioCollectionNotificator<T> Items
        {
            get { return items; }
            protected set { items = value; }
        }

        private dravivioCollectionNotificator<T> bound;

        /// <summary>
        /// Binds the filled list; descendants fill it from their store, then call the base.
        /// </summary>
        public virtual void LoadPersistantStorage(dravivioCollectionNotificator<T> itemsList)
        {
            if (bound != null)
            {
                bound.ItemAdded -= Items_ItemAdded;
                bound.ItemRemoved -= Items_ItemRemoved;
                foreach (T item in bound)
                    Unsubscribe(item);
            }
            Items = bound = itemsList;
            if (itemsList == null) return;
            itemsList.ItemAdded += Items_ItemAdded;
            itemsList.ItemRemoved += Items_ItemRemoved;
            foreach (T item in itemsList)
                Subscribe(item);
        }

        private void Subscribe(T item)
        {
            var storable = item as dravivioIStorable;
            if (storable != null)
            {
                storable.onSave -= Item_onSave;
                storable.onSave += Item_onSave;
            }
        }

        private void Unsubscribe(T item)
        {
            var storable = item as dravivioIStorable;
            if (storable != null)
                storable.onSave -= Item_onSave;
        }

        private void Items_ItemAdded(object sender, EventArgs e)
        {
            Subscribe((T)sender);
            AddStoreItem((T)sender);
        }

        private void Items_ItemRemoved(object sender, EventArgs e)
        {
            Unsubscribe((T)sender);
            if (bound == null || !bound.Clearing)
                RemoveStoreItem((T)sender);
        }

        private void Item_onSave(dravivioIStorable storageObject)
        {
            SaveStoreItem((T)storageObject);
        }

        protected virtual void AddStoreItem(T storageObject)
        {
        }

        protected virtual void RemoveStoreItem(T storageObject)
        {
        }

        protected virtual void SaveStoreItem(T storageObject)
        {
        }
    }
}
