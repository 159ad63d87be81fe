using System;
using System.Xml.Serialization;
using alroVel;

namespace alroVel.User.Bike
{
	/// <summary>
	/// Represent gear ratio
	/// </summary>
	public class dravivioGear : dravivioPropertyChangeNotificator
	{		
		/// <summary>
		/// PreConstructor
		/// </summary>
		private dravivioGear()
		{
			// for default inicialization
			_frontCount = -1;
			// Both counts start at -1 when built through the private constructor, e.g. by XML
			// deserialization, until the attributes are set.
			_rearCount = -1;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="alroVel.User.Bike.dravivioGear" /> class.
		/// </summary>
		/// <param name="frontCount">The front count.</param>
		/// <param name="rearCount">The rear count.</param>
		public dravivioGear(int frontCount, int rearCount)
		{
            // Counts must be positive; zero would make GearRatio divide by zero.
            if (frontCount <= 0)
                throw new ArgumentOutOfRangeException("frontCount");
			if (rearCount <= 0)
                throw new ArgumentOutOfRangeException("rearCount");
			_frontCount = frontCount;
			_rearCount = rearCount;

		}

		/// <summary>
		/// Gets / sets the front count.
		/// </summary>
		/// <value>
		/// The front count.
		/// </value>
		[XmlAttribute("front")]
		public int FrontCount
		{
			get
			{
				return _frontCount;
			}
			set
			{
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
				_frontCount = value;
				OnPropertyChanged("FrontCount");
				// GearRatio depends on this count, so its change is raised too; that also makes
				// dravivioGearList re-sort.
				OnPropertyChanged(PN_GEAR_RATIO);
			}
		}
		private int _frontCount;

		/// <summary>
		/// Gets/sets the rear count.
		/// </summary>
		[XmlAttribute("rear")]
		public int RearCount
		{
			get
			{
				return _rearCount;
			}
			set
			{
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
				_rearCount = value;
				OnPropertyChanged("RearCount");
				OnPropertyChanged(PN_GEAR_RATIO);
			}
		}
		private int _rearCount;


		/// <summary>
		/// Gets the gear ratio.
		/// Gear ratio is calculated as Front count / Rear count. Front count must be bigger then 0.
		/// </summary>
		[XmlIgnore]
		public float GearRatio
		{
			get
			{
				// E.g. 53-11 gives about 4.82 and 39-23 about 1.70; larger means a harder gear.
				return (float)_frontCount / (float)_rearCount;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Formats as "front-rear", e.g. "53-11".
			return string.Format("{0:0}-{1:0}", _frontCount, _rearCount);
		}

		/// <summary>
		/// Gear ratio property name
		/// </summary>
		private const string PN_GEAR_RATIO = "GearRatio";

	}
}
