using System.Collections.Generic;
using System.Linq;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Category
{
    /// <summary>
    /// One category and the synchronizable list of its items.
    /// </summary>
    public abstract class dravivioCategoryItems
    {
        public dravivioCategory Category { get; protected set; }

        public abstract dravivioISynchronizable Items { get; }
    }

    /// <summary>
    /// The categories of one kind of content; the category list comes from the server, and each
    /// category's items sync on their own as sub-objects.
    /// </summary>
    public abstract class dravivioCategoryItemsList<T> : dravivioSynchronizableCollection<T> where T : dravivioCategoryItems
    {
        protected dravivioCategoryItemsList(dravivioUser owner, dravivioIStorable cache) : base(owner)
        {
            Cache = cache;
        }

        /// <summary>
        /// The shared item cache; saved with the list, since the stored lists hold only ids.
        /// </summary>
        public dravivioIStorable Cache { get; private set; }

        public abstract T CreateItem(dravivioCategory category);

        public abstract dravivioApiOperationGetCategories CreateGetOperation();

        public T GetByCategoryId(int id)
        {
            return this.FirstOrDefault(c => c.Category.Id == id);
        }

        public override dravivioISynchronizable[] SubSyncObjects
        {
            get { return this.Select(c => c.Items).ToArray(); }
        }

        /// <summary>
        /// A saved item list saves the category list, which stores the ids of every category.
        /// </summary>
        public override void Add(T item)
        {
            item.Items.onSave += Items_onSave;
            base.Add(item);
        }

        private void Items_onSave(dravivioIStorable storageObject)
        {
            SaveWithoutSynchronization();
        }

        protected override void CreateSynchronizer()
        {
            _synchronizer = new dravivioCategoryItemsListSynchronizer<T>(this);
        }

        /// <summary>
        /// Known categories are updated in place (their item lists stay), new ones are added and
        /// those the server no longer sends are removed.
        /// </summary>
        public void Update(List<dravivioCategory> downloaded)
        {
            foreach (T old in this.Where(c => !downloaded.Any(d => d.Id == c.Category.Id)).ToList())
                Remove(old);
            foreach (dravivioCategory d in downloaded)
            {
                T item = GetByCategoryId(d.Id);
                if (item == null)
                    Add(CreateItem(d));
                else
                    item.Category.Update(d);
            }
        }
    }

    public class dravivioCategoryItemsListSynchronizer<T> : dravivioSynchronizer where T : dravivioCategoryItems
    {
        private dravivioCategoryItemsList<T> list;
        private dravivioApiOperationGetCategories opGet;

        public dravivioCategoryItemsListSynchronizer(dravivioCategoryItemsList<T> list) : base(list)
        {
            this.list = list;
        }

        public override bool SynchronizationRunning { get { return opGet != null; } }

        protected override void DeallocOperations()
        {
            if (opGet != null)
            {
                opGet.onFinish -= opGet_onFinish;
                opGet = null;
            }
        }

        private void opGet_onFinish(dravivioApiOperation op)
        {
            if (!op.Success || opGet.Result == null)
            {
                SynchronizationFail();
                return;
            }
            list.Update(opGet.Result);
            list.SaveWithoutSynchronization();
            SynchronizationSucceed();
        }

        public override bool Synchronize()
        {
            if (!base.Synchronize())
                return false;
            opGet = list.CreateGetOperation();
            opGet.onFinish += opGet_onFinish;
            opGet.Start();
            return true;
        }
    }
}
