/*
 * Manager variant whose storage is the per-user XML file, supplied when the base constructor calls
 * SetupContainers.
 */
using alroVel.User;

namespace alroVel.Brarelio
{
    public class dravivioBrarelioLicencesFileBasedManager : dravivioBrarelioLicencesManager
    {
        public dravivioBrarelioLicencesFileBasedManager(dravivioUser user) : base(user)
        {
        }

        protected override void SetupContainers()
        {
            _container = new dravivioBrarelioLicencesFileStorageManager(Licences);
        }
    }
}
