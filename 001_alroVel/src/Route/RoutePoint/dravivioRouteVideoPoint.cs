/*
 * Route point that adds a video timestamp, serialized as the "time" attribute next to the
 * inherited position attributes.
 */
namespace alroVel.Route.RoutePoint
{
	using System;
	using System.Xml.Serialization;

	public class dravivioRouteVideoPoint : dravivioRoutePoint
	{
		private Double _time;

		[XmlAttribute("time")]
		public Double VideoTime
		{
			get
			{
				return _time;
			}
			set
			{
				_time = value;
			}
		}
	}
}
