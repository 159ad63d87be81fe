/*
 * Central route manager for one user. It owns the overview cache, the per-category route lists
 * built on that cache, and the list of downloaded routes, and it loads all of them from storage
 * containers in its constructor. Favourites, ratings, searches, downloads and split results all go
 * through API operations. Searches and downloads come in both an awaitable form and a
 * Begin/onFinish form; the Begin form keeps one pending operation in a field and raises an event
 * when it completes.
 */
namespace alroVel.Route
{
	using alroVel;
	using alroVel.Synchronization;
	using alroVel.Category;
	using alroVel.User;
	using log4net;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;

	/// <summary>
	/// Core manager for routes operations. Contains categories, routes and coordinates global search and download operations. 
	/// </summary>
	public abstract class dravivioRouteManager : dravivioSynchronizationContainer
	{
		#region Logger

		private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		#endregion

		#region Constants

		public const Int32 ROUTE_SEARCH_MAX_COUNT = 100;

		#endregion

		#region Delegates

		public delegate void dravivioRouteManagerAction(dravivioRouteManager manager);

		#endregion

		#region Privates

		protected alroVel.User.dravivioUser user;

		protected dravivioCategoryRoutesList categoryRoutesList;
		protected dravivioRouteOverviewCache routeOverviewCache;

		protected dravivioSimpleStorageManager<dravivioCategoryRoutesList> categoriesContainer;
		protected dravivioSimpleStorageManager<dravivioRouteOverviewCache> routeOverviewContainer;
		protected dravivioStorageManager<dravivioRoute> routeDetailContainer;

		/// <summary>
		/// Children synchronized through this container; the constructor fills it with only the
		/// category routes list.
		/// </summary>
		private dravivioISynchronizable[] subSyncObjects;

		#endregion

		#region Constructors

		/// <summary>
		/// Order matters here. The cache must exist before the category list that takes it.
		/// SetupContainers must assign all three containers before any load call, and overviews are
		/// loaded before categories. downloadedList is created by its field initializer before this
		/// body runs, so it can receive the persisted routes.
		/// </summary>
		public dravivioRouteManager(alroVel.User.dravivioUser user) : base()
		{
			this.user = user;

			routeOverviewCache = new dravivioRouteOverviewCache();
			categoryRoutesList = new dravivioCategoryRoutesList(user, routeOverviewCache);

			subSyncObjects = new dravivioISynchronizable[]
			{
				this.categoryRoutesList
			};

		SetupContainers();

		routeOverviewContainer.LoadFromStorage();
		categoriesContainer.LoadFromStorage();
		(routeOverviewContainer as dravivioRouteOverviewCacheFileStorageManager)?.ReleaseLoadedObject();
		routeDetailContainer.LoadPersistantStorage(downloadedList);

		// Each route restored from persistent storage is given this manager's user as its Owner.
		foreach (dravivioRoute r in downloadedList)
			r.Owner = user;
		}

		#endregion

		#region Synchronization

		/// <summary>
		/// Empty by default; without an override the containers stay null and the first
		/// LoadFromStorage call in the constructor throws NullReferenceException.
		/// </summary>
		protected virtual void SetupContainers()
		{}

		public override dravivioISynchronizable[] SubSyncObjects { get { return this.subSyncObjects; } }

		#endregion

		#region View Values

		/// <summary>
		/// Projects each category-routes entry to its category and sorts by Order, building a new
		/// array on every read.
		/// </summary>
		public dravivioCategory[] Categories { get { return this.categoryRoutesList.Select((crl) => crl.Category).OrderBy(c => c.Order).ToArray(); } }

		public dravivioRoute[] DownloadedRoutes { get { return this.downloadedList.ToArray(); } }

		#endregion


		#region Normal Operations


		/// <summary>
		/// Find all route overviews with the given category id.
		/// </summary>
		/// <param name="id">The searched category id.</param>
		/// <returns>A list of routes with the given category.</returns>
		public dravivioSynchronizableCollection<dravivioRouteOverview> GetRouteOverviewsByCategoryId(Int32 id)
		{
			// Yields null, with a logged warning, when no category has this id; the
			// null-conditional also gives null if the found entry's Routes is null.
			dravivioRouteOverviewList l = categoryRoutesList.GetByCategoryId(id)?.Routes;

			if (l == null)
				log.Warn("Category id " + id + " not found.");

			return l;
		}

