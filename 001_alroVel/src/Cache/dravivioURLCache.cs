/*
 * Keeps a disk cache of URL contents. Each URL, keyed in lower case, maps to a
 * dravivioURLCacheItem that owns one numbered cachefile_N.tmp in the working directory, and the
 * whole map is saved to urlList.xml. GetData creates items when first asked and returns whatever
 * bytes the item's file holds. The item starts a dravivioDownloaderToFile when its file is missing
 * or older than 24 hours. A finished download or a local image write raises the item's Updated
 * event; the cache answers by saving the list and raising URLUpdated. DeleteOldItems removes items
 * whose last change is more than 30 days old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using alroVel.Downloader;
using System.Net.Json;

namespace alroVel.Cache
{
    public class dravivioURLCache : dravivioEventRaiser
    {
        /// <summary>
        /// Every constructor call overwrites this, so LastInstance returns the most recently
        /// created cache.
        /// </summary>
        private static dravivioURLCache _instance = null;
        private DirectoryInfo workingDir;
        /// <summary>
        /// Age in hours past which NeedUpdate becomes true and GetData starts a fresh download.
        /// </summary>
        public const int CACHE_INVALIDATION_TIME_IN_HOURS = 24;
        /// <summary>
        /// Age in hours, 720 or 30 days, past which DeleteOldItems removes an item and its file.
        /// </summary>
        public const int CACHE_DELETE_TIME_IN_HOURS = 30 * 24;
        private dravivioWeakEvent<GenericValueAction<dravivioURLCacheItem>> _URLUpdated;
        /// <summary>
        /// Throws instead of returning null when no cache has been constructed yet.
        /// </summary>
        public static dravivioURLCache LastInstance
        {
            get
            {
                if (_instance == null)
                    throw new NullReferenceException("dravivioURLCache.LastInstance not initialized");
                return _instance;
            }
        }
        public event GenericValueAction<dravivioURLCacheItem> URLUpdated
        {
            add
            {
                _URLUpdated += value;
            }
            remove
            {
                _URLUpdated -= value;
            }
        }
        public dravivioURLCache(DirectoryInfo dir)
        {
            // Registered before loading, so LastInstance already points here even if the list load
            // below throws.
            _instance = this;
            
            workingDir = dir;
            if (!workingDir.Exists)
                workingDir.Create();
            string listPath=workingDir.FullName + "\\urlList.xml";
            if (File.Exists(listPath))
            {
                // Loaded items are keyed again by lower-cased URL; a duplicate URL in the file
                // makes Add throw.
                List<dravivioURLCacheItem> list = dravivioFileLoader<List<dravivioURLCacheItem>>.LoadFromFile(listPath);
                urlList = new Dictionary<string, dravivioURLCacheItem>();
                if (list != null)
                      foreach (dravivioURLCacheItem item in list)
                        urlList.Add(item.URL.ToLower(), item);
            }
            if (urlList == null)
                urlList = new Dictionary<string, dravivioURLCacheItem>();

            // Loaded items are subscribed here and new ones in GetItemForUrl, so any change to a
            // listed item saves the list.
            foreach (dravivioURLCacheItem item in urlList.Values)
                item.Updated += item_Updated;
            // The next file number must exceed every loaded ID so that no new cache file reuses a
            // name; IDs 3 and 7 give 8.
            RefreshFileNumber();
        }

        /// <summary>
        /// Saves the list first, because the item's LastChange has just changed, and then notifies
        /// URLUpdated listeners.
        /// </summary>
        void item_Updated(dravivioURLCacheItem value)
        {
            SaveList();
            CallEvent(_URLUpdated, value);
        }
        /// <summary>
        /// Maps lower-cased URLs to items; the same dictionary is the lock object for every list
        /// and counter change.
        /// </summary>
        Dictionary<string, dravivioURLCacheItem> urlList = new Dictionary<string, dravivioURLCacheItem>();
        /// <summary>
        /// Next ID and file suffix to hand out; it is 1 for an empty cache.
        /// </summary>
        int maxFileNumber = 1;
        private void RefreshFileNumber()
        {
            lock (urlList)
            {
                if (urlList.Count > 0)
                    maxFileNumber = urlList.Values.Max((obj) => obj.ID) + 1;
                else
                    maxFileNumber = 1;
            }
        }
        /// <summary>
        /// Only marks the item stale, so the next GetData still returns the old file but starts a
        /// new download. Empty or unknown URLs are ignored.
        /// </summary>
        public void InvalidateURL(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            lock (urlList)
                if (urlList.ContainsKey(url.ToLower()))
                {
                    urlList[url.ToLower()].Invalidate();
                    SaveList();
                }
        }
        /// <summary>
        /// Returns the existing item, or creates one numbered from maxFileNumber and saves the list
        /// at once. With maxFileNumber 8, a new URL gets ID 8 and the path cachefile_8.tmp, and the
        /// counter moves to 9.
        /// </summary>
        private dravivioURLCacheItem GetItemForUrl(string url)
        {
            dravivioURLCacheItem item = null;
            lock (urlList)
            {
                if (!urlList.ContainsKey(url.ToLower()))
                {
                    item = new dravivioURLCacheItem(maxFileNumber, url, string.Format("{0}\\cachefile_{1}.tmp", workingDir.FullName, maxFileNumber));
                    maxFileNumber++;
                    urlList.Add(url.ToLower(), item);
                    item.Updated += item_Updated;
                    SaveList();
                }
                else
                    item = urlList[url.ToLower()];
            }
            return item;
        }
        /// <summary>
        /// Locks are reentrant, so callers that already hold urlList, such as GetItemForUrl, can
        /// save without deadlocking, and the snapshot matches the dictionary.
        /// </summary>
        private void SaveList()
        {
            lock (urlList)
            {
                string listPath = workingDir.FullName + "\\urlList.xml";
                
                List<dravivioURLCacheItem> list = new List<dravivioURLCacheItem>(urlList.Values);
                dravivioFileLoader<List<dravivioURLCacheItem>>.SaveToFile(listPath, list);
            }
        }
        /// <summary>
        /// Writes the image as PNG bytes into the URL's cache file through UpdateByLocalData, which
        /// cancels any running download and marks the item local.
        /// </summary>
        public void UpdateImageDataForUrl(System.Drawing.Image image, string url)
        {
            dravivioURLCacheItem item = GetItemForUrl(url.ToLower());
            MemoryStream ms=new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Seek(0,SeekOrigin.Begin);
            byte[] imgData=null;
            using (ms)
                imgData=new BinaryReader(ms).ReadBytes((int)ms.Length);
            item.UpdateByLocalData(imgData);
            SaveList();
        }
        /// <summary>
        /// Removes the file and the entry but does not save the list or reset the counter, so
        /// urlList.xml keeps the entry until the next save.
        /// </summary>
        public void DeleteURL(string url)
        {
            lock (urlList)
            {
                if (!urlList.ContainsKey(url.ToLower()))
                    return;
                File.Delete(urlList[url.ToLower()].FilePath);
                urlList.Remove(url.ToLower());
            }
        }
        /// <summary>
        /// A new item starts with LastChange at DateTime.MinValue, so it qualifies for deletion
        /// until its first download or local write succeeds.
        /// </summary>
        public void DeleteOldItems()
        {
            lock (urlList)
            {
                dravivioURLCacheItem[] itemsToDelete = urlList.Values.Where((obj) => obj.ShouldBeDeleted).ToArray();
                if (itemsToDelete.Length == 0)
                    return;
                foreach (var item in itemsToDelete)
                {
                    urlList.Remove(item.URL.ToLower());
                    File.Delete(item.FilePath);
                }
                // Recomputing lets a freed top number be reused; deleting ID 9 out of IDs 1 to 9
                // sets the counter back to 9.
                RefreshFileNumber();
            }
            SaveList();
        }
        /// <summary>
        /// Returns the cached bytes, which may be stale, or null when no file exists yet. In both
        /// of those cases the item's Update is called, and a finished download is reported through
        /// URLUpdated.
        /// </summary>
        public byte[] GetData(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            dravivioURLCacheItem item = GetItemForUrl(url);
            return item.GetData();
        }
        public byte[] GetData(dravivioURLCacheItem item)
        {
            return item.GetData();
        }


    }
    /// <summary>
    /// One cached URL: its file path, the time of its last successful change, and at most one
    /// pending download.
    /// </summary>
    public class dravivioURLCacheItem:dravivioEventRaiser
    {
        private string filePath = null;
        private string url = null;
        private DateTime lastChange = DateTime.MinValue;
        /// <summary>
        /// Holds the time of the last download start, used to allow at most one start per 30
        /// seconds.
        /// </summary>
        private DateTime lastUpdateAttemp = DateTime.MinValue;
        private int id = 0;
        /// <summary>
        /// True for file: URLs and for items written through UpdateByLocalData.
        /// </summary>
        private bool local = false;
        
        
        private dravivioDownloaderToFile downloader = null;
        private dravivioWeakEvent<GenericValueAction<dravivioURLCacheItem>> _Updated;
        public event GenericValueAction<dravivioURLCacheItem> Updated
        {
            add
            {
                _Updated += value;
            }
            remove
            {
                _Updated -= value;
            }
        }
        public bool IsLocal { get { return local; }set { local = value; } }
        public dravivioURLCacheItem() { }
        public dravivioURLCacheItem(int id,string url, string filePath)
        {
            this.id = id;
            this.url = url;
            this.filePath = filePath;
            this.local=url.ToLower().StartsWith("file:");
            this.lastChange = DateTime.MinValue; 
            

        }
        public int ID { get { return id; } set { id = value; } }
        public DateTime LastChange { get { return lastChange; } set { lastChange = value; } }
        /// <summary>
        /// Setting URL also recomputes local with a case-insensitive file: check, so loaded items
        /// get the flag from their URL.
        /// </summary>
        public string URL { get { return url; } set { url = value; local = url.ToLower().StartsWith("file:"); } }
        public string FilePath { get { return filePath; } set { filePath = value; } }

        /// <summary>
        /// Returns null for a missing file or any read error. lock(this) keeps the read from
        /// overlapping the download swap and local writes, which use the same lock.
        /// </summary>
        private byte[] ReadDataFromFile(FileInfo file)
        {
            if (!file.Exists)
                return null;
            byte[]dat=null;
            try
            {
                lock (this)
                {
                    using (FileStream fs = file.OpenRead())
                        dat = new BinaryReader(fs).ReadBytes((int)file.Length);
                }
            }
            catch
            {
                return null;
            }
            return dat;
        }
        public void Invalidate()
        {
           // Sets LastChange to 25 hours ago, one hour past the invalidation limit, so NeedUpdate
           // turns true without touching the file.
           lastChange =DateTime.Now.Subtract( TimeSpan.FromHours(dravivioURLCache.CACHE_INVALIDATION_TIME_IN_HOURS+1));
        }
    
        public bool ShouldBeDeleted
        {
            get
            {
                TimeSpan ts = DateTime.Now.Subtract(lastChange);
                // A negative age, from a future LastChange or a clock set back, also counts as
                // expired.
                if(ts.TotalHours<0||ts.TotalHours>dravivioURLCache.CACHE_DELETE_TIME_IN_HOURS)
                    return true;
                return false;
            }
        }
        public bool NeedUpdate
        {
            get
            {
                TimeSpan ts = DateTime.Now.Subtract(lastChange);
                if (ts.TotalHours < 0 || ts.TotalHours > dravivioURLCache.CACHE_INVALIDATION_TIME_IN_HOURS)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Returns at once if a download is running or if the last start was under 30 seconds ago.
        /// </summary>
        public void Update()
        {
            if (downloader != null)
                return;

            TimeSpan ts = DateTime.Now.Subtract(lastUpdateAttemp);
            // The ts > 0 test means a clock set back skips the throttle instead of blocking
            // updates.
            if (ts.TotalSeconds > 0 && ts.TotalSeconds < 30)
                return;

            lastUpdateAttemp = DateTime.Now;
            // The download goes to a separate .update file, so the current cache file stays
            // readable until it is replaced.
            downloader = new dravivioDownloaderToFile(url, filePath + ".update", 0);
            downloader.DownloadSuccess += downloader_DownloadSuccess;
            downloader.DownloadFailed += downloader_DownloadFailed;
            
        }

        void downloader_DownloadFailed(dravivioDownloader downloadTask)
        {
            downloader = null;
        }

        /// <summary>
        /// Replaces the cache file with the downloaded one, stamps LastChange and raises Updated;
        /// the finally block clears downloader even if the move throws, so later Update calls are
        /// not blocked.
        /// </summary>
        void downloader_DownloadSuccess(dravivioDownloader downloadTask)
        {
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
                lock (this)
                    File.Move(downloader.LocalFile.FullName, filePath);
                lastChange = DateTime.Now;
                CallEvent(_Updated, this);
            }
            finally
            {
                downloader = null;
            }
        }
        /// <summary>
        /// Cancels a pending download so it cannot overwrite these bytes. LastChange is set before
        /// the write, and write errors are swallowed without raising Updated.
        /// </summary>
        public void UpdateByLocalData(byte[] data)
        {
            if (downloader != null)
            {
                downloader.CancelDownload();
                downloader = null;
            }

            FileInfo fi = new FileInfo(filePath);
            lastChange = DateTime.Now;
            try
            {
                lock (this)
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (BinaryWriter bw = new BinaryWriter(fs))
                        bw.Write(data);
                }
                this.local = true;
                CallEvent(_Updated, this);

            }
            catch
            {
            }
        }
        /// <summary>
        /// Fresh file: read only. Stale file: read and refresh. No file: refresh and return null.
        /// </summary>
        public byte[] GetData()
        {
            FileInfo fi = new FileInfo(filePath);
            byte[] data = null;
            if (fi.Exists)
            {
                data = ReadDataFromFile(fi);
                if (NeedUpdate)
                    Update();
            }
            else
                Update();
            return data;
        }
        
        
    }
}
