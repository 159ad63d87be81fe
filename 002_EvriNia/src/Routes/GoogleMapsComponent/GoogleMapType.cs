/*
 * Map and Satellite each carry a VTRepresentation attribute that points at a Resources key.
 */
using EvriNia.ComponentModel;

namespace EvriNia.Routes.GoogleMapsComponent
{
    public enum GoogleMapType
    {
        [VTRepresentation(typeof(Resources), "GoogleMapType_Map")]
        Map, 
        [VTRepresentation(typeof(Resources), "GoogleMapType_Satellite")]
        Satellite
    }
}
