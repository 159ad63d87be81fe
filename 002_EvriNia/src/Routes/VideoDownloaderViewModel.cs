/*
 * View model for a single route video download, exposing sizes in GB, a percentage, the
 * in-progress flag, and Start, Pause, Cancel and Redownload actions. It works through a private
 * holder. The static holder wraps a video object that already exists. The dynamic holder starts
 * from a route overview and an HD flag and may hold no video until Start asks the manager to begin
 * a download. Video events are bound on load, unbound on unload, and also bound when Start creates
 * a new video. Each progress event refreshes the bindings, and the finish event publishes a
 * VideoDownloadFinishedMessage carrying the derived result.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.RouteVideo;
using System;
using EvriNia.Container;
using EvriNia.Helper;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes
{
    public class VideoDownloaderViewModel : SubscribedViewModelBase
    {
        private readonly VideoHolderBase _holder;

        public float TotalSizeInGB
        {
            get { return UnitHelper.ConvertByteToGb(_holder.TotalSize); }
        }

        public bool DownloadInProgress
        {
            get { return _holder.DownloadInProgress; }
        }

        public float DownloadProgress
        {
            // The percentage is computed in double: 512 MB of 2048 MB gives 25. Because the
            // division is floating point, a TotalSize of 0 yields NaN or infinity rather than an
            // exception.
            get { return Convert.ToSingle(_holder.DownloadedSize / (double)_holder.TotalSize * 100d); }
        }

        public float DownloadedSizeInGB
        {
            get { return UnitHelper.ConvertByteToGb(_holder.DownloadedSize); }
        }

        public VideoDownloaderViewModel(dravivioRouteOverview route, bool isHd)
        {
            _holder = new DynamicVideoHolder(route, isHd);
        }

        public VideoDownloaderViewModel(dravivioRouteVideo video)
        {
            _holder = new StaticVideoHolder(video);
        }

        #region event handler
        private void video_ProgressChanged(dravivioRouteVideo video)
        {
            Refresh();
        }

        /// <summary>
        /// The order of checks sets precedence: a downloaded video is Completed even if it is also
        /// flagged canceled, and any unfinished video that was not canceled is reported as Failed.
        /// </summary>
        private void video_DownloadFinished(dravivioRouteVideo video)
        {
            Refresh();

            // determine result
            DownloadResult result;
            if (video.IsDownloaded)
            {
                result = DownloadResult.Completed;
            }
            else if (video.Canceled)
            {
                result = DownloadResult.Canceled;
            }
            else
            {
                result = DownloadResult.Failed;
            }

            // send message
            _messenger.PublishOnUIThread(new VideoDownloadFinishedMessage(video.RouteID, result));
        }
        #endregion

        #region event stuff
        /// <summary>
        /// DoLoad binds an existing video, and Start binds only a video it has just created, so
        /// Start does not subscribe an already bound video a second time.
        /// </summary>
        private void BindEvents(dravivioRouteVideo video)
        {
            video.VideoDownloadProgressChanged += video_ProgressChanged;
            video.VideoDownloadFinished += video_DownloadFinished;
        }

        private void UnbindEvents(dravivioRouteVideo video)
        {
            video.VideoDownloadProgressChanged -= video_ProgressChanged;
            video.VideoDownloadFinished -= video_DownloadFinished;
        }
        #endregion

        #region vmbase
        protected override void DoLoad()
        {
            base.DoLoad();

            // A dynamic holder may have no video yet, and its Video getter throws in that case,
            // hence the HasVideo check here and in the actions.
            if (_holder.HasVideo)
            {
                BindEvents(_holder.Video);
            }

            Refresh();
        }

        protected override void DoUnload()
        {
            if (_holder.HasVideo)
            {
                UnbindEvents(_holder.Video);
            }

            base.DoUnload();
        }
        #endregion

        #region actions
        /// <summary>
        /// The holder's Start returns true only when it created a new video, the one case where
        /// events are not yet bound; for an existing video it resumes the download and returns
        /// false.
        /// </summary>
        public void Start()
        {
            if (_holder.Start())
            {
                BindEvents(_holder.Video);
            }

            Refresh();
        }

        public void Pause()
        {
            if (_holder.HasVideo)
            {
                _holder.Pause();
                Refresh();
            }
        }

        public void Cancel()
        {
            if (_holder.HasVideo)
            {
                _holder.Cancel();
                Refresh();
            }
        }

        /// <summary>
        /// With no video yet there is nothing to redownload, so a fresh download is started
        /// instead.
        /// </summary>
        public void Redownload()
        {
            if (_holder.HasVideo)
            {
                _holder.Redownload();
                Refresh();
            }
            else
            {
                Start();
            }
        }
        #endregion

        #region Utils classes
        /// <summary>
        /// Wraps a video that already exists: HasVideo is fixed at true and the total comes from
        /// the video's RealVideoSize.
        /// </summary>
        private class StaticVideoHolder : VideoHolderBase
        {
            private readonly dravivioRouteVideo _video;

            public override dravivioRouteVideo Video
            {
                get { return _video; }
            }

            public override bool HasVideo
            {
                get { return true; }
            }

            public override long TotalSize
            {
                get { return _video.RealVideoSize; }
            }

            public override bool DownloadInProgress
            {
                get { return _video.DownloadInProgress; }
            }

            public override long DownloadedSize
            {
                get { return _video.DownloadedSize; }
            }

            public StaticVideoHolder(dravivioRouteVideo video)
            {
                if (video == null)
                {
                    throw new ArgumentNullException("video");
                }

                _video = video;
            }
        }

        /// <summary>
        /// Begins with whatever video the manager already has for the route. TotalSize comes from
        /// the route's video overview for the chosen quality, so it is known before any download
        /// exists, and DownloadedSize reads 0 until then.
        /// </summary>
        private class DynamicVideoHolder : VideoHolderBase
        {
            private readonly dravivioRouteOverview _route;
            private readonly dravivioRouteVideoOverview _routeVideo;
            private readonly dravivioRouteVideoManager _manager;
            private dravivioRouteVideo _video;

            public override dravivioRouteVideo Video
            {
                get
                {
                    // The field is read once into a local so that the null check and the return
                    // use the same value.
                    var video = _video;
                    if (video == null)
                    {
                        throw new NullReferenceException("_video");
                    }
                    return video;
                }
            }

            public override bool HasVideo
            {
                get { return _video != null; }
            }

            public override long TotalSize
            {
                get { return _routeVideo.VideoSize; }
            }

            public override bool DownloadInProgress
            {
                get
                {
                    var video = _video;
                    return video != null && video.DownloadInProgress;
                }
            }

            public override long DownloadedSize
            {
                get
                {
                    var video = _video;
                    return video == null ? 0 : video.DownloadedSize;
                }
            }

            public DynamicVideoHolder(dravivioRouteOverview route, bool isHd)
            {
                Preconditions.CheckArgumentNotNull(route, nameof(route));

                _route = route;
                _routeVideo = route.CreateVideoOverview(isHd);
                _manager = IoC.Get<dravivioRouteVideoManager>();

                // query video info (if available)
                _video = _manager.GetVideoInfoForRoute(_route);
            }

            public override bool Start()
            {
                if (_video == null)
                {
                    // The quality passed to the manager is the one stored in the video overview
                    // built from isHd; a null result makes Start report false.
                    _video = _manager.BeginDownloadRoute(_route, _routeVideo.IsHd);
                    return _video != null;
                }
                else
                {
                    return base.Start();
                }
            }
        }

        /// <summary>
        /// Pause, Cancel, Redownload and the default Start all go through Video, so they need a
        /// video to be present.
        /// </summary>
        private abstract class VideoHolderBase
        {
            public abstract dravivioRouteVideo Video { get; }

            public abstract bool HasVideo { get; }

            public abstract long TotalSize { get; }

            public abstract bool DownloadInProgress { get; }

            public abstract long DownloadedSize { get; }

            /// <summary>
            /// The default Start resumes an existing video and returns false, meaning no new video
            /// needs its events bound.
            /// </summary>
            public virtual bool Start()
            {
                Video.StartDownload();

                return false;
            }

            public void Redownload()
            {
                Video.Redownload();
            }

            public void Pause()
            {
                Video.PauseDownload();
            }

            public void Cancel()
            {
                Video.CancelDownload();
            }
        }
        #endregion
    }
}
