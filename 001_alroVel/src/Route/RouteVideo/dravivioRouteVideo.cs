/*
 * Tracks one route's video: the local file path, the download URL, the byte counts, and an
 * optional running downloader. A video is built from a route overview (URL and size from the
 * backend), from an existing file (every size taken from the file length), or by XML
 * deserialization through write-once setters. StartDownload creates a file downloader whose
 * failure, progress and success callbacks update downloadedSize and realSize. These callbacks
 * raise the weak events VideoChanged, VideoDownloadProgressChanged and VideoDownloadFinished.
 * UpdateFromRouteOverview compares the stored expected size with the newly reported one and
 * restarts, adopts or flags the change.
 */
using System;
using System.Net.Json;
using System.Net.Http;
using System.Reflection;
using System.IO;
using alroVel.User;
using alroVel.Api;
using log4net;
using alroVel.Downloader;
using System.Xml.Serialization;
using alroVel.Synchronization;

namespace alroVel.Route.RouteVideo
{
    public class dravivioRouteVideo : dravivioEventRaiser
    {
        /// <summary>
        /// MinValue marks a field as not yet assigned; the serializer-facing setters below throw
        /// once a field has left this value.
        /// </summary>
        private int routeID=int.MinValue;
        /// <summary>
        /// expectedSize is the size the current download targets, expectedUpdateSize is the size
        /// the backend reported last, and realSize is the total reported by the downloader.
        /// </summary>
        private long expectedSize=long.MinValue;
        private long realSize=long.MinValue;
        private long expectedUpdateSize = long.MinValue;
        private String videoURL;
        /// <summary>
        /// Bytes currently present in the local file.
        /// </summary>
        private long downloadedSize;
        private String localPath;
        private dravivioDownloader downloader;
        private String routeName;
        private bool _canceled = false;

        public delegate void dravivioRouteVideoAction(dravivioRouteVideo videoInfo);

        private dravivioWeakEvent<dravivioRouteVideoAction> _VideoDownloadFinished;
        public event dravivioRouteVideoAction VideoDownloadFinished {
            add { _VideoDownloadFinished += value; }
            remove { this._VideoDownloadFinished -= value; }
        }
        private dravivioWeakEvent<dravivioRouteVideoAction> _VideoDownloadProgressChanged;
        public event dravivioRouteVideoAction VideoDownloadProgressChanged
        {
            add { _VideoDownloadProgressChanged += value; }
            remove { this._VideoDownloadProgressChanged -= value; }
        }

        private dravivioWeakEvent<dravivioRouteVideoAction> _VideoChanged;
        public event dravivioRouteVideoAction VideoChanged
        {
            add { _VideoChanged += value; }
            remove { this._VideoChanged -= value; }
        }

        public dravivioRouteVideo()
        {
        }

        /// <summary>
        /// routeFile supplies only the target path, so it must not be null. The sizes come from the
        /// overview, and all three start at the reported size. For example, if the backend reports
        /// 1000 bytes and a 400-byte file already exists, RefreshDownloadStatus sets downloadedSize
        /// to 400 and resumes the download.
        /// </summary>
        public dravivioRouteVideo(dravivioRouteOverview routeOverview, bool isHd, FileInfo routeFile) 
        {
            Preconditions.CheckArgumentNotNull(routeOverview, "routeOverview");
            this.routeID = routeOverview.ID;
            this.IsHd = isHd;
            this.SetFromRouteOverview(routeOverview);
            expectedSize = realSize = expectedUpdateSize;
            this.localPath = routeFile.FullName;
            RefreshDownloadStatus();
        }

        /// <summary>
        /// Builds the record from an existing file, with no URL; every size equals the file length,
        /// so a non-empty file counts as downloaded.
        /// </summary>
        public dravivioRouteVideo(int routeID, bool isHd, FileInfo routeFile) 
        {
            this.routeID = routeID;
            SetByFile(isHd, routeFile);
        }

        [XmlIgnore]
        public bool Canceled
        {
            get
            {
                return _canceled;
            }
            set
            {
                _canceled = value;
            }
        }
        
        public string RouteName
        {
            get { return routeName; }
            set { routeName = value; }
        }

        public bool IsHd { get; set; }

        [XmlIgnore]
        public bool UpdateRequired { get { return expectedSize != expectedUpdateSize; } }

        /// <summary>
        /// The constructors assign localPath directly, so this setter only succeeds on an instance
        /// made with the parameterless constructor.
        /// </summary>
        public String LocalFilePath {
            get { return localPath; }
            set {
                if (localPath != null) {
                    throw new InvalidOperationException("LocalPath can set just one time by serializer !!!");
                }
                localPath = value; 
            }
        }

