/*
 * Manages the known route videos: it loads the persisted list, adds mp4 files found in the save
 * and default directories, starts downloads and re-raises per-video events. The constructor order
 * matters. SetupContainer must assign videoStorage before the persisted list is loaded, and the
 * save directory must be resolved before the directories are scanned. Handlers are attached to
 * loaded videos before the list's ItemAdded is subscribed. Videos from the editor route manager
 * sit in a second list that lookups search only after the main list. Saving and synchronization
 * cover only the main list.
 */
using System;
using System.IO;
using alroVel.IO;
using alroVel.Properties;
using log4net;
using alroVel.Synchronization;
using alroVel.Route.OldModel;
using System.Linq;

namespace alroVel.Route.RouteVideo
{
  public abstract class dravivioRouteVideoManager : dravivioSynchronizationContainer
  {
    public event dravivioRouteVideo.dravivioRouteVideoAction VideoChanged {
      add { _VideoChanged += value; }
      remove { _VideoChanged -= value; }
    }

    public event dravivioRouteVideo.dravivioRouteVideoAction VideoAdded {
      add { _VideoAdded += value; }
      remove { _VideoAdded -= value; }
    }

    public event dravivioRouteVideo.dravivioRouteVideoAction VideoRemoved {
      add { _VideoRemoved += value; }
      remove { _VideoRemoved -= value; }
    }

    public dravivioRoute[] EditorRoutes { get { return _editorManager.EditorRoutes; } }
    public DirectoryInfo[] LoadDirectories { get { return loadDirectories.ToArray(); } }
    public DirectoryInfo SaveDirectory {
      get { return saveDirectory; }
      set {
        // A path that differs only by case is treated as unchanged. Null falls back to the default
        // directory and clears the stored setting; any other value is stored and scanned for
        // videos. The settings are saved in both cases.
        if (saveDirectory != null && value != null && saveDirectory.FullName.ToLower() == value.FullName.ToLower())
          return;
        saveDirectory = value;
        if (saveDirectory != null) {
          Settings.Default.VideoSaveDirectory = saveDirectory.FullName;
          LoadDirectoryVideos(saveDirectory);
        }
        else {
          saveDirectory = GetDefaultVideoDirectory();
          Settings.Default.VideoSaveDirectory = null;
        }
        Settings.Default.Save();
      }
    }
    public bool IsDefaultSaveDirectory { get { return string.IsNullOrEmpty(Settings.Default.VideoSaveDirectory); } }
    public dravivioRouteVideo[] Videos { get { return videos.ToArray(); } }
    /// <summary>
    /// Main-list videos come first, followed by the editor videos.
    /// </summary>
    public dravivioRouteVideo[] AllVideos { get { return videos.ToArray().Concat (_editorVideos.ToArray()).ToArray(); } }

    protected dravivioStorageManager<dravivioRouteVideo> videoStorage;
    protected dravivioRouteVideoList videos;
    private DirectoryInfo saveDirectory;
    private dravivioCollectionNotificator<DirectoryInfo> loadDirectories = new dravivioCollectionNotificator<DirectoryInfo>();
    private dravivioWeakEvent<dravivioRouteVideo.dravivioRouteVideoAction> _VideoChanged;
    private dravivioWeakEvent<dravivioRouteVideo.dravivioRouteVideoAction> _VideoAdded;
    private dravivioWeakEvent<dravivioRouteVideo.dravivioRouteVideoAction> _VideoRemoved;
    private EditorRouteManager _editorManager;
    protected dravivioRouteVideoList _editorVideos;

    public dravivioRouteVideoManager ()
    {
      videos = new dravivioRouteVideoList (null);
      _editorVideos = new dravivioRouteVideoList (null);
      _editorVideos.IsNotifying = false;
      loadDirectories.IsNotifying = false;
      // The base SetupContainer does nothing, so a subclass must assign videoStorage here or the
      // next line fails.
      SetupContainer ();
      videoStorage.LoadPersistantStorage (videos);
      if (String.IsNullOrEmpty (Settings.Default.VideoSaveDirectory))
        SaveDirectory = null;
      else {
        saveDirectory = new DirectoryInfo (Settings.Default.VideoSaveDirectory);
        if (!saveDirectory.Exists) {
          try {
            saveDirectory.Create ();
          }
          catch (Exception e) {
            dravivioLogger.GetLogger (this).Error ("Cannot create SaveDirectory " + saveDirectory, e);
            // If the configured directory cannot be created, the setter falls back to the default
            // directory and clears the setting.
            SaveDirectory = null;
          }
        }
      }
      // The save directory is always scanned, and the default directory is also scanned when a
      // custom one is configured.
      loadDirectories.Add (saveDirectory);
      if (!IsDefaultSaveDirectory)
        loadDirectories.Add (GetDefaultVideoDirectory ());
      foreach (DirectoryInfo dir in loadDirectories)
        LoadDirectoryVideos (dir);
      // Videos loaded so far get the same handlers as later additions; ItemAdded is subscribed
      // afterwards, so none is wired twice.
      foreach (dravivioRouteVideo item in videos)
        videos_ItemAdded (item, null);
      videos.ItemAdded += new EventHandler(videos_ItemAdded);
      videos.ItemRemoved += new EventHandler(videos_ItemRemoved);
      _editorManager = new EditorRouteManager ();
      ReloadEditorRoutes ();
    }

