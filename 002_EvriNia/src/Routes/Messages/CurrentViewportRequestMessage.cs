using alroVel.Route;
using System;
using EvriNia.Routes.GoogleMapsComponent;

namespace EvriNia.Routes.Messages {
    /// <summary>
    /// Object used to transport requests for current view port in google maps.
    /// Requests bubble upwards.
    /// </summary>
    public class CurrentViewportRequestMessage
    {
        public dravivioRouteFindRequest Request { get; private set; }

        public CurrentViewportRequestMessage(dravivioRouteFindRequest request)
        {
            this.Request = request;
        }
    }
}