		/// <summary>
		/// Favourites are the category with id 3; the value is null when that category is not
		/// loaded.
		/// </summary>
		[VisibleForTestOnly]
		public dravivioSynchronizableCollection<dravivioRouteOverview> FavouriteRoutes { get { return GetRouteOverviewsByCategoryId(3); } }

		/// <summary>
		/// The popular routes are the category with id 1.
		/// </summary>
		public dravivioSynchronizableCollection<dravivioRouteOverview> PopularRoutes { get { return GetRouteOverviewsByCategoryId(1); } }

		/// <summary>
		/// If the overview already has the requested state, only the local favourites list is
		/// brought into line and no request is sent. Otherwise the server call runs, and the flag
		/// and list change only when the call succeeds and returns true. Example: Add on a route
		/// whose IsFavourite is false sends the request, then sets IsFavourite and inserts the
		/// route into category 3.
		/// </summary>
		public async Task<bool> FavouriteOperation(dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType type, dravivioRouteOverview route)
		{
			dravivioSynchronizableCollection<dravivioRouteOverview> c = this.FavouriteRoutes;
			dravivioRouteOverview cacheOverview = this.routeOverviewCache[route.ID];


			// A mismatch is only logged; the operation goes on with the instance passed in.
			if (cacheOverview != null && cacheOverview != route)
				log.Error("FavouriteRouteOperation: cached route overview not same as param.");

			switch (type)
			{
				case dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add:
					if (route.IsFavourite)
					{
						FavouriteAdd(route);
						return true;
					}
					break;
				case dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove:
					if (!route.IsFavourite)
					{
						FavouriteRemove(route);
						return true;
					}
					break;
				default:
					// Any enum value other than Add or Remove throws before a request is made.
					throw new InvalidEnumArgumentException();
			}
			dravivioApiOpeationFavouriteRoute opFavourite = new dravivioApiOpeationFavouriteRoute(user, route.ID, type);


			await opFavourite.Start();

			bool result = opFavourite.Result;

			// A transport failure and a server answer of false both return false, leaving
			// IsFavourite and the list unchanged.
			if (!opFavourite.Success || !result)
				return false;


			switch (type)
			{
				case dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Add:
					route.IsFavourite = true;
					FavouriteAdd(route);
					break;
				case dravivioApiOpeationFavouriteRoute.dravivioApiOpeationFavouriteRouteType.Remove:
					route.IsFavourite = false;
					FavouriteRemove(route);
					break;
				default:
					throw new InvalidEnumArgumentException();
			}

			return true;
		}

		/// <summary>
		/// Called internally during adding a route to favourite list.
		/// </summary>
		/// <param name="route">The route.</param>
		private void FavouriteAdd(dravivioRouteOverview route)
		{
			// Does nothing when the favourites category is missing or already holds this ID, so
			// repeated adds never duplicate; it saves only after a real insertion.
			dravivioSynchronizableCollection<dravivioRouteOverview> favourites = this.FavouriteRoutes;

			if (favourites == null)
				return;

			if (favourites.GetById(route.ID) == null)
			{
				favourites.Add(route);
				favourites.SaveWithoutSynchronization();
			}
		}
		/// <summary>
		/// Called internally during removing a route from favourite list.
		/// </summary>
		/// <param name="route">The route.</param>
		private void FavouriteRemove(dravivioRouteOverview route)
		{
			dravivioSynchronizableCollection<dravivioRouteOverview> favourites = this.FavouriteRoutes;

			if (favourites == null)
				return;

			// Swaps in the list's own instance with the same ID, since the passed object may be a
			// different instance and Remove needs the stored one.
			route = favourites.GetById(route.ID);

			if (route != null)
			{
				favourites.Remove(route);
				favourites.SaveWithoutSynchronization();
			}
		}

		/// <summary>
		/// Sends the rating and the comment together in one rate operation and returns its Result
		/// unchanged.
		/// </summary>
		public async Task<bool> AddComment(int routeId, int rating, string comment)
		{
			dravivioApiOperationRateRoute apiOperation = new dravivioApiOperationRateRoute(this.user, routeId, rating, comment);

			await apiOperation.Start();

			return apiOperation.Result;
		}

