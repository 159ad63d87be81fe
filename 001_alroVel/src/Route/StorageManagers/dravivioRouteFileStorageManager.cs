/*
 * Persists each of a user's routes as its own XML file in the user's "Routes" data subdirectory,
 * named by the route overview ID. Loading reads every file from that directory into the given
 * collection before the base load step runs. Add and save overwrite the file, and removal deletes
 * it, logging failures instead of throwing.
 */
using alroVel.IO;
using alroVel.Route;
using alroVel.User;
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace alroVel.Route.StorageManagers
{
    public class dravivioRouteFileStorageManager : dravivioStorageManager<dravivioRoute>
    {
        private DirectoryInfo dirRoutes = null;
        private dravivioUser user;

        private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public dravivioRouteFileStorageManager(dravivioUser user)
        {
            this.user = user;
            dirRoutes = dravivioApplicationBackend.CreateUserDataSubdir(user.Id,"Routes");
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioRoute> items)
        {
            foreach (dravivioRoute r in dravivioFileLoader<dravivioRoute>.LoadFromDirectory(dirRoutes.FullName))
            {
                items.Add(r);
            }

            base.LoadPersistantStorage(items);
        }

        private string GetRouteFile(dravivioRoute route)
        {
            // For a route whose overview ID is 42, this gives "<user data>\Routes\route_42.xml",
            // using a hardcoded backslash as separator.
            return new FileInfo(string.Format(@"{0}\route_{1}.xml",dirRoutes.FullName,route.OverView.ID)).FullName;
        }

        protected override void AddStoreItem(dravivioRoute storageObject)
        {
            dravivioFileLoader<dravivioRoute>.SaveToFile(GetRouteFile(storageObject), storageObject);
        }

        protected override void RemoveStoreItem(dravivioRoute storageObject)
        {
            try
            {
                // File.Delete does not throw for a missing file, so the catch only sees errors
                // such as access or I/O failures.
                File.Delete(GetRouteFile(storageObject));
            }
            catch (Exception ex)
            {
                log.Error("Route file delete failed.",ex);
            }
        }

        protected override void SaveStoreItem(dravivioRoute storageObject)
        {
            dravivioFileLoader<dravivioRoute>.SaveToFile(GetRouteFile(storageObject), storageObject);
        }
    }
}
