/*
 * Shows route search results either as a list or as pins on a Google map hosted in an embedded
 * browser, and keeps the search bar as the right bar. The map object and the browser are wired
 * both ways: page script reaches the map as "geApp", and the map asks the view to run or evaluate
 * scripts. Map searches publish a viewport request; the view keeps the latest one pending and
 * answers with the map's bounds once it can read them. Dragging the map publishes a forced search,
 * and a pin click opens that route's detail over the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using alroVel.Route;
using alroVel.Route.RoutePoint;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes
{
    /// <summary>
    /// Search results as a table or on the map (GoogleMaps in the browser); the search bar stays
    /// as right bar. Map searches ask this view for the map's viewport.
    /// </summary>
    public partial class BrowseRoutesView : UserControl, IHasRightBar, IHandle<CurrentViewportRequestMessage>
    {
        private readonly FrameworkElement _rightBar;
        private readonly BrowseRoutesViewModel _model;
        private readonly GoogleMaps _map = new GoogleMaps();
        private readonly VtBrowser _browser = new VtBrowser();
        private readonly IEventAggregator _messenger = IoC.Get<IEventAggregator>();
        /// <summary>
        /// Only the newest unanswered viewport request; cleared once it is answered.
        /// </summary>
        private CurrentViewportRequestMessage _pendingViewportRequest;

        public BrowseRoutesView(SearchRoutesMessage message, FrameworkElement filterElement)
        {
            _rightBar = filterElement;
            InitializeComponent();

            // With no arguments, a name such as "clear" becomes the script "clear();"; otherwise
            // FormatScript builds the call. It runs through the view's dispatcher.
            _map.OnInvokeScript += (name, args) => Dispatcher.Invoke(() =>
                _browser.ExecuteScriptAsync(args == null ? name + "();" : GoogleMaps.FormatScript(name, args)));
            _map.OnEvaluateScript += EvaluateViewport;
            _map.SourceChanged += url => _browser.Address = url;
            // Once the page is ready, the current results are drawn and any request that arrived
            // earlier is answered.
            _map.OnGoogleMapsPrepared += (s, e) => { ShowRoutesOnMap(); AnswerViewportRequest(); };
            _map.OnDragEnd += () => _messenger.PublishOnUIThread(new ForceSearchMessage());
            _map.OnShowRouteDetail += ShowRouteDetail;
            _browser.RegisterJsObject("geApp", _map, true);
            mapHost.Content = _browser;
            _map.InitializeGoogleMaps();

            // Subscribed before the model is made: a map search asks for the viewport from its constructor.
            _messenger.Subscribe(this);
            _model = new BrowseRoutesViewModel(message);
            this.BindModel(_model);
            _model.PropertyChanged += Model_PropertyChanged;
            // The view loads again after going back from a route's pre-training, so the browser
            // (and its loaded map) is kept while the view lives.
            Loaded += (s, e) => { _messenger.Subscribe(this); _model.Subscribe(); };
            Unloaded += (s, e) => { _messenger.Unsubscribe(this); _model.Unsubscribe(); };
            UpdateViewMode();
        }

        public FrameworkElement RightBar => _rightBar;

        private void ViewMode_Changed(object sender, RoutedEventArgs e) => UpdateViewMode();

        private void UpdateViewMode()
        {
            // UpdateViewMode can run before the constructor has assigned the model, so it does
            // nothing until then.
            if (_model == null)
                return;
            // A true ViewMode shows the list and hides the map; false does the reverse.
            routesList.Visibility = UIHelper.BoolToVisibility(_model.ViewMode);
            mapHost.Visibility = UIHelper.BoolToVisibility(!_model.ViewMode);
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // New search results replace every pin on the map.
            if (e.PropertyName == nameof(BrowseRoutesViewModel.Routes))
                ShowRoutesOnMap();
        }

        private void ShowRoutesOnMap()
        {
            _map.ClearRoutes();
            _map.AddRoutes(_model.Routes);
        }

        private void ShowRouteDetail(int routeId)
        {
            Dispatcher.Invoke(() =>
            {
                // An id with no matching route still makes the list visible, just without a detail
                // panel.
                var route = _model.Routes.FirstOrDefault(r => r.ID == routeId);
                if (route != null)
                    routesList.ShowDetail(route, new Point(ActualWidth / 2, 0));
                routesList.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// The page gives the viewport as south, west, north and east.
        /// </summary>
        private async Task<MapBounds> EvaluateViewport(string scriptName)
        {
            var response = await _browser.EvaluateScriptAsync(scriptName + "();");
            // Any result that is not a dictionary yields null, so the caller treats the viewport
            // as not yet readable.
            var values = response.Result as IDictionary<string, object>;
            if (values == null)
                return null;
            return new MapBounds(
                new dravivioRouteGeometryPoint { Latitude = System.Convert.ToDouble(values["south"]), Longitude = System.Convert.ToDouble(values["west"]) },
                new dravivioRouteGeometryPoint { Latitude = System.Convert.ToDouble(values["north"]), Longitude = System.Convert.ToDouble(values["east"]) });
        }

        public void Handle(CurrentViewportRequestMessage message)
        {
            // A newer request replaces an unanswered older one.
            _pendingViewportRequest = message;
            AnswerViewportRequest();
        }

        /// <summary>
        /// Answers a map search once the map can give its viewport.
        /// </summary>
        private async void AnswerViewportRequest()
        {
            var request = _pendingViewportRequest;
            if (request == null)
                return;
            // A null viewport leaves the request pending, so the next call, such as the one made
            // when the map is prepared, tries again.
            var viewport = await _map.GetViewport();
            // Another request may arrive during the await; it is then left to that later call to
            // answer.
            if (viewport == null || request != _pendingViewportRequest)
                return;
            _pendingViewportRequest = null;
            _messenger.PublishOnUIThread(new CurrentViewportResponseMessage(viewport, request.Request));
        }
    }
}