		#endregion

		#region Find Operation

		public dravivioRoute GetDownloadedRouteByID(int id)
		{
			// Matches on the route's Id and returns null when no downloaded route has it.
			return downloadedList.FirstOrDefault((dravivioRoute obj) => obj.Id == id);
		}

		public event dravivioRouteManagerAction FindFinished
		{
			add { _FindFinished += value; }
			remove { _FindFinished -= value; }
		}
		private dravivioWeakEvent<dravivioRouteManagerAction> _FindFinished;

		/// <summary>
		/// Alias that forwards subscriptions to FindFinished, so both names reach the same
		/// handlers.
		/// </summary>
		public event dravivioRouteManagerAction RouteFindFinished
		{
			add { FindFinished += value; }
			remove { FindFinished -= value; }
		}

		public bool BeginFindRoutes(dravivioRouteManagerFindRequest request)
		{
			return BeginFind(request);
		}

		private dravivioRouteOverview[] findResult;
		private dravivioApiOperationRouteFind opFind;
		/// <summary>
		/// Returns false without starting anything while a search is pending. findResult is reset
		/// to null, so FindingRoutesResult stays null until the handler fills it.
		/// </summary>
		public bool BeginFind(dravivioRouteFindRequest request)
		{
			if (opFind != null)
				return false;

			opFind = new dravivioApiOperationRouteFind(user, request);

			opFind.onFinish += opFind_onFinish;
			findResult = null;

			opFind.Start();

			return true;
		}

		public async Task<dravivioRouteOverview[]> DownloadRouteOverviews(params int[] ids)
		{
			dravivioApiOperationRouteEnum opGet = new dravivioApiOperationRouteEnum(this.user, ids);

			await opGet.Start();

			return opGet.Result;
		}

		/// <summary>
		/// Looks in the overview cache first, then in the overviews of downloaded routes, and
		/// returns null when neither has the ID.
		/// </summary>
		public dravivioRouteOverview GetRouteOverviewById(int id)
		{
			dravivioRouteOverview cacheRoute = this.routeOverviewCache[id];

			if (cacheRoute != null)
				return cacheRoute;

			dravivioRouteOverview downloadedRouteOverview = this.GetDownloadedRouteByID(id)?.OverView;

			if (downloadedRouteOverview != null)
				return downloadedRouteOverview;

			return null;

		}

		public dravivioRouteOverview[] FindingRoutesResult { get { return findResult; } }

		public bool FindingInProgress { get { return opFind != null; } }

		/// <summary>
		/// On failure the result becomes an empty array rather than null. In both branches opFind
		/// is cleared before the event fires, so a listener can start a new search from inside the
		/// handler.
		/// </summary>
		private void opFind_onFinish(alroVel.Api.dravivioApiOperation op)
		{
			if (!op.Success)
			{
				opFind = null;
				findResult = new dravivioRouteOverview[0];

				CallEvent(_FindFinished, this);
				return;
			}
			findResult = opFind.Result;
			opFind = null;

			CallEvent(_FindFinished, this);
		}

		/// <summary>
		/// Detaches and clears the operation, so its result is dropped and FindFinished is not
		/// raised for it; findResult keeps its current value.
		/// </summary>
		public void CancelFindRoutes()
		{
			if (opFind != null)
			{
				opFind.onFinish -= opFind_onFinish;
				opFind = null;
			}
		}

		#endregion

		#region Routes Download

		public event dravivioRouteManagerAction RouteDownloadFinished
		{
			add { _RouteDownloadFinished += value; }
			remove { _RouteDownloadFinished -= value; }
		}
		private dravivioWeakEvent<dravivioRouteManagerAction> _RouteDownloadFinished;


		/// <summary>
		/// Unlike BeginDownloadRoute, this does not skip routes already downloaded and does not
		/// raise RouteDownloadFinished. On a result, the route is owned by the user, added to the
		/// list, and its synchronization is started without being awaited. Returns null when the
		/// operation gives no result.
		/// </summary>
		public async Task<dravivioRoute> DownloadRoute(int routeID)
		{
			dravivioApiOperationRouteDetail opDownload = new dravivioApiOperationRouteDetail(this.user, routeID);

			await opDownload.Start();

			if (opDownload.Result != null)
			{
				opDownload.Result.Owner = this.user;
				this.downloadedList.Add(opDownload.Result);
				opDownload.Result.Synchronize();
			}

			return opDownload.Result;
		}

