/*
 * XmlSerializer mapping for part of a GPX document. The gpx root holds trk tracks, each track
 * holds trkseg segments, and each segment holds trkpt points. Every point has lat and lon
 * attributes and an ele child element. Other elements in the input are not mapped.
 */
using System.Xml.Serialization;

namespace alroVel.Route.Rlv
{
	[XmlRoot("gpx")]
	public class Gpx11 {
		
		private trkType[] trkField;
		
		private string versionField;
		
		[XmlElement("trk")]
		public trkType[] trk {
			get {
				return this.trkField;
			}
			set {
				this.trkField = value;
			}
		}
		
		/// <summary>
		/// This property has no attribute mapping, so XmlSerializer reads and writes it as a child
		/// element named version.
		/// </summary>
		public string version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}
	}
	
	public class trksegType {
		
		private wptType[] trkptField;
		
		[XmlElement("trkpt")]
		public wptType[] trkpt {
			get {
				return this.trkptField;
			}
			set {
				this.trkptField = value;
			}
		}
	}
	
	public class wptType {
		
		private double eleField;
		
		private double latField;
		
		private double lonField;
		
		/// <summary>
		/// Mapped as a child element. When it is absent on read, the value stays 0.
		/// </summary>
		public double ele {
			get {
				return this.eleField;
			}
			set {
				this.eleField = value;
			}
		}
		
		[XmlAttribute]
		public double lat {
			get {
				return this.latField;
			}
			set {
				this.latField = value;
			}
		}
		
		[XmlAttribute]
		public double lon {
			get {
				return this.lonField;
			}
			set {
				this.lonField = value;
			}
		}
	}
	
	public class trkType {
		
		private trksegType[] trksegField;
		
		[XmlElement("trkseg")]
		public trksegType[] trkseg {
			get {
				return this.trksegField;
			}
			set {
				this.trksegField = value;
			}
		}
	}

}
