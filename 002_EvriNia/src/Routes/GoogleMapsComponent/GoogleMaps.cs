/*
 * Links the application to a JavaScript map page. It is exposed to COM, so script in a hosting
 * browser control can call its public methods. Outgoing commands go out as a script function name
 * plus arguments through OnInvokeScript, and the host carries them out; FormatScript can turn such
 * a pair into call text. Most commands do nothing until GoogleMapsLoaded sets the loaded flag.
 * SetRoute stores the route that the position methods use to turn a distance along it into
 * latitude and longitude through dravivioRouteMath. Queries that return values (viewport, zoom
 * level) go through separate evaluate events that return tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Threading.Tasks;
using alroVel;
using alroVel.Route;
using alroVel.Route.RoutePoint;
using alroVel.Training.Profile;
using EvriNia.Main;
using EvriNia.Properties;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.GoogleMapsComponent
{
    /// <summary>
    /// Immutable pair of corner points; GetViewport hands one back built from the host's answer.
    /// </summary>
    public class MapBounds
    {
        public dravivioRouteGeometryPoint SouthWest { get; private set; }
        public dravivioRouteGeometryPoint NorthEast { get; private set; }

        public MapBounds(dravivioRouteGeometryPoint sw, dravivioRouteGeometryPoint ne)
        {
            SouthWest = sw;
            NorthEast = ne;
        }
    }

    /// <summary>
    /// The PermissionSet demand on the class requires full trust from callers of its members.
    /// </summary>
    [ComVisibleAttribute(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class GoogleMaps
    {
        /// <summary>
        /// Each constant is the name of a page script function passed as the first argument of
        /// OnInvokeScript. ZOOM_POINT and CENTER_TO_POINT hold the same name.
        /// </summary>
        private const string RESIZE = "callResize";
        private const string SET_ZOOM = "setZoom";

        private const string SET_PARTNER_POSITION = "setPartnerPosition";
        private const string SET_VIRTUAL_PARTNER_POSITION = "setVirtualPartnerPosition";
        private const string SET_USER_POSITION = "setUserPosition";
        private const string INIT_VIRTUAL_PARTNERS = "initVirtualPartners";
        private const string SET_TEMP_USER_POSITION = "setTempUserPosition";

        private const string ZOOM_POINT = "zoomToPoint";
        private const string ZOOM_POINT_WITH_LEVEL = "zoomToPointWithLevel";
        private const string ZOOM_ROUTE = "ZoomToFullTrack";

        private const string SET_ROUTE = "setTrack";
        private const string DISABLE_UI = "disableControls";
        private const string ADD_PARTNER = "addPartner";
        private const string SET_CUSTOM_MARKER = "setCustomMarker";
        private const string SET_CUSTOM_WIDE_MARKER = "setCustomWideMarker";
        private const string SET_SPLIT_MARKER = "setSplitMarker";
        private const string GET_VIEWPORT = "getViewport";
        private const string GET_ZOOM = "getZoomLevel";
        private const string CLEAR_MARKERS = "clearMarkers";
        private const string ZOOM_TO_ROUTES = "zoomToRoutes";
        private const string ZOOM_USER_LOCATION = "zoomUserLocation";
        private const string LAST_USER_ZOOM = "zoomToPrevious";
        private const string CENTER_TO_POINT = "zoomToPoint";
        private const string ZOOM_USER_PARTNER = "zoomUserPartner";
        private const string DISABLE_USER_DRAG = "disableUserDrag";
        private const string CLEAR_CONTROLS = "clearControls";
        private const string GET_PREDICTIONS = "getPredictions";
        private const string SET_MAP_TYPE = "setMapType";
        private const string GET_PLACE_BY_ID = "getPlaceById";
        private const string CHECK_STREETVIEW = "checkStreetview";

        /// <summary>
        /// Icon names carry their own single quotes because FormatScript writes arguments into the
        /// call text without quoting them; this way they arrive in the script as string literals.
        /// </summary>
        private const string SPLIT = "'split.png'";
        private const string ROUTE = "'pin-standard.png'";
        private const string ROUTE_CERTIFIED = "'pin-cert.png'";
        private const string ROUTE_VIDEO = "'pin-video.png'";
        private const string ROUTE_PREMIUM = "'pin-premium.png'";
        private const string START = "'pin-start.png'";
        private const string FINISH = "'pin-finish.png'";

        /// <summary>
        /// Read from settings once when the type is initialised. SetDefaultZoom passes it as a
        /// non-exact value, so it is taken as a 0..1 fraction.
        /// </summary>
        public static double DefaultZoom = RideSettings.Default.MapDefaultZoom;

        /// <summary>
        /// -double.MaxValue marks coordinates not yet set. currentDistance starts at -100 so the
        /// 2-unit check in SetRoutePosition cannot suppress the first update: for distance 0, |-100
        /// - 0| = 100.
        /// </summary>
        private double lookLatitude = -double.MaxValue;
        private double lookLongitude = -double.MaxValue;
        private double currentDistance = -100;
        private double targetLat = -double.MaxValue;
        private double targetLon = -double.MaxValue;

        private dravivioRouteOverview routeOverview;
        private dravivioRoute route;

        public bool DisableStreetViewControl { get; set; }
        public bool DisableSplitControl { get; set; }

        /// <summary>
        /// Remembered from ZoomUserPartner so that SetRoutePosition can zoom again on the same
        /// partner in its alternate calls.
        /// </summary>
        private ZoomMode zoomMode;
        private int partnerId;
        /// <summary>
        /// Flipped on every SetRoutePosition call that passes the first two checks. The user marker
        /// is therefore sent on every other such call, and the calls in between update lookLatitude
        /// and lookLongitude.
        /// </summary>
        private bool changePosition;
        public double TargetDistance;

        public delegate void UserPositionChanged(double lat, double lon);

        public event ShowRouteDetail OnShowRouteDetail;
        public event InvokeScript OnInvokeScript;
        public event EvalueateScript OnEvaluateScript;
        public event EvaluateZoomScript OnEvaluateZoomScript;
        public event LocationsFound OnLocationsFound;
        public event DragEnd OnDragEnd;
        public event ChangeSource SourceChanged;
        public event ViewModeChanged OnViewModeChanged;
        public event EventHandler OnGoogleMapsPrepared;
        public event EventHandler OnUserMarkerInitialized;
        public event EventHandler OnGoogleEarthClick;

        public delegate void ShowRouteDetail(int routeId);
        public delegate void InvokeScript(string scriptName, object[] arguments = null);
        public delegate Task<MapBounds> EvalueateScript(string scriptName);
        public delegate Task<int> EvaluateZoomScript(string scriptName);
        public delegate void LocationsFound(dravivioPlace[] locations);
        public delegate void DragEnd();
        public delegate void ViewModeChanged(bool set);
        public delegate void ChangeSource(string url);

        /// <summary>
        /// Set only by GoogleMapsLoaded and never cleared in this class.
        /// </summary>
        private bool loaded = false;

        public GoogleMaps()
        {
        }

        public void Resize()
        {
            if (loaded)
                if (OnInvokeScript != null)
                {
                    OnInvokeScript(RESIZE);
                }
        }

        public void CenterToPoint(double lat, double lon)
        {
            if (loaded)
            {
                if (OnInvokeScript != null) OnInvokeScript(ZOOM_POINT, new object[] { lat, lon });
            }
        }

        /// <summary>
        /// A non-exact zoom is clamped to 0..1 and mapped onto 10..20. For example, 0.35 becomes 10
        /// + 3.5 = 13.5, and the int cast truncates it to 13. An exact value is sent as given, also
        /// truncated. The value is computed even before load, but only sent after it.
        /// </summary>
        public void SetZoom(double zoom, bool exact = false)
        {
            if (!exact)
            {
                if (zoom < 0)
                {
                    zoom = 0;
                }

                if (zoom > 1)
                {
                    zoom = 1;
                }

                zoom = 10 + 10 * zoom;
            }

            if (loaded)
            {
                if (OnInvokeScript != null) OnInvokeScript(SET_ZOOM, new object[] { (int)zoom }) ;
            }
        }

        public void SetDefaultZoom()
        {
            SetZoom(DefaultZoom);
        }

        /// <summary>
        /// Reads the current level through GetZoom, adds one and sends it as an exact level;
        /// ZoomOut mirrors this with minus one. Before load, GetZoom returns the settings default,
        /// so the step starts from that.
        /// </summary>
        public async void ZoomIn()
        {
            int zoom = await GetZoom();
            zoom++;
            SetZoom(zoom, true);
        }

        /// <summary>
        /// Unlike most commands, this does not check loaded; it only needs a route to turn the
        /// distance into a point.
        /// </summary>
        public void CheckStreetview(double distance)
        {
            if (route == null)
            {
                return;
            }

            double newLat, newLon;
            dravivioRouteMath.GetLatLonFromDest(route, distance, out newLat, out newLon);
            if (OnInvokeScript != null) OnInvokeScript(CHECK_STREETVIEW, new object[] { newLat, newLon });
        }

        public async void ZoomOut()
        {
            int zoom = await GetZoom();
            zoom--;
            SetZoom(zoom, true);
        }

        /// <summary>
        /// Records target coordinates only while a route is set; with no route the call is ignored.
        /// </summary>
        public void UserPositionMove(double latitude, double longitude)
        {
            if (route != null)
            {
                targetLat = latitude;
                targetLon = longitude;
            }
        }
        public void SetTempPosition(double lat, double lon)
        {
            if (OnInvokeScript != null) OnInvokeScript(SET_TEMP_USER_POSITION, new object[] { lat, lon });
        }

        public void UserPositionMoveEnd(double latitude, double longitude)
        {
            if (route != null)
            {
                targetLat = latitude;
                targetLon = longitude;
            }
        }

        /// <summary>
        /// loaded is set before OnGoogleMapsPrepared is raised, so handlers can already send script
        /// commands. The event args are null.
        /// </summary>
        public void GoogleMapsLoaded()
        {
            loaded = true;

            if (OnGoogleMapsPrepared != null)
                OnGoogleMapsPrepared(this, null);
        }

        /// <summary>
        /// Needs routeOverview, which SetRoute sets together with route, and a loaded map. If the
        /// distance cannot be turned into a point, nothing is sent. The point is sent keyed by race
        /// number.
        /// </summary>
        public void SetNetRacerPosition(int raceNumber, double distance)
        {
            if (routeOverview == null || !loaded)
            {
                return;
            }

            double lat, lon;
            if (distance <= 0)
            {
                if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                {
                    return;
                }
            }
            else if (distance >= routeOverview.Length)
            {
                if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                {
                    return;
                }
            }
            else
            {
                if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                {
                    return;
                }
            }

            if (OnInvokeScript != null) OnInvokeScript(SET_PARTNER_POSITION, new object[] { raceNumber, lat, lon });
        }
        /// <summary>
        /// Same checks and conversion as SetNetRacerPosition, but the point goes to the
        /// virtual-partner script function.
        /// </summary>
        public void SetPartnerPosition(int raceNumber, double distance)
        {
            if (routeOverview == null || !loaded)
            {
                return;
            }

            double lat, lon;
            if (distance <= 0)
            {
                if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                {
                    return;
                }
            }
            else if (distance >= routeOverview.Length)
            {
                if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                {
                    return;
                }
            }
            else
            {
                if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                {
                    return;
                }
            }

            if (OnInvokeScript != null) OnInvokeScript(SET_VIRTUAL_PARTNER_POSITION, new object[] { raceNumber, lat, lon });
        }

        /// <summary>
        /// A repeated distance or a missing route returns early. Otherwise TargetDistance is stored
        /// and changePosition is flipped, and that flip is kept even when the later loaded check
        /// returns early. In the true phase the user marker is sent with points 10 units behind and
        /// ahead. At the ends the marker's own point stands in: on a 1000-long route, 500 gives 490
        /// and 510, and 0 gives 0 and 10. In the false phase only the look coordinates change.
        /// </summary>
        public void SetRoutePosition(double distance)
        {
            if (TargetDistance == distance)
            {
                return;
            }
            if (route == null)
            {
                return;
            }
            TargetDistance = distance;
            changePosition = !changePosition;
            if (changePosition)
            {
                if (routeOverview == null || !loaded)
                {
                    return;
                }

                // Moves under 2 units are dropped and currentDistance stays where it was. For
                // example, with 100 sent last, a target of 101.5 is skipped, while a target of 102
                // is sent.
                if (Math.Abs(currentDistance - TargetDistance) < 2)
                {
                    return;
                }

                currentDistance = TargetDistance;

                double lat, lon, prevLat, prevLon, nextLat, nextLon;
                if (distance <= 0)
                {
                    if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                    {
                        return;
                    }

                    dravivioRouteMath.GetLatLonFromDest(route, distance, out prevLat, out prevLon);
                    dravivioRouteMath.GetLatLonFromDest(route, distance + 10, out nextLat, out nextLon);
                }
                else if (distance >= routeOverview.Length)
                {
                    if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                    {
                        return;
                    }

                    dravivioRouteMath.GetLatLonFromDest(route, distance - 10, out prevLat, out prevLon);
                    dravivioRouteMath.GetLatLonFromDest(route, distance, out nextLat, out nextLon);
                }
                else
                {
                    if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lat, out lon))
                    {
                        return;
                    }

                    dravivioRouteMath.GetLatLonFromDest(route, distance - 10, out prevLat, out prevLon);
                    dravivioRouteMath.GetLatLonFromDest(route, distance + 10, out nextLat, out nextLon);
                }

                if (OnInvokeScript != null) OnInvokeScript(SET_USER_POSITION, new object[] { lat, lon, prevLat, prevLon, nextLat, nextLon });
            }
            else
            {
                // Out parameters write straight into the look fields, so they change even when the
                // conversion reports failure.
                if (!dravivioRouteMath.GetLatLonFromDest(route, distance, out lookLatitude, out lookLongitude))
                {
                    return;
                }

                // The zero value of ZoomMode means no follow zoom. Any other mode zooms on user
                // and partner again, using the partnerId stored by ZoomUserPartner.
                if (zoomMode != default(ZoomMode))
                {
                    if (OnInvokeScript != null) OnInvokeScript(ZOOM_USER_PARTNER, new object[] { partnerId });
                }
            }
        }

        /// <summary>
        /// One argument per member, holding its race number, in array order. Nothing is built
        /// unless a handler is attached.
        /// </summary>
        public void InitVirtualpartners(dravivioITrainingProfileMember[] members)
        {
            if (OnInvokeScript != null)
            {
                object[] args = new object[members.Length];

                for (int i = 0; i < members.Count(); i++)
                {
                    args[i] = members[i].RaceNumber;
                }
                OnInvokeScript(INIT_VIRTUAL_PARTNERS, args);
            }
            
        }

        public bool IsLoaded
        {
            get { return loaded; }
        }

        /// <summary>
        /// The route and overview are stored before the loaded check, so position methods work even
        /// if drawing has to wait. Drawing happens only after load and comes in this order: split
        /// markers, then the track, then start and finish markers.
        /// </summary>
        public void SetRoute(dravivioRoute route)
        {
            Preconditions.CheckArgumentNotNull(route, "route");

            this.route = route;
            this.routeOverview = route.OverView;
            Preconditions.CheckNotNull(routeOverview);

            if (!loaded)
            {
                return;
            }

            if (OnInvokeScript != null)
            {
            foreach (var split in route.Splits)
            {
                // Splits at or past the route length get no marker.
                if (split.Distance >= routeOverview.Length)
                {
                    continue;
                }

                double lat, lon;

                dravivioRouteMath.GetLatLonFromDest(route, split.Distance, out lat, out lon);
                OnInvokeScript(SET_SPLIT_MARKER, new object[] { lat, lon });
            }
            }

            dravivioCollectionNotificator<dravivioRouteGeometryPoint> points = route.GeometryPoints;
            // Reset so the next SetRoutePosition on the new route is not suppressed by the 2-unit
            // check.
            currentDistance = -100;


            // Geometry is flattened into latitude/longitude pairs: points (a,b),(c,d) become
            // [a,b,c,d]. The start marker uses the first pair and the finish marker the last.
            object[] args = new object[points.Count * 2];

            for (int i = 0; i < points.Count; i++)
            {
                args[i * 2] = points[i].Latitude;
                args[i * 2 + 1] = points[i].Longitude;
            }

            if (OnInvokeScript != null)
            {
                OnInvokeScript(SET_ROUTE, args);
                OnInvokeScript(SET_CUSTOM_MARKER, new object[] { args[0], args[1], START });
                OnInvokeScript(SET_CUSTOM_MARKER, new object[] { args[args.Length - 2], args[args.Length - 1], FINISH });
            }
        }

        /// <summary>
        /// Marker arguments are latitude, longitude, icon, ID and the route name as a quoted,
        /// escaped literal; for example, a name like it's arrives as 'it\'s'.
        /// </summary>
        public void AddRoute(dravivioRouteOverview route)
        {
            if (route == null)
            {
                throw new ArgumentNullException("route");
            }
            if(OnInvokeScript != null)
            {
                object[] args = new object[] { route.Latitude, route.Longitude, GetIcon(route), route.ID, String.Format("'{0}'", EscapeScriptString(route.Name)) };
                OnInvokeScript(SET_CUSTOM_MARKER, args);
            }
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. A null stays null, and String.Format then yields the empty
        /// literal ''.
        /// </summary>
        private static string EscapeScriptString(string value)
        {
            if (value == null)
            {
                return null;
            }

            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Precedence is premium, then certified, then video, then standard; a premium route that
        /// has video still gets the premium pin.
        /// </summary>
        private string GetIcon(dravivioRouteOverview route)
        {
            if (route.Premium)
                return ROUTE_PREMIUM;

            if (route.Certificated)
                return ROUTE_CERTIFIED;

            if (route.HasVideo)
                return ROUTE_VIDEO;

            return ROUTE;
        }

        public void ShowDetail(int routeId)
        {
            if (OnShowRouteDetail != null)
                OnShowRouteDetail(routeId);
        }

        public void AddRoutes(IEnumerable<dravivioRouteOverview> routes)
        {
            if (routes == null)
            {
                throw new ArgumentNullException("routes");
            }
            foreach (var route in routes)
            {
                AddRoute(route);
            }
        }
        /// <summary>
        /// Map gives 0 and Satellite gives 1. Any other setting value keeps 0.
        /// </summary>
        public void SetMapType()
        {
            if (OnInvokeScript != null)
            {
                GoogleMapType type = RideSettings.Default.GoogleMapType;
                int mapType = 0;
                switch (type)
                {
                    case GoogleMapType.Map:
                        mapType = 0;
                        break;
                    case GoogleMapType.Satellite:
                        mapType = 1;
                        break;
                }
                OnInvokeScript(SET_MAP_TYPE, new object[] { mapType });
            }
        }
        public void AddPartner(int raceNumber)
        {
            if (OnInvokeScript != null) OnInvokeScript(ADD_PARTNER, new object[] { raceNumber });
        }

        public void ClearRoutes()
        {
            if (OnInvokeScript != null) OnInvokeScript(CLEAR_MARKERS);
        }

        public void ZoomToRoutes()
        {
            if (OnInvokeScript != null) OnInvokeScript(ZOOM_TO_ROUTES);
        }
        public void UserMarkerInitialized()
        {
            if (OnUserMarkerInitialized != null)
                OnUserMarkerInitialized(this, null);
        }
        public void DisableDrag()
        {
            if (OnInvokeScript != null) OnInvokeScript(DISABLE_USER_DRAG);
        }

        public void EarthViewClick()
        {
            if (OnGoogleEarthClick != null)
                OnGoogleEarthClick(this, null);
        }
        /// <summary>
        /// Before load, asks the host to switch its page source to EvriNiaIni.VTMap; after load it
        /// does nothing.
        /// </summary>
        public void InitializeGoogleMaps()
        {
            if (!loaded)
            {
                if (SourceChanged != null) SourceChanged(EvriNiaIni.VTMap);
            }
        }
        public void DisableUI()
        {
            if (OnInvokeScript != null) OnInvokeScript(DISABLE_UI);
        }
        
        public void ZoomToRoute()
        {
            if (!loaded)
            {
                return;
            }
            if (OnInvokeScript != null) OnInvokeScript(ZOOM_ROUTE);
        }

        public void ZoomToPlace(string placeId)
        {
            if (!loaded)
            {
                return;
            }
            if (OnInvokeScript != null) OnInvokeScript(GET_PLACE_BY_ID, new object[] { String.Format("'{0}'", EscapeScriptString(placeId)) });
        }

        public void ZoomUserLocation()
        {
            if (!loaded)
            {
                return;
            }
            if (OnInvokeScript != null) OnInvokeScript(ZOOM_USER_LOCATION);
        }

        public void SetLastUserZoom()
        {
            if (!loaded)
            {
                return;
            }

            if (OnInvokeScript != null) OnInvokeScript(LAST_USER_ZOOM);
        }

        /// <summary>
        /// Before load nothing is stored. After load the mode and index are kept for
        /// SetRoutePosition, but only UserAndPartner zooms right away.
        /// </summary>
        public void ZoomUserPartner(ZoomMode zoomMode, int index)
        {
            if (!loaded)
            {
                return;
            }

            this.zoomMode = zoomMode;
            partnerId = index;
            if (OnInvokeScript != null)
            {
                if (zoomMode == ZoomMode.UserAndPartner)
                {
                    OnInvokeScript(ZOOM_USER_PARTNER, new object[] { index });
                }
            }
        }

        public void ClearControls()
        {
            if (!loaded)
            {
                return;
            }
            if (OnInvokeScript != null) OnInvokeScript(CLEAR_CONTROLS);
        }

        /// <summary>
        /// Returns null before load or without a handler. Otherwise the host's corners are copied
        /// into a new MapBounds.
        /// </summary>
        public async Task<MapBounds> GetViewport()
        {
            if (!loaded)
            {
                return null;
            }

            if (OnEvaluateScript != null)
            {
                MapBounds bounds = await OnEvaluateScript(GET_VIEWPORT);
                return new MapBounds(bounds.SouthWest, bounds.NorthEast);
            }

            return null;
        }
        /// <summary>
        /// Before load, waits 50 ms and returns the settings default truncated to int. With no
        /// handler it returns 0, so ZoomIn would then send level 1.
        /// </summary>
        public async Task<int> GetZoom()
        {
            if (!loaded)
            {
                await Task.Delay(50);
                return (int)RideSettings.Default.MapDefaultZoom;
            }
            if (OnEvaluateZoomScript != null)
            {
                int zoom = await OnEvaluateZoomScript(GET_ZOOM);
                return zoom;
            }

            
            return 0;
        }

        public void MapDragEnd()
        {
            if (OnDragEnd != null)
                OnDragEnd();
        }

        /// <summary>
        /// Ignores names shorter than 3 characters. The name is sent as a quoted, escaped literal.
        /// </summary>
        public void GetPredictions(string name)
        {
            if (!loaded)
            {
                return;
            }
            if (name.Length < 3)
            {
                return;
            }

            if (OnInvokeScript != null) OnInvokeScript(GET_PREDICTIONS, new object[] { String.Format("'{0}'", EscapeScriptString(name)) });
        }
        
        public void ViewChanged(bool displayed)
        {
            if (OnViewModeChanged != null)
                OnViewModeChanged(displayed);
        }

        /// <summary>
        /// Each suggestion is read as an object[] whose elements 0 and 1 build a dravivioPlace.
        /// Entries whose element 1 is null stay null, so the array passed on always has one slot
        /// per suggestion.
        /// </summary>
        public void AddSuggestions(object[] suggestions)
        {
            if (!loaded)
            {
                return;
            }

            if (OnLocationsFound != null)
            {
                dravivioPlace[] placeNames = new dravivioPlace[suggestions.Length];

                for (int i = 0; i < suggestions.Length; i++)
                {
                    object[] res = suggestions[i] as object[];

                    if (res[1] != null)
                        placeNames[i] = new dravivioPlace(res[0].ToString(), res[1].ToString());
                }

                OnLocationsFound(placeNames);
            }
        }

        /// <summary>
        /// Builds text like name(a,b); from the arguments. Each value goes through
        /// Convert.ToString, which uses the current culture, and any comma in it becomes a dot. So
        /// under a decimal-comma culture, 47,5 is written as 47.5 instead of splitting into two
        /// arguments. Strings are inserted unquoted, which is why callers quote them beforehand.
        /// </summary>
        public static string FormatScript(string scriptName, object[] arguments)
        {
            string args = scriptName;
            args += "(";

            for (int i = 0; i < arguments.Length; i++)
            {
                string val = Convert.ToString(arguments[i]);
                args += (val.Contains(',')) ? val.Replace(',', '.') : val;
                if (i + 1 != arguments.Length)
                {
                    args += ",";
                }
            }

            args += ");";

            return args;
        }
    }
}