		private dravivioCollectionNotificator<dravivioRoute> downloadedList = new dravivioCollectionNotificator<dravivioRoute>();
		private dravivioRoute downloadedRoute;
		private dravivioApiOperationRouteDetail opDownload;

		/// <summary>
		/// Rejected while another download is pending or when a downloaded route already has this
		/// overview ID. The download completes in two stages, the detail fetch and then the route's
		/// own synchronization. Only after the second stage is the route listed and the event
		/// raised.
		/// </summary>
		public bool BeginDownloadRoute(int routeID)
		{
			if (opDownload != null)
				return false;

			if (this.downloadedList.Count(obj => obj.OverView.ID == routeID) > 0)
				return false;

			opDownload = new dravivioApiOperationRouteDetail(user, routeID);

			opDownload.onFinish += opDownload_onFinish;
			downloadedRoute = null;
			opDownload.Start();

			return true;
		}

		public dravivioRoute DownloadedRoute { get { return downloadedRoute; } }

		public bool DownloadingInProgress { get { return opDownload != null; } }

		/// <summary>
		/// On failure the event fires with DownloadedRoute still null. On success opDownload stays
		/// set, so DownloadingInProgress remains true until the route's synchronization finishes.
		/// </summary>
		private void opDownload_onFinish(alroVel.Api.dravivioApiOperation op)
		{
			if (!op.Success)
			{
				opDownload = null;

				CallEvent(_RouteDownloadFinished, this);
				return;
			}
			downloadedRoute = opDownload.Result;
			downloadedRoute.Owner = user;

			downloadedRoute.SynchronizationFinished += downloadedRoute_SynchronizationFinished;

			downloadedRoute.Synchronize();
		}

		/// <summary>
		/// The route is added to the list whether its synchronization succeeded or not; the handler
		/// detaches itself first so that it runs once.
		/// </summary>
		private void downloadedRoute_SynchronizationFinished(dravivioISynchronizable syncObject, Boolean success)
		{
			downloadedRoute.SynchronizationFinished -= downloadedRoute_SynchronizationFinished;

			downloadedList.Add(downloadedRoute);
			opDownload = null;

			CallEvent(_RouteDownloadFinished, this);
		}

		/// <summary>
		/// Detaches from whichever stage is pending; a route whose detail already arrived is then
		/// never added to downloadedList.
		/// </summary>
		public void CancelDownloadRoute()
		{
			if (opDownload == null)
				return;

			opDownload.onFinish -= opDownload_onFinish;
			if (downloadedRoute != null)
				downloadedRoute.SynchronizationFinished -= downloadedRoute_SynchronizationFinished;
			opDownload = null;
		}

		#endregion

		#region Split operation

		/// <summary>
		/// Replaces the route's Splits with the server result and saves it; a failed call or a null
		/// result leaves the route unchanged.
		/// </summary>
		public async Task DownloadRouteSplits(dravivioRoute route)
		{
			alroVel.Route.SplitResult.dravivioApiOperationRouteSplitResults op = new SplitResult.dravivioApiOperationRouteSplitResults(this.user, route.Id);

			await op.Start();

			if (!op.Success || op.Result == null)
				return;

			route.Splits = op.Result;

			route.SaveWithoutSynchronization();
		}

		#endregion

		#region Override

		/// <summary>
		/// Category lists are saved before the base save runs.
		/// </summary>
		public override void Save()
		{
			this.categoryRoutesList.SaveWithoutSynchronization();

			base.Save();
		}

		/// <summary>
		/// The last-synchronization timestamps of every category's route list are cleared only when
		/// the base accepts the forced synchronization.
		/// </summary>
		public override Boolean ForceSynchronize()
		{
			if (!base.ForceSynchronize())
				return false;

			foreach (dravivioCategoryRoutes category in this.categoryRoutesList)
				category.Routes.ClearLastSynchronizationTimestamp(false);

			return true;
		}

		#endregion
	}
}
