/*
 * Stores each route detail of one user as an XML file in the user's "Routes" data folder. Loading
 * adds every route read from that folder to the given collection before the base load runs. Adding
 * and saving both write the whole route to its file, and removing deletes that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using alroVel.User;
using log4net;

namespace alroVel.Route
{
    public class dravivioRouteFileStorageManager : dravivioStorageManager<dravivioRoute>
    {
        private DirectoryInfo dirRoutes;

        private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        private dravivioUser user;

        public dravivioRouteFileStorageManager(dravivioUser user)
        {
            this.user = user;
            dirRoutes = dravivioApplicationBackend.CreateUserDataSubdir(user.Id, "Routes");
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioRoute> items)
        {
            List<dravivioRoute> persistant = dravivioFileLoader<dravivioRoute>.LoadFromDirectory(dirRoutes.FullName);            
            foreach (dravivioRoute r in persistant)
            {
                items.Add(r);
            }

            base.LoadPersistantStorage(items);
        }

        private String GetRouteFile(dravivioRoute route)
        {
            // The file name comes from the overview ID, so route 42 maps to route_42.xml. A route
            // with no overview throws NullReferenceException here.
            string nameStub = Path.Combine(dirRoutes.FullName, string.Format("route_{0}.xml", route.OverView.ID));
            FileInfo fi = new FileInfo(nameStub);
            return fi.FullName;
        }

        protected override void AddStoreItem(dravivioRoute storageObject)
        {
            dravivioFileLoader<dravivioRoute>.SaveToFile(GetRouteFile(storageObject), storageObject);
        }

        protected override void RemoveStoreItem(dravivioRoute storageObject)
        {
            try
            {
                File.Delete(GetRouteFile(storageObject));
            }
            catch (Exception ex)
            {
                // A failed delete is logged and swallowed, so removal does not throw from here.
                log.Error("Route file delete failed.", ex);
            }            
        }

        protected override void SaveStoreItem(dravivioRoute storageObject)
        {
            // Uses the same path as adding, so there is one file per route id.
            dravivioFileLoader<dravivioRoute>.SaveToFile(GetRouteFile(storageObject), storageObject);
        }
    }
}
