/*
 * Extends the route point with three flags, each serialized as its own XML attribute next to the
 * inherited position attributes.
 */
using System.Xml.Serialization;

namespace alroVel.Route.RoutePoint
{
	public class dravivioRouteGeometryPoint : dravivioRoutePoint
	{
		private bool _key;
		private bool _altLock;
		private bool _distLock;

		[XmlAttribute("distlock")]
		public bool DistanceLocked
		{
			get
			{
				return _distLock;
			}
			set
			{
				_distLock = value;
			}
		}
		[XmlAttribute("altlock")]
		public bool AltitudeLocked
		{
			get
			{
				return _altLock;
			}
			set
			{
				_altLock = value;
			}
		}
		/// <summary>
		/// The XML attribute for KeyPoint is named "split", so serialized files carry that name
		/// rather than the property name.
		/// </summary>
		[XmlAttribute("split")]
		public bool KeyPoint
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}
	}
}
