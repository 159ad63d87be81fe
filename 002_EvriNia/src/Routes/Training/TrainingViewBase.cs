/*
 * Base WPF view that hosts a Google Maps page in an embedded browser and keeps its markers in step
 * with a training. The local user's distance moves the route position, partners' route distance
 * moves their markers, and members who join get a marker. Map setup waits until the browser
 * reports it is initialized and the map reports it is prepared, in either order. While street view
 * is active, user position updates are throttled to a refresh interval in training seconds, and
 * event aggregator messages drive zoom, view mode and pause behaviour.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Settings;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
    public class TrainingViewBase : TrainingBase,
        IHandle<PauseTrainingMessage>,
        IHandle<ViewModeChangeMessage>,
        IHandle<StartTrainingMessage>,
        IHandle<MapZoomMessage>,
        IHandle<ChangeZoomModeMessage>,
        IHandle<StreetviewRefreshRateChangedMessage>
    {
        /// <summary>
        /// Distance step between street view availability checks along the route.
        /// </summary>
        private const int DISTANCE_CHECK = 100;

        /// <summary>
        /// True when street view is off, or when more than the refresh rate in elapsed training
        /// seconds has passed since the last street view update. Example: rate 5 and last update at
        /// 100 gives false at 104 and true at 106.
        /// </summary>
        private bool UpdatePosition => !streetViewActive || (streetViewActive && member.Training.ElapsedTime - streetviewRefreshRate > lastUpdate);

        protected readonly GoogleMaps map;
        protected readonly dravivioTrainingProfileLocalUser member;
        protected readonly IEventAggregator messenger;
        protected TrainingViewMode currentViewMode;
        protected VtBrowser browser;

        private bool browserReady = false;
        private bool googleReady = false;
        private bool streetViewActive = false;
        /// <summary>
        /// Replaced from settings in the constructor and again on
        /// StreetviewRefreshRateChangedMessage.
        /// </summary>
        private int streetviewRefreshRate = 5;
        private double lastUpdate = 0;
        private double lastDistanceCheck = 0;
        public TrainingViewBase(dravivioTrainingProfileLocalUser member) : base()
        {
            this.member = member;
            messenger = IoC.Get<IEventAggregator>();
            messenger.Subscribe(this);
            member.ValueChanged += member_ValueChanged;
            member.ProfileTraining.MemberAdded += ProfileTraining_MemberAdded;

            foreach (dravivioITrainingMember m in member.ProfileTraining.Members)
            {
                // The local user is handled by member_ValueChanged, so it is kept out of the
                // partner handler.
                if (m != member)
                    m.ValueChanged += m_ValueChanged;
            }

            map = new GoogleMaps();
            map.OnInvokeScript += map_OnInvokeScript;
            map.SourceChanged += map_SourceChanged;
            map.OnUserMarkerInitialized += map_OnUserMarkerInitialized;
            map.OnEvaluateZoomScript += map_OnEvaluateZoomScript;
            map.OnGoogleMapsPrepared += Map_OnGoogleMapsPrepared;
            map.OnViewModeChanged += Map_OnViewModeChanged;

            SetStreetviewRefreshRate();

            browser = new VtBrowser();
            browser.SizeChanged += browser_SizeChanged;
            browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;
            // Exposes the map object to page script under the name geApp, so the page can call
            // back into it and raise its events.
            browser.RegisterJsObject("geApp", map, true);
            Unloaded += TrainingViewBase_Unloaded;
        }

        private void Map_OnViewModeChanged(bool set)
        {
            streetViewActive = set;
        }

        public void InitBrowser()
        {
            // Starts map initialization; OnGoogleMapsPrepared later sets googleReady.
            map.InitializeGoogleMaps();
        }

        private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The browser can also report that it is no longer initialized, which clears the flag.
            browserReady = (bool)e.NewValue;

            // Both flags must be true before SetMap runs, so whichever of the two events arrives
            // second triggers it.
            if (browserReady && googleReady)
            {
                SetMap();
            }
        }

        private void Map_OnGoogleMapsPrepared(object sender, EventArgs e)
        {
            googleReady = true;
            if (browserReady && googleReady)
            {
                SetMap();
            }
        }

        private void SetMap()
        {
            // Every member except the local user is passed to the map as a partner; the cast
            // assumes all members are profile members.
            dravivioITrainingProfileMember[] array = member.ProfileTraining.Members.Cast<dravivioITrainingProfileMember>().Where(m => m != member).ToArray();
            map.InitVirtualpartners(array);
            map.SetMapType();
            map.SetRoute(member.ProfileTraining.Route);
            map.DisableUI();
        }

        private void SetStreetviewRefreshRate()
        {
            streetviewRefreshRate = Properties.RideSettings.Default.StreetviewRefreshRate;
        }

        /// <summary>
        /// Detaches every handler attached in the constructor and disposes the browser, leaving the
        /// browser field null.
        /// </summary>
        private void TrainingViewBase_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (dravivioITrainingMember m in member.ProfileTraining.Members)
            {
                if (m != member)
                    m.ValueChanged -= m_ValueChanged;
            }
            map.OnInvokeScript -= map_OnInvokeScript;
            map.SourceChanged -= map_SourceChanged;
            map.OnUserMarkerInitialized -= map_OnUserMarkerInitialized;
            map.OnEvaluateZoomScript -= map_OnEvaluateZoomScript;
            map.OnGoogleMapsPrepared -= Map_OnGoogleMapsPrepared;
            map.OnViewModeChanged -= Map_OnViewModeChanged;
            Unloaded -= TrainingViewBase_Unloaded;
            member.ValueChanged -= member_ValueChanged;
            member.ProfileTraining.MemberAdded -= ProfileTraining_MemberAdded;
            browser.IsBrowserInitializedChanged -= Browser_IsBrowserInitializedChanged;
            browser.SizeChanged -= browser_SizeChanged;
            browser.Dispose();
            browser = null;
        }

        private void browser_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            map.Resize();
        }

        // When a new partner joins
        protected void ProfileTraining_MemberAdded(dravivioTrainingMember member)
        {
            member.ValueChanged += m_ValueChanged;
            // Markers are keyed by race number, the same key SetPartnerPosition uses.
            map.AddPartner((member as dravivioITrainingProfileMember).RaceNumber);
        }

        // When partners value changes
        protected void m_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
        {
            switch (val.Attribute)
            {
                case dravivioAttribute.RouteDest:
                    // Only route distance moves a partner marker; other attributes are ignored.
                    map.SetPartnerPosition((member as dravivioITrainingProfileMember).RaceNumber, val.Value);
                    break;
            }
        }

        // When user value changes
        protected void member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
        {
            switch (val.Attribute)
            {
                case dravivioAttribute.Dest:
                    if (UpdatePosition)
                    {
                        // The position comes from the member's Distance property, not from the
                        // attribute value.
                        double currentDistance = (member as dravivioITrainingProfileMember).Distance;
                        map.SetRoutePosition(currentDistance);

                        // Street view is checked after moving more than DISTANCE_CHECK past the
                        // last check, or when distance has gone back, as after a restart. Example:
                        // with the last check at 250, a distance of 351 checks and 340 does not.
                        if (currentDistance - lastDistanceCheck > DISTANCE_CHECK || lastDistanceCheck > currentDistance)
                        {
                            map.CheckStreetview(currentDistance);
                            lastDistanceCheck = currentDistance;
                        }
                        // The throttle time is only recorded while street view is on, so updates
                        // are immediate when it is off.
                        if (streetViewActive)
                            lastUpdate = this.member.Training.ElapsedTime;
                    }
                    break;
            }
        }

        /// <summary>
        /// Default hooks do nothing; subclasses override them to react to map scripts, source
        /// changes and view mode changes.
        /// </summary>
        protected virtual Task<int> map_OnEvaluateZoomScript(string scriptName) { return Task.FromResult(0); }
        protected virtual void map_OnInvokeScript(string scriptName, object[] arguments = null) { }
        protected virtual void map_SourceChanged(string url) { }
        protected virtual void UpdateViewMode() { }

        private void map_OnUserMarkerInitialized(object sender, EventArgs e)
        {
            // Unless the member allows skipping to a distance, the user marker cannot be dragged.
            if (!member.IsSkipToDistanceAllowed())
            {
                map.DisableDrag();
            }
        }

        public void ChangeViewMode()
        {
            // Any mode other than Map switches to Map.
            currentViewMode = currentViewMode == TrainingViewMode.Map ? TrainingViewMode.Video : TrainingViewMode.Map;
            UpdateViewMode();
        }

        public void Handle(PauseTrainingMessage message)
        {
            map.ZoomToRoute();
        }

        public void Handle(ViewModeChangeMessage message)
        {
            currentViewMode = message.Mode;
            UpdateViewMode();
        }

        public void Handle(StartTrainingMessage message)
        {
            // A warm-up start leaves the map view as it is.
            if (message.WarmUp)
            {
                return;
            }

            map.SetZoom(Properties.RideSettings.Default.MapDefaultZoom, false);
            // Centers on the route's overview point at the default zoom from settings.
            map.CenterToPoint(member.ProfileTraining.Route.OverView.Latitude, member.ProfileTraining.Route.OverView.Longitude);
        }
        public void Handle(MapZoomMessage message)
        {
            if (message.Zoom == ZoomType.zoomin)
                map.ZoomIn();
            else
                map.ZoomOut();
        }
        public void Handle(ChangeZoomModeMessage message)
        {
            // PartnerIndex carries the race number from a panel click, or 0 for the user.
            map.ZoomUserPartner(message.ZoomMode, message.PartnerIndex);
        }

        public void Handle(StreetviewRefreshRateChangedMessage message)
        {
            SetStreetviewRefreshRate();
        }
    }
}
