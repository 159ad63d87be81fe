/*
 * Runs the route search screen: a search starts through the route manager either at once or, in
 * map mode, after the current map viewport comes back over the event aggregator. Results arrive
 * through the manager's FindFinished event, get sorted and replace the _routes array. Routes and
 * the published notifications then show them. The constructor attaches the event handler and runs
 * the first search, and Subscribe/Unsubscribe attach and detach both the aggregator and the event
 * handler around the view's life. The _routes and _sortedBy fields are shared by every handler.
 * UseMap is static, so all instances share it.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.User;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using EvriNia.Main;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes
{
    /// <summary>
    /// A name and id pair whose ToString returns the name, so a list control that calls ToString
    /// shows the name.
    /// </summary>
    public class dravivioPlace
    {
        public string Name { get; private set; }
        public string Id { get; private set; }

        public dravivioPlace(string name, string id)
        {
            this.Name = name;
            this.Id = id;
        }

        public override string ToString()
        {
            return this.Name;
        }

    }

    /// <summary>
    /// Empty marker message published when a search ends, whether by results, failure or cancel.
    /// </summary>
    public class SearchingStoppedMessage { }

    public class SearchingStartedMessage { }

    public class CancelSearchingMessage { }

    /// <summary>
    /// Carries a new sort order, which Handle(SortBrowseRoutesMessage) applies to the current
    /// results.
    /// </summary>
    public class SortBrowseRoutesMessage
    {
        public SortedBy SortBy { get; private set; }

        public SortBrowseRoutesMessage(SortedBy sortBy)
        {
            this.SortBy = sortBy;
        }

    }

    public class BrowseRoutesViewModel : ViewAware,
        IHandle<SearchRoutesMessage>, IHandle<CancelSearchingMessage>, IHandle<SortBrowseRoutesMessage>,
        IHandle<CurrentViewportResponseMessage>,
        IHandle<RefreshRoutesMessage>
    {
        private readonly dravivioRouteManager _routeManager;
        private readonly IEventAggregator _messenger;
        private readonly dravivioUser _loggedUser;

        /// <summary>
        /// Never null: it starts empty and is reset to an empty array when there are no results or
        /// a search is cancelled.
        /// </summary>
        private dravivioRouteOverview[] _routes;
        private SortedBy _sortedBy;

        public dravivioUser LoggedUser { get { return _loggedUser; } }

        /// <summary>
        /// A new collection is built on every read. The view only sees changes when a change for
        /// Routes is raised, not through collection events.
        /// </summary>
        public ObservableCollection<dravivioRouteOverview> Routes
        {
            get
            {
                return new ObservableCollection<dravivioRouteOverview>(_routes);
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance and overwritten by each SearchRoutesMessage.
        /// </summary>
        public static bool UseMap;

        /// <summary>
        /// True means table view and false means map view. The choice is saved to application
        /// settings on every set.
        /// </summary>
        public bool ViewMode
        {
            get { return Properties.Settings.Default.DefaultViewMode == DefaultViewMode.Table; }
            set
            {
                if (value)
                    Properties.Settings.Default.DefaultViewMode = DefaultViewMode.Table;
                else
                    Properties.Settings.Default.DefaultViewMode = DefaultViewMode.Map;

                Properties.Settings.Default.Save();

                NotifyOfPropertyChange(nameof(ViewMode));
            }
        }

        public BrowseRoutesViewModel(SearchRoutesMessage message)
        {
            _routeManager = IoC.Get<dravivioRouteManager>();
            _messenger = IoC.Get<IEventAggregator>();
            _loggedUser = IoC.Get<dravivioApplicationBackend>().LoggedUser;

            _routes = new dravivioRouteOverview[] { };
            _sortedBy = SortedBy.Name;

            // Attached before the first search starts, so the completion of that search is caught.
            _routeManager.FindFinished += routeManager_RouteFindFinished;

            Handle(message);

            // Applied after the search has started, so it switches the view to map and saves that
            // as the default.
            if (message.ForceMapView)
                ViewMode = false;
        }

        private void routeManager_RouteFindFinished(dravivioRouteManager manager)
        {
            // Completions from any other manager instance are ignored.
            if (!manager.Equals(_routeManager))
                return;

            StopSearching();

            var searchResult = manager.FindingRoutesResult;

            // Null or empty results become an empty array. Otherwise the results are sorted by the
            // current order.
            if (searchResult == null || searchResult.Length == 0)
                _routes = new dravivioRouteOverview[] { };
            else
                _routes = RouteFilter.Sort(searchResult, _sortedBy).ToArray();

            NotifyOfPropertyChange(() => Routes);

            // Fewer than 100 routes use the plain message. At 100 or more the limit message is
            // shown, so 100 results give the limit text.
            string formattedMessage = _routes.Length < 100 ? Resources.txtRoutesFoundFmt : Resources.txtRoutesFoundWithLimitFmt;
            _messenger.PublishOnUIThread(NotificationMessage.Info(string.Format(formattedMessage, _routes.Length), this, false));
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);
        }

        private void StartSearching(dravivioRouteFindRequest request)
        {
            _messenger.PublishOnUIThread(new SearchingStartedMessage());

            try
            {
                _routeManager.BeginFind(request);
            }
            catch
            {
                // Publishes the stop message before rethrowing, so listeners are not left in the
                // searching state when BeginFind fails.
                StopSearching();
                throw;
            }
        }

        private void StopSearching()
        {
            _messenger.PublishOnUIThread(new SearchingStoppedMessage());
        }

        public void Subscribe()
        {
            _messenger.Subscribe(this);
            // Attached once: the constructor attached it for the first search, and Unsubscribe
            // detached it when the view was left before it loads again.
            _routeManager.FindFinished -= routeManager_RouteFindFinished;
            _routeManager.FindFinished += routeManager_RouteFindFinished;
        }

        public void Unsubscribe()
        {
            _messenger.Unsubscribe(this);
            _routeManager.FindFinished -= routeManager_RouteFindFinished;
        }

        public void Handle(SearchRoutesMessage message)
        {
            UseMap = message.UseMap;
            _sortedBy = message.SortedBy;

            // In map mode nothing is searched yet; the request goes out with the viewport query,
            // and the search starts in Handle(CurrentViewportResponseMessage).
            if (!UseMap)
                StartSearching(message.Request);
            else
            {
                _messenger.PublishOnUIThread(new CurrentViewportRequestMessage(message.Request));
            }
        }

        public void Handle(CancelSearchingMessage message)
        {
            _routeManager.CancelFindRoutes();
            StopSearching();
            _messenger.PublishOnUIThread(NotificationMessage.Info(Resources.txtSearchingCanceled, this, false));
            // No change for Routes is raised here. The shown list changes on the next Routes
            // notification, such as a RefreshRoutesMessage.
            _routes = new dravivioRouteOverview[] { };
        }

        public void Handle(SortBrowseRoutesMessage message)
        {
            // Re-sorts only when the order differs, so sending the current order does nothing.
            if (_sortedBy != message.SortBy)
            {
                _sortedBy = message.SortBy;
                _routes = RouteFilter.Sort(_routes, _sortedBy).ToArray();
                NotifyOfPropertyChange(() => Routes);
            }
        }

        public void Handle(CurrentViewportResponseMessage message)
        {
            // Fills the request's bounding box from the viewport corners before searching.
            message.Request.NorthEastLatitude = message.Viewport.NorthEast.Latitude;
            message.Request.NorthEastLongitude = message.Viewport.NorthEast.Longitude;
            message.Request.SouthWestLatitude = message.Viewport.SouthWest.Latitude;
            message.Request.SouthWestLongitude = message.Viewport.SouthWest.Longitude;

            StartSearching(message.Request);
        }

        public void Handle(RefreshRoutesMessage message)
        {
            // Makes the view re-read Routes, which builds a fresh collection from the same array.
            NotifyOfPropertyChange(() => Routes);
        }

        public void GoBack()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new CategoriesView()));
        }

    }
}
