/*
 * Stores the whole video list as one XML file, VideoList.xml, in the default video directory, and
 * rewrites it whenever the save caller raises onSave. The per-item add, remove and save hooks do
 * nothing, so changes reach disk only through that full rewrite. Loading refreshes each stored
 * video's download status before adding it to the list.
 */
using System;
using System.IO;
using alroVel.User;
using alroVel.IO;
using alroVel.Properties;
using log4net;
using System.Xml.Serialization;

namespace alroVel.Route.RouteVideo
{
    public class dravivioRouteVideosFileStorageManager : dravivioStorageManager<dravivioRouteVideo>
    {
        private dravivioIStorable saveCaller;
        protected FileInfo fileList;
        
        public dravivioRouteVideosFileStorageManager(dravivioIStorable saveCaller)
        {
            this.fileList = dravivioRouteVideoManager.GetDefaultVideoDirectory().CreateFileInfo("VideoList.xml");
            this.saveCaller = saveCaller;
            

            saveCaller.onSave += new dravivioStorageAction(saveCaller_onSave);
        }

        void saveCaller_onSave(dravivioIStorable storageObject)
        {
            SaveListFile();
        }

        public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioRouteVideo> itemsList)
        {
            // A null list throws. When the loader returns null, no item is added, but the base
            // loading still runs.
            if (itemsList == null)
                throw new ApplicationException("cannot initilize storage maneger with null item list");

            var loadedItems = dravivioFileLoader<dravivioCollectionNotificator<dravivioRouteVideo>>.LoadFromFile(fileList.FullName); 
            if (loadedItems != null) {
                foreach (var videoInfo in loadedItems) {
                    // Refreshing first records the bytes on disk and can resume a partial download
                    // before the video joins the list.
                    videoInfo.RefreshDownloadStatus();
                    itemsList.Add(videoInfo);
                }
            }
            base.LoadPersistantStorage(itemsList);
        }

        private void SaveListFile() {
            // Serializes the base class's Items as a whole, replacing the previous file content.
            dravivioFileLoader<dravivioCollectionNotificator<dravivioRouteVideo>>.SaveToFile(fileList.FullName, this.Items);
        }

        protected override void AddStoreItem(dravivioRouteVideo storageObject)
        {
        }

        protected override void RemoveStoreItem(dravivioRouteVideo storageObject)
        {
        }

        protected override void SaveStoreItem(dravivioRouteVideo storageObject)
        {
        }
    }
}
