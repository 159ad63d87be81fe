using alroVel.Route;

namespace EvriNia.Routes
{
    /// <summary>
    /// A route search from the search bar; a forced search (the map moved) or a map search looks
    /// in the map's viewport.
    /// </summary>
    public class SearchRoutesMessage
    {
        public SearchRoutesMessage(SortedBy sortedBy, dravivioRouteFindRequest request, bool forced, bool forceMapView)
        {
            SortedBy = sortedBy;
            Request = request;
            Forced = forced;
            ForceMapView = forceMapView;
        }

        public SortedBy SortedBy { get; private set; }

        public dravivioRouteFindRequest Request { get; private set; }

        public bool Forced { get; private set; }

        public bool ForceMapView { get; private set; }

        public bool UseMap => Forced || ForceMapView || Properties.Settings.Default.DefaultViewMode == DefaultViewMode.Map;
    }
}