        /// <summary>
        /// First refreshes the name, URL and reported size. An expectedSize of 0 is replaced by the
        /// local file length, or by the reported size when no file exists. If the size changed
        /// while a downloader exists, that download is dropped and restarted from scratch.
        /// Otherwise an incomplete video adopts the new size, while a complete one only raises
        /// VideoChanged and keeps UpdateRequired true.
        /// </summary>
        public void UpdateFromRouteOverview(dravivioRouteOverview routeOverview)
        {
            Preconditions.CheckArgumentNotNull(routeOverview, "routeOverview");
            Preconditions.CheckArgument(routeID == routeOverview.ID, "ID has to be the same for update!");
            SetFromRouteOverview(routeOverview);
            if (expectedSize == 0)
            {
                FileInfo fileInfo = new FileInfo(localPath);
                if (fileInfo.Exists)
                {
                    expectedSize = fileInfo.Length;
                    downloadedSize = fileInfo.Length;
                }
                else
                {
                    expectedSize = expectedUpdateSize;
                    downloadedSize = 0;
                }
                
                this.CallEvent(_VideoChanged, this);
            }

            if (expectedUpdateSize != expectedSize && downloader != null){
                expectedSize = expectedUpdateSize;
                // The handlers are detached before cancelling, so callbacks from the dropped
                // downloader no longer reach this object.
                downloader.DownloadFailed -= new dravivioDownloader.dravivioDownloadTaskAction(downloader_DownloadFailed);
                downloader.DownloadStatusChanged -= new dravivioDownloader.dravivioDownloadTaskAction(downloader_DownloadStatusChanged);
                downloader.DownloadSuccess -= new dravivioDownloader.dravivioDownloadTaskAction(downloader_DownloadSuccess);
                downloader.CancelDownload();
                downloader = null;
                // Redownload deletes the partial file and starts a new download at expectedSize,
                // which now equals the reported size.
                this.Redownload();
            }
            if (!IsDownloaded && expectedSize != expectedUpdateSize){
                expectedSize = expectedUpdateSize;
                this.CallEvent(_VideoChanged, this);
            }
            if (IsDownloaded && expectedSize != expectedUpdateSize)
            {
              this.CallEvent(_VideoChanged, this);
            }
        }

        public void UpdateByFile(bool isHd, FileInfo routeFile)
        {
            // The same path does nothing. A stored relative path that resolves to the new full
            // path is only normalized. An existing file at the stored path keeps precedence; only
            // a missing file is replaced by the new one.
            var newFilePath = routeFile.FullName;

            if (newFilePath == this.LocalFilePath)
                return;

            var oldFile = new FileInfo (this.localPath);
            if (newFilePath == Path.GetFullPath (this.localPath))
            {
                this.localPath = newFilePath;
                return;
            }
            if (File.Exists (this.localPath))
                return;

            SetByFile (isHd, routeFile);
        }

        /// <summary>
        /// Reads the video details for the current IsHd value, so IsHd must be set before the call.
        /// </summary>
        private void SetFromRouteOverview(dravivioRouteOverview routeOverview){
            this.routeName = routeOverview.Name;
            var videoInfo = routeOverview.CreateVideoOverview(IsHd);
            this.videoURL = videoInfo.VideoDownloadURL;
            this.expectedUpdateSize = videoInfo.VideoSize;
        }

        private void SetByFile(bool isHd, FileInfo routeFile)
        {
            IsHd = isHd;
            this.localPath = routeFile.FullName;
            this.videoURL = null;
            // A file-based record has no URL, and every size is the file length.
            this.expectedSize = expectedUpdateSize = this.realSize = this.downloadedSize = routeFile.Length;
        }


        private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public bool StartDownload()
        {
            // An existing downloader is resumed rather than replaced.
            if (downloader != null) {
                downloader.Resume();
                return true;
            }
            // For example, with expectedSize 1000 and downloadedSize 1000, nothing is downloaded
            // and false is returned.
            if (expectedSize == downloadedSize) //we have everything
                return false;

            expectedSize = expectedUpdateSize; //if size chnaged reset to new size
            _canceled = false;
            // Each new download targets the most recently reported size.
            downloader = new dravivioDownloaderToFile(videoURL, localPath, expectedSize);
            downloader.DownloadFailed += new dravivioDownloader.dravivioDownloadTaskAction(downloader_DownloadFailed);
            downloader.DownloadStatusChanged += new dravivioDownloader.dravivioDownloadTaskAction(downloader_DownloadStatusChanged);
            downloader.DownloadSuccess += new dravivioDownloader.dravivioDownloadTaskAction(downloader_DownloadSuccess);
         
            return true;
        }

        public void DeleteVideo()
        {
            // Raising VideoDownloadFinished lets the manager's handler drop a video that is
            // neither downloaded nor downloading.
            DeleteVideoInner();
            this.CallEvent(_VideoDownloadFinished, this);
        }

        public void Redownload()
        {
            DeleteVideoInner();
            this.CallEvent(_VideoChanged, this);
            StartDownload();
        }

