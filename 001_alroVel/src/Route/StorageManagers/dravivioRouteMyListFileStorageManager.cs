/*
 * Stores the user's own route overview list in "MyRoutes.xml" in the user data directory. The base
 * class loads and saves it.
 */
using alroVel.IO;
using alroVel.User;
using System.IO;

namespace alroVel.Route.StorageManagers
{
    public class dravivioRouteMyListFileStorageManager : dravivioRouteOverviewFileStorageManager
    {
        private FileInfo fileFavourites = null;

        public dravivioRouteMyListFileStorageManager(dravivioUser user, dravivioIStorable saveCaller) : base(user,saveCaller)
        {
            fileFavourites = dirUser.CreateFileInfo("MyRoutes.xml");
        }

        /// <summary>
        /// The path is fixed at construction, so the user argument has no effect.
        /// </summary>
        protected override string GetListFilePathFroUser(dravivioUser user)
        {
            return fileFavourites.FullName;
        }
    }
}
