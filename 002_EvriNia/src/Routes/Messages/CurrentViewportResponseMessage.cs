using alroVel.Route;
using System;
using EvriNia.Routes.GoogleMapsComponent;

namespace EvriNia.Routes.Messages {
    /// <summary>
    /// Object used to transport current viewport responses bubbling downwards.
    /// </summary>
    public class CurrentViewportResponseMessage
    {
        public MapBounds Viewport { get; private set; }
        public dravivioRouteFindRequest Request { get; private set; }

        public CurrentViewportResponseMessage(MapBounds viewport, dravivioRouteFindRequest request)
        {
            Viewport = viewport;
            Request = request;
        }
    }
}