    private void videos_ItemRemoved(object sender, EventArgs e)
    {
      dravivioRouteVideo video = (dravivioRouteVideo)sender;
      video.VideoDownloadFinished -= new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoDownloadFinished);
      video.VideoDownloadProgressChanged -= new dravivioRouteVideo.dravivioRouteVideoAction(VideoItemAction);
      video.VideoChanged -= new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoChanged);
      this.CallEvent(this._VideoRemoved, video);
    }

    private void videos_ItemAdded(object sender, EventArgs e)
    {
      dravivioRouteVideo video = (dravivioRouteVideo)sender;
      video.VideoDownloadFinished += new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoDownloadFinished);
      video.VideoDownloadProgressChanged += new dravivioRouteVideo.dravivioRouteVideoAction(VideoItemAction);
      video.VideoChanged += new dravivioRouteVideo.dravivioRouteVideoAction(video_VideoChanged);
      this.CallEvent(_VideoAdded, sender);
    }

    private void video_VideoChanged(dravivioRouteVideo videoInfo)
    {
      // While synchronization runs the list is not saved here; the synchronizer saves once it
      // finishes.
      if (!videos.SynchronizationRunning)
        videos.SaveWithoutSynchronization();
      this.CallEvent(_VideoChanged, videoInfo);
    }

    private void video_VideoDownloadFinished(dravivioRouteVideo videoInfo)
    {
      // A video that finished without being downloaded or downloading (deleted, cancelled or
      // failed) is removed and the list is saved.
      if (!videoInfo.IsDownloaded && !videoInfo.DownloadInProgress) {
        videos.Remove (videoInfo);
        videos.SaveWithoutSynchronization();
        return;
      }
      this.CallEvent(_VideoChanged, videoInfo);
    }

    private void VideoItemAction(dravivioRouteVideo videoInfo)
    {
      this.CallEvent(_VideoChanged, videoInfo);
    }

    private void LoadDirectoryVideos(DirectoryInfo dir)
    {
      if (dir == null || !dir.Exists)
        return;
      // For example, "123.mp4" gives route 123 in standard quality and "123_hd.mp4" gives route
      // 123 in HD. Names with an extra dot, or that are not numeric once the suffix is removed,
      // are skipped. A route already known is updated through UpdateByFile instead of being added
      // again.
      foreach (FileInfo file in dir.GetFiles ("*.mp4")) {
        String nameWithoutExt = Path.GetFileNameWithoutExtension (file.Name);
        if (nameWithoutExt.Contains ("."))
          continue;
        bool isHd = nameWithoutExt.EndsWith(HD_SUFFIX);
        if (isHd)
          nameWithoutExt = nameWithoutExt.Substring (0, nameWithoutExt.Length - HD_SUFFIX.Length);
        int routeID = 0;
        if (!int.TryParse (nameWithoutExt, out routeID))
          continue;

        dravivioRouteVideo videoInfo = GetVideoInfoForRoute (routeID);
        if (videoInfo == null) {
          videoInfo = new dravivioRouteVideo (routeID, isHd, file);
          videos.Add (videoInfo);
        }
        else {
          videoInfo.UpdateByFile (isHd, file);
        }
      }
    }

    public static DirectoryInfo GetDefaultVideoDirectory ()
    {
      return dravivioApplicationBackend.CreateDataSubdir ("Video");
    }

    private const String HD_SUFFIX = "_hd";

    public dravivioRouteVideo GetVideoInfoForRoute (int routeID)
    {
      // The main list is searched first, so a main-list video shadows an editor video with the
      // same route id.
      var result = videos.FirstOrDefault (obj => obj.RouteID == routeID);
      if (result == null)
        result = _editorVideos.FirstOrDefault (obj => obj.RouteID == routeID);
      return result;
    }

    public dravivioRouteVideo GetVideoInfoForRoute (dravivioRouteOverview routeOverView)
    {
      return GetVideoInfoForRoute (routeOverView.ID);
    }

    public dravivioRoute GetEditorRoute (int id)
    {
      return _editorManager.EditorRoutes.FirstOrDefault (r => r.Id == id);
    }

    public void ReloadEditorRoutes ()
    {
      // The editor list is rebuilt under the lock. An editor video is kept only when no video with
      // its route id is already known, so the first duplicate among editor videos wins.
      lock (_editorManager) {
        _editorVideos.Clear ();
        _editorManager.Reload ();
        foreach (dravivioRouteVideo item in _editorManager.Videos) {
          if (GetVideoInfoForRoute (item.RouteID) == null)
            _editorVideos.Add (item);
        }
      }
    }

    private FileInfo GetNewLocalVideoFileForRoute (int routeID, bool isHd)
    {
      String hd = isHd ? HD_SUFFIX : "";
      // Produces names such as "123_hd.mp4", the same pattern that LoadDirectoryVideos parses.
      return saveDirectory.CreateFileInfo (String.Format ("{0}{1}.mp4", routeID, hd));
    }

    protected virtual void SetupContainer ()
    {
    }

    public dravivioRouteVideo BeginDownloadRoute (dravivioRouteOverview routeOverView, bool isHd)
    {
      // Returns null when the route does not offer the requested quality. An existing record for
      // the route id is reused whatever its HD flag; a new record is saved at once. StartDownload
      // runs in both cases.
      if (!routeOverView.HasVideoType (isHd))
        return null;
      dravivioRouteVideo videoInfo = GetVideoInfoForRoute (routeOverView);
      if (videoInfo == null) {
        videoInfo = new dravivioRouteVideo (routeOverView, isHd, GetNewLocalVideoFileForRoute (routeOverView.ID, isHd));
        videos.Add (videoInfo);
          videos.SaveWithoutSynchronization();
      }
      videoInfo.StartDownload ();
      return videoInfo;
    }

    public override void Save ()
    {
      // The video list is written before the base container saves.
      videos.SaveWithoutSynchronization();
      base.Save ();
    }

    public override dravivioISynchronizable[] SubSyncObjects {
      get {
        return new dravivioISynchronizable[]{ videos };
      }
    }
  }
}
