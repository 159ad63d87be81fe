/*
 * Prepares a route's video before a ride. It decides whether a downloaded local copy exists and is
 * used, whether the HD or the normal variant is chosen, and drives a VideoDownloaderViewModel to
 * fetch or refetch it. CheckLocalVideo reconciles this state and runs from the constructor, on
 * VideoSelected changes, and when a VideoDownloadFinishedMessage for this route arrives. The
 * resulting choices are exposed as VideoTypeSelection flags. On load, local routes get a preview
 * frame that is built off the UI thread. Ride settings are saved on unload and on application
 * exit.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Media;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.OtherRides;

namespace EvriNia.Routes.PreTraining
{   
  public class PretrainingRouteViewModel : SubscribedViewModelBase, 
    Caliburn.Micro.IHandle<Messages.VideoDownloadFinishedMessage>,
    Caliburn.Micro.IHandle<OnExitMessage>
  {
    readonly dravivioRouteOverview _route;
    readonly dravivioRouteVideoManager _videoManager;
    readonly dravivioRouteManager _routeManager;
    readonly DialogService _dialogService;

    public PretrainingRouteViewModel(dravivioRouteOverview route)
    {
      if(route == null)
        throw new ArgumentNullException("route");

      _route = route;

      _videoManager = Caliburn.Micro.IoC.Get<dravivioRouteVideoManager>();
      _routeManager = Caliburn.Micro.IoC.Get<dravivioRouteManager>();
      _dialogService = Caliburn.Micro.IoC.Get<DialogService>();

      // The fields are set directly so CheckLocalVideo sees the intended selection without raising
      // notifications; it may then switch UseVideoHD to the variant of a downloaded file.
      _useVideoHD = route.HasVideoHd;
      _videoSelected = HasVideo;

      CheckLocalVideo();
    }

    public dravivioRouteOverview Route
    {
      get { return _route; }
    }

    public bool HasVideo
    {
      get { return Route.HasVideo; }
    }

    public bool ShowVideoHD
    {
      get { return Route.HasVideoHd && !Route.Premium; }
    }

    private bool _videoSelected;
    public bool VideoSelected
    {
      get { return _videoSelected; }
      set
      {
        // Only a real change re-runs CheckLocalVideo and refreshes the picker visibility.
        if(_videoSelected != value)
        {
          _videoSelected = value;
          NotifyOfPropertyChange("VideoSelected");
          NotifyOfPropertyChange("ShowVideoTypePicker");
          CheckLocalVideo();
        }
      }
    }

    public string VideoInformation
    {
      get
      {
        if(!HasVideo)
        {
          return Resources.txtVideoNotAvailable;
        }

        return Resources.txtVideoAvailable;
      }
    }

    private bool _useLocalVideo = false;
    public bool UseLocalVideo
    {
      get { return _useLocalVideo; }
      set
      {
        if(UseLocalVideo == value)
          return;

        // Enabling is silently refused while no local copy exists, so the value stays false.
        if(value && !HasLocalVideo)
          return;

        _useLocalVideo = value;

        NotifyOfPropertyChange("UseLocalVideo");
        NotifyOfPropertyChange("ShowMultiRideWarning");
      }
    }

    private bool _hasLocalVideo;
    /// <summary>
    /// The setter notifies LocalVideoText because that text switches between the download size and
    /// the local-video label.
    /// </summary>
    private bool HasLocalVideo
    {
      get { return _hasLocalVideo; }
      set
      {
        if(_hasLocalVideo == value)
          return;
        _hasLocalVideo = value;

        NotifyOfPropertyChange("LocalVideoText");
      }
    }

    private bool _localVideoUpdateRequired;

    public bool LocalVideoUpdateRequired
    {
      get { return _localVideoUpdateRequired; }
      // Unlike the guarded setters, this one notifies even when the value is unchanged.
      set
      {
        _localVideoUpdateRequired = value;
        NotifyOfPropertyChange("LocalVideoUpdateRequired");
        NotifyOfPropertyChange("LocalVideoText");
      }
    }

    private bool _realPartnerSelected;

    public bool RealPartnerSelected
    {
      get { return _realPartnerSelected; }
      set 
      { 
        _realPartnerSelected = value; 
        NotifyOfPropertyChange("RealPartnerSelected");
        NotifyOfPropertyChange("ShowMultiRideWarning");
      }
    }

    public bool ShowMultiRideWarning
    {
      get
      {
        // The warning appears only when a real partner is chosen, the video would be streamed, and
        // multi-ride streaming is turned off in the ride settings.
        return RealPartnerSelected && !UseLocalVideo && !Properties.RideSettings.Default.EnableMultiRideStream;
      }
    }

    public string LocalVideoText
    {
      get
      {
        if(!HasLocalVideo)
        {
          // The size shown matches the currently chosen variant, which is why UseVideoHD notifies
          // LocalVideoText.
          var fileSize = UnitHelper.ConvertByteToHuman(UseVideoHD? _route.VideoHdSize : _route.VideoSize);
          return String.Format("{0} {1}", Resources.btnDownload,fileSize);
        }

        var text = Resources.btnLocalVideo;
        if(LocalVideoUpdateRequired)
          text += " " + Resources.btnLocalVideoUpdate;

        return text;
      }
    }

    private bool _useVideoHD;

    public bool UseVideoHD
    {
      get { return _useVideoHD; }
      set 
      {
        if(_useVideoHD == value)
          return;

        _useVideoHD = value;

        NotifyOfPropertyChange("UseVideoHD");
        NotifyOfPropertyChange("LocalVideoText");
      }
    }

    public bool ShowVideoTypePicker
    {
      // The type picker is hidden while a downloader is attached.
      get { return _videoDownloader == null && _videoSelected; }
    }

    private VideoDownloaderViewModel _videoDownloader;
    public VideoDownloaderViewModel VideoDownloader
    {
      get { return _videoDownloader; }
      set
      {
        if(_videoDownloader != value)
        {
          _videoDownloader = value;
          NotifyOfPropertyChange("VideoDownloader");
          NotifyOfPropertyChange("ShowVideoTypePicker");
        }
      }
    }


    public VideoTypeSelection VideoTypeSelection
    {
      get
      {
        // Example: selected, local and not HD gives Selected|Local; when the video is not selected
        // the result is None whatever the other fields hold.
        var r = VideoTypeSelection.None;

        if(!VideoSelected)
          return r;

        r = VideoTypeSelection.Selected;

        if(_useLocalVideo)
          r |= VideoTypeSelection.Local;
        if(_useVideoHD)
          r |= VideoTypeSelection.Hd;

        return r;
      }
    }

    private ImageSource _videoScreen;
    public ImageSource VideoScreen
    {
      get { return _videoScreen; }
      set
      {
        _videoScreen = value;
        NotifyOfPropertyChange("VideoScreen");
      }
    }

    private bool _videoScreenLoading;
    public bool VideoScreenLoading
    {
      get { return _videoScreenLoading; }
      set
      {
        _videoScreenLoading = value;
        NotifyOfPropertyChange("VideoScreenLoading");
      }
    }

    private void RideSettingsSave()
    {
      Properties.RideSettings.Default.Save();
    }

    protected override void DoLoad()
    {       
      base.DoLoad();
      if(Route.IsLocal)
        LoadVideoScreen();      
    }

    protected override void DoUnload()
    {
      base.DoUnload();
      RideSettingsSave();             
    }

    /// <summary>
    /// Does nothing when a local copy exists or a downloader is already attached; otherwise it
    /// downloads the variant chosen at that moment.
    /// </summary>
    public void StartDownload()
    {
      if(HasLocalVideo)
        return;

      if(VideoDownloader != null)
        return;

      VideoDownloader = new VideoDownloaderViewModel(Route, UseVideoHD);
      VideoDownloader.Start();
    }

    public void UpdateVideo()
    {
      var video = _videoManager.GetVideoInfoForRoute(_route);
      if(video == null)
      {
        SetHasLocalVideo(false);
        StartDownload();
        return;
      }

      // This prompt appears only when HD exists but both the file and the current choice are
      // normal; an empty answer aborts and leaves the state unchanged.
      if(Route.HasVideoHd && !video.IsHd && !UseVideoHD)
      {
        var options = new[] { "HD", "Normal" };
        var answer = _dialogService.ShowMessageDialog(options, Resources.DialogVideoUpdateHdAvailable, Resources.DialogVideoUpdateHdAvailableTitle);
        if(String.IsNullOrEmpty(answer))
          return;
        UseVideoHD = answer == options[0];
      }

      // Clearing VideoDownloader here lets the StartDownload guards pass further down.
      SetHasLocalVideo(false);
      // A file in the chosen variant is redownloaded in place; otherwise it is deleted and a fresh
      // download starts.
      if(video.IsHd == UseVideoHD)
      {
        VideoDownloader = new VideoDownloaderViewModel(video);
        VideoDownloader.Redownload();
        return;
      }

      video.DeleteVideo();
      StartDownload();
    }

    /// <summary>
    /// VideoDownloader is cleared first, and HasLocalVideo is set before UseLocalVideo, because the
    /// UseLocalVideo setter refuses true until HasLocalVideo is true.
    /// </summary>
    private void SetHasLocalVideo(bool hasLocalVideo, bool updateRequired = false)
    {
      VideoDownloader = null;
      HasLocalVideo = hasLocalVideo;
      UseLocalVideo = hasLocalVideo;
      LocalVideoUpdateRequired = updateRequired;
    }

    private void CheckLocalVideo()
    {
      // No video, a required stream, or no video selection are all treated as having no local
      // copy.
      if(!HasVideo || Route.VideoStreamRequired || !VideoSelected)
      {
        SetHasLocalVideo(false);
        return;
      }

      var localVideo = _videoManager.GetVideoInfoForRoute(Route);
      if(localVideo == null)
      {
        SetHasLocalVideo(false);
        return;
      }

      // A fully downloaded file is marked as local and in use, carries its update flag, and fixes
      // the HD choice to the file's variant.
      if(localVideo.IsDownloaded)
      {
        SetHasLocalVideo(true, localVideo.UpdateRequired);
        UseVideoHD = localVideo.IsHd;
        return;
      }

      // A record that is not fully downloaded gets a downloader attached, and the local-video
      // flags are left as they are.
      VideoDownloader = new VideoDownloaderViewModel(localVideo);
      return;
    }

    private async void LoadVideoScreen()
    {
      if(!HasVideo)
      {
        VideoScreen = null;
        return;
      }

      // The route's video URL is turned into a file-system path for the screen factory.
      var path = new Uri(Route.VideoURL).LocalPath;
      VideoScreen = await GetVideoScreen(path);
    }

    private async Task<ImageSource> GetVideoScreen(string path)
    {
      if (path == null)
        return null;
      // The loading flag is reset in finally, so the indicator clears on success and on error; an
      // error is reported and yields no image.
      VideoScreenLoading = true;
      try
      {
        var factory = new VideoScreenFactory();        
        return
          await Task.Run(() => factory.CreateScreen(path));
      }
      catch(Exception errorException)
      {
        NotificationError(errorException.Message);
        return null;
      }
      finally
      {
        VideoScreenLoading = false;
      }
    }

    public void Handle(Messages.VideoDownloadFinishedMessage message)
    {
      // Messages for other routes are ignored. State is refreshed before any failure is reported.
      if(Route.ID != message.RouteID)
        return;

      CheckLocalVideo();

      if(message.Result == Messages.DownloadResult.Failed)
      {
        NotificationError(Resources.VideoDownloadFailed);
      }
    }

    public void Handle(OnExitMessage message)
    {
      // Settings are saved here as well as in DoUnload.
      RideSettingsSave();
    }
  }
}
