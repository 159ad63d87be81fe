using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using alroVel;
using alroVel.Logging.GA;
using alroVel.Route;
using alroVel.Route.RouteRecords;
using alroVel.Route.RouteVideo;
using alroVel.Synchronization;
using alroVel.User;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Routes.Messages;
using EvriNia.Routes.PreTraining;

namespace EvriNia.Routes
{
	/// <summary>
	/// Contains route detail items
	/// </summary>
	/// <seealso cref="SubscribedViewModelBase" />
	/// <seealso cref="Caliburn.Micro.IHandle{VideoDownloadFinishedMessage}" />
	public class RouteDetailViewModel : SubscribedViewModelBase,
		IHandle<VideoDownloadFinishedMessage>
	{
		private readonly dravivioRouteManager _routeManager;
		private readonly dravivioRouteVideoManager _videoManager;
		private readonly TrackerService _trackerService;
		private readonly dravivioRouteOverview _route;
		private readonly dravivioUser _loggedUser;
		/// <summary>
		/// Maximum number of records shown; DisplayRecords truncates the list to this.
		/// </summary>
		private readonly int _recordCount;
		private dravivioRouteRecord[] _routeRecords;
		private TimeSpan _routeRecord;
		private TimeSpan _userRecord;
		private bool _contentLoaded;
		private bool _canStartDownloadVideo;
		private bool _videoUpdateRequired;
		private VideoDownloaderViewModel _downloader;


		/// <summary>
		/// Gets the route.
		/// </summary>
		/// <value>
		/// The route.
		/// </value>
		public dravivioRouteOverview Route
		{
			get { return _route; }
		}

		/// <summary>
		/// Gets the logged user.
		/// </summary>
		/// <value>
		/// The logged user.
		/// </value>
		public dravivioUser LoggedUser
		{
			get { return _loggedUser; }
		}

		/// <summary>
		/// Gets the record count.
		/// </summary>
		/// <value>
		/// The record count.
		/// </value>
		public int RecordCount
		{
			get { return _recordCount; }
		}

		/// <summary>
		/// Gets or sets the route records.
		/// </summary>
		/// <value>
		/// The route records.
		/// </value>
		public dravivioRouteRecord[] RouteRecords
		{
			get
			{
				return _routeRecords;
			}
			set
			{
				if (_routeRecords != value)
				{
					_routeRecords = value;
					NotifyOfPropertyChange(() => RouteRecords);
				}
			}
		}

		/// <summary>
		/// Gets or sets the route record.
		/// </summary>
		/// <value>
		/// The route record.
		/// </value>
		public TimeSpan RouteRecord
		{
			get
			{
				return _routeRecord;
			}
			set
			{
				if (_routeRecord != value)
				{
					_routeRecord = value;
					NotifyOfPropertyChange(() => RouteRecord);
				}
			}
		}

		/// <summary>
		/// Gets or sets the user record.
		/// </summary>
		/// <value>
		/// The user record.
		/// </value>
		public TimeSpan UserRecord
		{
			get
			{
				return _userRecord;
			}
			set
			{
				if (_userRecord != value)
				{
					_userRecord = value;
					NotifyOfPropertyChange(() => UserRecord);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [content loaded].
		/// </summary>
		/// <value>
		///   <c>true</c> if [content loaded]; otherwise, <c>false</c>.
		/// </value>
		public bool ContentLoaded
		{
			get
			{
				return _contentLoaded;
			}
			set
			{
				if (_contentLoaded != value)
				{
					_contentLoaded = value;
					NotifyOfPropertyChange(() => ContentLoaded);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [video update required].
		/// </summary>
		/// <value>
		///   <c>true</c> if [video update required]; otherwise, <c>false</c>.
		/// </value>
		public bool VideoUpdateRequired
		{
			get { return _videoUpdateRequired; }
			set
			{
				_videoUpdateRequired = value;
				NotifyOfPropertyChange(() => VideoUpdateRequired);
			}
		}

		/// <summary>
		/// Gets the flag.
		/// </summary>
		/// <value>
		/// The flag.
		/// </value>
		public string Flag
		{
			get
			{
				return String.Format("/Resources/Images/Flags/{0}.png", _route.CountryCode);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [can start download video].
		/// </summary>
		/// <value>
		///   <c>true</c> if [can start download video]; otherwise, <c>false</c>.
		/// </value>
		public bool CanStartDownloadVideo
		{
			get
			{
				return _canStartDownloadVideo;
			}
			private set
			{
				if (_canStartDownloadVideo != value)
				{
					_canStartDownloadVideo = value;
					NotifyOfPropertyChange(() => CanStartDownloadVideo);
				}
			}
		}

		/// <summary>
		/// Gets the downloader.
		/// </summary>
		/// <value>
		/// The downloader.
		/// </value>
		public VideoDownloaderViewModel Downloader
		{
			get
			{
				return _downloader;
			}
			private set
			{
				if (_downloader != value)
				{
					_downloader = value;
					NotifyOfPropertyChange(() => Downloader);
				}
			}
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="RouteDetailViewModel"/> class.
		/// </summary>
		/// <param name="route">The route.</param>
		/// <param name="recordCount">The record count.</param>
		public RouteDetailViewModel(dravivioRouteOverview route, int recordCount)
		{
			Preconditions.CheckArgumentNotNull(route, "route");
			// Zero is allowed, and then no record rows are shown.
			Preconditions.CheckArgument(recordCount >= 0, "recordCount");

			_routeManager = IoC.Get<dravivioRouteManager>();
			_videoManager = IoC.Get<dravivioRouteVideoManager>();
			_trackerService = IoC.Get<TrackerService>();
			_loggedUser = IoC.Get<dravivioUsersManager>().LoggedUser;
			_route = route;
			_recordCount = recordCount;
			// Loading starts in the constructor; the result may come later through the download or
			// sync callbacks.
			LoadRecords();
		}


		/// <summary>
		/// Does the load.
		/// </summary>
		protected override void DoLoad()
		{
			base.DoLoad();

			// if video stream required not check
			if (_route.HasVideo && !_route.VideoStreamRequired)
			{
				CheckLocalVideo();
			}
		}

		/// <summary>
		/// Downloads, synchronizes and get the route. 
		/// </summary>
		/// <param name="downloadFinished">The download finished.</param>
		/// <param name="syncFinished">The synchronize finished.</param>
		/// <returns>
		/// Null if route is not exists locally. 
		/// Null if route has to synchronize.
		/// Instance of route.
		/// </returns>
		private dravivioRoute UpdateRoute(dravivioRouteManager.dravivioRouteManagerAction downloadFinished, dravivioSynchronizableFinishAction syncFinished)
		{
			// Null means the route is not cached locally, so it is downloaded and the caller gets
			// the result in downloadFinished.
			dravivioRoute cachedRoute = _routeManager.GetDownloadedRouteByID(_route.ID);
			if (cachedRoute == null)
			{
				// Subscribe before starting the download so a quick completion is not missed; each
				// handler unsubscribes itself.
				_routeManager.RouteDownloadFinished += downloadFinished;
				_routeManager.BeginDownloadRoute(_route.ID);
				return null;
			}

			if (cachedRoute.ShouldBySynchronized)
			{
				cachedRoute.SynchronizationFinished += syncFinished;
				// If synchronization does not start, the handler is removed and the cached copy is
				// used as it is.
				if (!cachedRoute.Synchronize())
				{
					cachedRoute.SynchronizationFinished -= syncFinished;
				}
				else
				{
					// Synchronization is running, so the result arrives through syncFinished.
					return null;
				}
			}

			return cachedRoute;
		}

		/// <summary>
		/// Displays the records.
		/// </summary>
		/// <param name="route">The route.</param>
		private void DisplayRecords(dravivioRoute route)
		{
			// Take copes with lists shorter than the count, so 3 records with a count of 10 gives
			// 3 rows.
			RouteRecords = route.RecordsList.Take(_recordCount).ToArray();
			RouteRecord = route.OverallRecordTime;
			UserRecord = route.UserRecordTime;

			ContentLoaded = true;
		}

		/// <summary>
		/// Adds to favourites.
		/// </summary>
		public async void AddToFavourites()
		{
			await FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add);
		}

		/// <summary>
		/// Removes from favourites.
		/// </summary>
		public async void RemoveFromFavourites()
		{
			await FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove);
		}
		/// <summary>
		/// Favourites the operation.
		/// </summary>
		/// <param name="type">The type of operation.</param>
		private async Task FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType type)
		{
			bool success = await _routeManager.FavouriteOperation(type, Route);
			if (success)
			{
				NotifyOfPropertyChange(() => Route);
				// Other route lists are told to refresh so they pick up the new favourite state.
				_messenger.PublishOnUIThread(new RefreshRoutesMessage());
			}
		}

		/// <summary>
		/// Views the more.
		/// </summary>
		public void ViewMore()
		{
			OpenUriHelper.Open(OpenUriHelper.GenerateUrlForRouteDetail(LoggedUser.UserName, Route.ID));
		}

		/// <summary>
		/// Loads the records download finished.
		/// </summary>
		/// <param name="manager">The manager.</param>
		private void LoadRecords_DownloadFinished(dravivioRouteManager manager)
		{
			// Another route's download ended, and this route's could not start while it ran; it
			// starts now and this handler waits for it.
			if (manager.GetDownloadedRouteByID(_route.ID) == null && manager.DownloadedRoute != null && manager.DownloadedRoute.Id != _route.ID)
			{
				manager.BeginDownloadRoute(_route.ID);
				return;
			}
			// Unsubscribe first because the manager event fires for every download, not only for
			// this route.
			manager.RouteDownloadFinished -= LoadRecords_DownloadFinished;
			dravivioRoute cachedRoute = manager.GetDownloadedRouteByID(_route.ID);
			if (cachedRoute != null)
			{
				DisplayRecords(cachedRoute);
			}
			else
			{
				string routeName = _route.Name;
				_messenger.PublishOnUIThread(NotificationMessage.Error(String.Format(Resources.txtRouteSyncFailedFmt, routeName), this, false));
			}
		}

		/// <summary>
		/// Loads the records synchronize finished.
		/// </summary>
		/// <param name="syncObject">The synchronize object.</param>
		/// <param name="success">if set to <c>true</c> [success].</param>
		private void LoadRecords_SyncFinished(dravivioISynchronizable syncObject, bool success)
		{
			// This handler is only registered on a dravivioRoute, so the cast is expected to succeed.
			dravivioRoute route = syncObject as dravivioRoute;
			route.SynchronizationFinished -= LoadRecords_SyncFinished;

			if (success)
			{
				DisplayRecords(route);
			}
			else
			{
				// The name is looked up defensively because OverView may be null.
				string routeName = route != null && route.OverView != null ? route.OverView.Name : String.Empty;
				_messenger.PublishOnUIThread(NotificationMessage.Error(String.Format(Resources.txtRouteSyncFailedFmt, routeName), this, false));
			}
		}

		/// <summary>
		/// Loads the records.
		/// </summary>
		private void LoadRecords()
		{
			dravivioRoute route = UpdateRoute(LoadRecords_DownloadFinished, LoadRecords_SyncFinished);

			if (route != null)
			{
				DisplayRecords(route);
			}
		}

		/// <summary>
		/// Shows the pretraining.
		/// </summary>
		private void ShowPretraining()
		{
			// Called from the download and sync ends too, off the UI thread, where WPF refuses the view.
			Execute.OnUIThread(() =>
			{
				_messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(_route)));
				_messenger.PublishOnUIThread(new CloseDetailMessage());
			});
		}

		/// <summary>
		/// Starts the download finished.
		/// </summary>
		/// <param name="manager">The manager.</param>
		private void Start_DownloadFinished(dravivioRouteManager manager)
		{
			// As in LoadRecords_DownloadFinished: another route's download ended first.
			if (manager.GetDownloadedRouteByID(_route.ID) == null && manager.DownloadedRoute != null && manager.DownloadedRoute.Id != _route.ID)
			{
				manager.BeginDownloadRoute(_route.ID);
				return;
			}
			manager.RouteDownloadFinished -= Start_DownloadFinished;
			// The progress overlay shown by Start is hidden in every outcome, success or failure.
			_messenger.PublishOnUIThread(MainProgressMessage.Hide);
			if (manager.GetDownloadedRouteByID(_route.ID) != null)
			{
				ShowPretraining();
			}
			else
			{
				_messenger.PublishOnUIThread(NotificationMessage.Error(Resources.errRouteDownloadFailed, this, false));
			}
		}

		/// <summary>
		/// Starts the synchronize finished.
		/// </summary>
		/// <param name="syncObject">The synchronize object.</param>
		/// <param name="success">if set to <c>true</c> [success].</param>
		private void Start_SyncFinished(dravivioISynchronizable syncObject, bool success)
		{
			(syncObject as dravivioRoute).SynchronizationFinished -= Start_SyncFinished;
			_messenger.PublishOnUIThread(MainProgressMessage.Hide);
			ShowPretraining();
		}

		/// <summary>
		/// Starts the route.
		/// </summary>
		public void Start()
		{
			// The overlay is hidden either here when the route is ready now, or in one of the
			// Start callbacks.
			_messenger.PublishOnUIThread(MainProgressMessage.Show);

			var route = UpdateRoute(Start_DownloadFinished, Start_SyncFinished);
			if (route != null)
			{
				_messenger.PublishOnUIThread(MainProgressMessage.Hide);
				ShowPretraining();
			}
		}

		/// <summary>
		/// Starts the download video.
		/// </summary>
		public void StartDownloadVideo()
		{
			// track event
			_trackerService.TrackEventFeatureHit(GetType(), "StartDownloadVideo");

			// The HD flag of the route decides which quality is requested.
			Downloader = new VideoDownloaderViewModel(_route, _route.HasVideoHd);
			Downloader.Start();

			// Prevents a second download while this one is running; CheckLocalVideo turns it back
			// on.
			CanStartDownloadVideo = false;
		}

		/// <summary>
		/// Updates the video.
		/// </summary>
		public void UpdateVideo()
		{
			// track event
			_trackerService.TrackEventFeatureHit(GetType(), "UpdateVideo");

			dravivioRouteVideo video = IoC.Get<dravivioRouteVideoManager>().GetVideoInfoForRoute(Route);
			// Cleared before branching so the update prompt disappears whichever path runs.
			VideoUpdateRequired = false;
			if (video == null)
			{
				// if there is no video start downloading
				StartDownloadVideo();
				return;
			}
			Downloader = new VideoDownloaderViewModel(video);
			Downloader.Redownload();
		}

		/// <summary>
		/// Called with the message that is being published.
		/// </summary>
		/// <param name="message">The message.</param>
		public void Handle(VideoDownloadFinishedMessage message)
		{
			// This message is broadcast for every route, so other routes' downloads are ignored.
			if (Route.ID != message.RouteID)
			{
				return;
			}
			// Rechecks first so the buttons reflect the new local state even when the download
			// failed.
			CheckLocalVideo();
			if (message.Result == DownloadResult.Failed)
			{
				NotificationError(Resources.VideoDownloadFailed);
			}
		}

		/// <summary>
		/// Checks the local video.
		/// </summary>
		private void CheckLocalVideo()
		{
			// get video info
			dravivioRouteVideo video = _videoManager.GetVideoInfoForRoute(_route);

			// if null? means there is no video
			CanStartDownloadVideo = video == null;

			// if not null and not downloaded -> start download
			bool startDownload = !CanStartDownloadVideo && !video.IsDownloaded;
			// A downloader is only created or removed when the needed state differs from the
			// current one, so a running downloader is kept.
			if (startDownload != (Downloader != null))
			{
				Downloader = startDownload ? new VideoDownloaderViewModel(video) : null;
			}
			// The update prompt is only offered when no download is pending.
			VideoUpdateRequired = Downloader == null && video != null && video.UpdateRequired;
		}
	}
}
