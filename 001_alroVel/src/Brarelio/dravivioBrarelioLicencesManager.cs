/*
 * Fronts one user's licences. It owns the dravivioBrarelioLicences object and exposes it as the
 * only sub-object for synchronization. It answers ownership checks and registers new keys with the
 * server, and it persists through the storage container a subclass supplies.
 */
using System.Threading.Tasks;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.Brarelio
{
    public abstract class dravivioBrarelioLicencesManager : dravivioSynchronizationContainer
    {
        protected dravivioSimpleStorageManager<dravivioBrarelioLicences> _container;
        protected dravivioUser user;
        private dravivioBrarelioLicences _licences;

        public dravivioBrarelioLicencesManager(dravivioUser user)
        {
            this.user = user;
            // Licences must exist before SetupContainers runs, because subclasses build their
            // container from the Licences property.
            _licences = new dravivioBrarelioLicences(user);
            SetupContainers();
            // SetupContainers has to assign _container, since it is used right away to load saved
            // products.
            _container.LoadFromStorage();
        }

        internal dravivioBrarelioLicences Licences => _licences;
        override public dravivioISynchronizable[] SubSyncObjects => new dravivioISynchronizable[1] { _licences };

        override public void Save()
        {
            _licences.SaveWithoutSynchronization();
            base.Save();
        }

        public bool HasLicence(string product)
        {
            return _licences.HasProduct(product);
        }

        public async Task<dravivioApiOperationPostBrarelioLicenceResult> AddLicence(string product, string key)
        {
            dravivioApiOperationPostBrarelioLicence op = new dravivioApiOperationPostBrarelioLicence(user, product, key);
            await op.Start();
            op.ThrowExceptionIfError();
            dravivioApiOperationPostBrarelioLicenceResult result = op.Result;
            // Only a "success" code adds the product and writes it locally; keyInvalid, keyUsed or
            // any other code is just returned to the caller.
            if (result.IsSuccess)
            {
                _licences.AddProduct(product);
                _licences.SaveWithoutSynchronization();
            }
            return result;
        }

        protected virtual void SetupContainers()
        {

        }
    }
}
