/*
 * Abstract base for route points. It holds longitude, latitude, distance and altitude as doubles
 * behind plain get/set properties. XmlSerializer writes each one as a short attribute (lon, lat,
 * dist, alt) rather than as a child element, so derived points stay single-element records.
 */
using System;
using System.Xml.Serialization;

namespace alroVel.Route.RoutePoint
{
	public abstract class dravivioRoutePoint
	{
		private Double _distance;
		private Double _altitude;
		private Double _latitue;
		private Double _longitude;

		[XmlAttribute("lon")]
		public Double Longitude
		{
			get
			{
				return _longitude;
			}
			set
			{
				_longitude = value;
			}
		}
		[XmlAttribute("lat")]
		public Double Latitude
		{
			get
			{
				return _latitue;
			}
			set
			{
				_latitue = value;
			}
		}
		[XmlAttribute("dist")]
		public Double Distance
		{
			get
			{
				return _distance;
			}
			set
			{
				_distance = value;
			}
		}
		[XmlAttribute("alt")]
		public Double Altitude
		{
			get
			{
				return _altitude;
			}
			set
			{
				_altitude = value;
			}
		}
	}
}
