/*
 * Stores the popular route overview list in "PopularRoutes.xml" in the user data directory. The
 * base class loads it and rewrites it on each save event.
 */
using alroVel.IO;
using alroVel.User;
using System.IO;

namespace alroVel.Route.StorageManagers
{
    public class dravivioRoutePopularFileStorageManager : dravivioRouteOverviewFileStorageManager
    {
        private FileInfo filePopular = null;

        public dravivioRoutePopularFileStorageManager(dravivioUser user, dravivioIStorable saveCaller)
            : base(user,saveCaller)
        {
            filePopular = dirUser.CreateFileInfo("PopularRoutes.xml");
        }

        /// <summary>
        /// The user argument is ignored; the path is fixed at construction.
        /// </summary>
        protected override string GetListFilePathFroUser(dravivioUser user)
        {
            return filePopular.FullName;
        }
    }
}