        private void DeleteVideoInner()
        {
            // Cancels any download, deletes the file and resets downloadedSize to 0; a failed
            // delete is logged, not thrown, and the sizes are left as they are.
            if (downloader != null)
            {
                downloader.CancelDownload();
                downloader = null;
            }
            FileInfo f = new FileInfo(localPath);
            if (f.Exists)
            {
                try
                {
                    f.Delete();
                }
                catch (Exception e)
                {
                    log.Error("Cannot delete video file.", e);
                }
            }
            downloadedSize = 0;
        }

        /// <summary>
        /// Checks if file exist, if yes then fills downloadedSize if file is smaller than video file continue downloading if needed eg. update
        /// </summary>
        public void RefreshDownloadStatus()
        {
            // Without a local path nothing changes; a partial file smaller than RealVideoSize
            // resumes downloading, and a missing or empty file does not.
            if (String.IsNullOrEmpty(this.localPath))
                return;
            var fileInfo = new FileInfo(localPath);
            if (!fileInfo.Exists)
                downloadedSize = 0;
            else
                downloadedSize = fileInfo.Length;

            if (downloadedSize <= 0)
                return;

            if (downloadedSize < RealVideoSize)
                this.StartDownload();
        }

        private void downloader_DownloadSuccess(dravivioDownloader downloadTask)
        {
            // The size is read from the field before it is cleared, after which DownloadInProgress
            // reports false.
            downloadedSize = downloader.CurrectSize;
            downloader = null;
            this.CallEvent(_VideoDownloadFinished ,this);
        }

        private void downloader_DownloadStatusChanged(dravivioDownloader downloadTask)
        {
            // A change in the total reported by the downloader is stored and raised as
            // VideoChanged; progress is raised on every status change.
            downloadedSize = downloadTask.CurrectSize;
            if (realSize != downloadTask.TotalSize)
            {
                realSize = downloadTask.TotalSize;
                this.CallEvent(_VideoChanged, this);
            }
            this.CallEvent(_VideoDownloadProgressChanged, this);
        }

        private void downloader_DownloadFailed(dravivioDownloader downloadTask)
        {
            // The field is cleared first, so DeleteVideoInner deletes the file without cancelling
            // this downloader again.
            downloader = null;
            DeleteVideoInner();
            this.CallEvent(_VideoDownloadFinished, this);
        }

        [XmlIgnore]
        public dravivioDownloader Downloader { get { return this.downloader; } }

        [XmlIgnore]
        public bool DownloadInProgress { get { return downloader != null && !downloader.IsPaused; } }

        [XmlIgnore]
        public long DownloadedSize 
        {
            get{
                return downloadedSize;
            }
        }
        [XmlIgnore]
        public bool IsDownloaded
        {
            get
            {
                // Needs a positive realSize, so an unset (MinValue) or zero size never counts as
                // downloaded; with realSize 1000, 1000 downloaded bytes count as complete.
                return downloadedSize >= realSize && realSize > 0;
            }
        }

        [XmlElement]
        public long ExpectedVideoSize
        {
            get
            {
                return expectedSize;
            }
            set
            {
                // Write-once: a second assignment throws, which keeps deserialization from
                // overwriting a value already set.
                if (expectedSize != long.MinValue)
                    throw new InvalidOperationException("Video size can set just one time by serializer !!!");
                expectedSize = value;
            }
        }

        public bool PauseDownload()
        {
            var dnld = this.downloader;
            if (dnld == null)
                return false;
            dnld.Pause();
            return true;
        }

        public bool ResumeDownload()
        {
            var dnld = this.downloader;
            if (dnld == null)
                return false;
            dnld.Resume();
            return true;
        }

        public bool CancelDownload()
        {
            // Marks the video as canceled, deletes the file and raises VideoDownloadFinished, so
            // this always returns true.
            _canceled = true;
            this.DeleteVideo();
            return true;
        }

        [XmlElement]
        public long ExpectedVideoUpdateSize
        {
            get
            {
                return expectedUpdateSize;
            }
            set
            {
                if (expectedUpdateSize != long.MinValue)
                    throw new InvalidOperationException("Video size can set just one time by serializer !!!");
                expectedUpdateSize = value;
            }
        }

        [XmlElement]
        public long RealVideoSize
        {
            get
            {
                return realSize;
            }
            set
            {
                if (realSize != long.MinValue)
                    throw new InvalidOperationException("Real size can set just one time by serializer !!!");
                realSize = value;
            }
        }

        [XmlElement]
        public int RouteID
        {
            get
            {
                return routeID;
            }
            set
            {
                if (routeID != int.MinValue)
                    throw new InvalidOperationException("ID can set just one time by serializer !!!");
                routeID = value;
            }
        }

        [XmlElement]
        public String URL
        {
            get
            {
                return videoURL;
            }
            set
            {
                if (videoURL != null)
                    throw new InvalidOperationException("VideoURL can set just one time by serializer !!!");
                videoURL = value;
            }
        }

        public override String ToString(){
            // Falls back to the route id when no name is known.
            if (!String.IsNullOrEmpty(routeName))
                return routeName;
            return routeID.ToString();
        }
    }    
}
