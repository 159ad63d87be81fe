/*
 * Data holder for one listed route, serialized with XmlSerializer. Most properties are plain
 * get/set pairs, but a few are derived from the stored fields. Premium and Certificated read fixed
 * Certification values. HasGps tests both coordinates for NaN, HasVideo and HasVideoHd need a
 * positive size and a non-empty URL, and LengthKm scales Length. CreateVideoOverview copies one
 * video quality's fields, FillLocalVideo points the standard video at a local file, and Update
 * copies a downloaded instance's values onto this one through a helper.
 */
namespace alroVel.Route
{
	using alroVel;
	using alroVel.Synchronization;
	using System;
	using System.IO;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains an overview of a specified route.
	/// </summary>
	public class dravivioRouteOverview
	{
		#region Privates

		private Int32 _id;
		/// <summary>
		/// Starts false and carries XmlIgnore on its property, so a deserialized overview always
		/// reads false until code sets it.
		/// </summary>
		private Boolean _isLocal = false;
		private String _name;
		private string _countrycode;
		private int _ownerId;
		private string _ownerUserName;
		private float _length;
		private int _difficulty;
		private Boolean _videoStreamRequired;
		private string _videoURL;
		private string _videoCdnURL;
		private Int64 _videoSize;
		private string _videoHdURL;
		private string _videoHdCdnURL;
		private Int64 _videoHdSize;
		private string _videoScreenURL;
		private string _profileURL;
		private float _maxSlope;
		private float _avgSlope;
		private Boolean _isFavourite;
		private Int32 _upClimb;
		private Int32 _rating;
		private double _latitude;
		private double _longitude;
		private int _certification;
		private string _promoPictureUrl;

		#endregion

		#region Constructors

		public dravivioRouteOverview()
		{}

		#endregion

		#region Properties

		/// <summary>
		/// Premium and Certificated share the certification field. Setting either one true writes 4
		/// or 3, while setting it false does nothing. For example, Certificated = false on a
		/// premium route leaves it premium. Neither flag is serialized; the state persists through
		/// Certification.
		/// </summary>
		[XmlIgnore]
		public Boolean Premium
		{
			get
			{
				return _certification == 4;
			}
			set
			{
				if (value)
					_certification = 4;
			}
		}

		public string PromoPictureUrl
		{
			get
			{
				return _promoPictureUrl;
			}
			set
			{
				_promoPictureUrl = value;
			}
		}

		public Int32 Certification
		{
			get
			{
				return this._certification;
			}
			set
			{
				this._certification = value;
			}
		}

		public Double Latitude
		{
			get
			{
				return this._latitude;
			}
			set
			{
				this._latitude = value;
			}
		}

		public Double Longitude
		{
			get
			{
				return this._longitude;
			}
			set
			{
				this._longitude = value;
			}
		}

		/// <summary>
		/// Default coordinates of 0.0 count as present; only a NaN in either one marks the position
		/// as missing.
		/// </summary>
		public Boolean HasGps
		{
			get
			{
				return Double.IsNaN(this._latitude) == false && Double.IsNaN(this._longitude) == false;
			}
		}

		public Int32 Rating
		{
			get
			{
				return this._rating;
			}
			set
			{
				this._rating = value;
			}
		}

		public Int32 UpClimb
		{
			get
			{
				return this._upClimb;
			}
			set
			{
				this._upClimb = value;
			}
		}
		
		/// <summary>
		/// Setting this true overwrites a premium value of 4 with 3, so Premium and Certificated
		/// can never both read true.
		/// </summary>
		[XmlIgnore]
		public Boolean Certificated
		{
			get
			{
				return this._certification == 3;
			}
			set
			{
				if (value)
					this._certification = 3;
			}
		}
		
		public Boolean IsFavourite
		{
			get
			{
				return this._isFavourite;
			}
			set
			{
				_isFavourite = value;
			}
		}

		public float AverageSlope
		{
			get
			{
				return this._avgSlope;
			}
			set
			{
				this._avgSlope = value;
			}
		}

		public float MaxSlope
		{
			get
			{
				return this._maxSlope;
			}
			set
			{
				this._maxSlope = value;
			}
		}
		
		public Boolean VideoStreamRequired
		{
			get
			{
				return _videoStreamRequired;
			}
			set
			{
				_videoStreamRequired = value;
			}
		}
		
		public String VideoURL
		{
			get
			{
				return this._videoURL;
			}
			set
			{
				this._videoURL = value;
			}
		}

		public String VideoCdnURL
		{
			get
			{
				return this._videoCdnURL;
			}
			set
			{
				this._videoCdnURL = value;
			}
		}
		
		public Int64 VideoSize
		{
			get
			{
				return this._videoSize;
			}
			set
			{
				this._videoSize = value;
			}
		}

		public Boolean HasVideo
		{
			get
			{
				// Both parts are required: a size of 1000 with an empty URL gives false, and so
				// does a URL with size 0.
				return (this._videoSize > 0 && string.IsNullOrEmpty(this._videoURL) == false);
			}
		}

		public Int64 VideoHdSize
		{
			get
			{
				return _videoHdSize;
			}
			set
			{
				_videoHdSize = value;
			}
		}
		
		public String VideoHdURL
		{
			get
			{
				return this._videoHdURL;
			}
			set
			{
				this._videoHdURL = value;
			}
		}

		public String VideoHdCdnURL
		{
			get
			{
				return this._videoHdCdnURL;
			}
			set
			{
				this._videoHdCdnURL = value;
			}
		}
		
		public Boolean HasVideoHd
		{
			get
			{
				return (this._videoHdSize > 0 && string.IsNullOrEmpty(this._videoHdURL) == false);
			}
		}

		public String VideoScreenURL
		{
			get
			{
				return _videoScreenURL;
			}
			set
			{
				_videoScreenURL = value;
			}
		}

		public String ProfileURL
		{
			get
			{
				return this._profileURL;
			}
			set
			{
				this._profileURL = value;
			}
		}

		/// <summary>
		/// Returns exactly the ProfileURL value.
		/// </summary>
		public String ProfileTransparentURL
		{
			get
			{
				return this.ProfileURL;
			}
		}
		
		public Int32 Difficulty
		{
			get
			{
				return this._difficulty;
			}
			set
			{
				this._difficulty = value;
			}
		}

		public float Length
		{
			get
			{
				return this._length;
			}
			set
			{
				this._length = value;
			}
		}

		public float LengthKm
		{
			get
			{
				// Float division, so a Length of 1500 gives 1.5.
				return this._length / 1000;
			}
		}

		public Int32 OwnerId
		{
			get
			{
				return this._ownerId;
			}
			set
			{
				this._ownerId = value;
			}
		}

		public String OwnerUserName
		{
			get
			{
				return this._ownerUserName;
			}
			set
			{
				this._ownerUserName = value;
			}
		}

		public String CountryCode
		{
			get
			{
				return this._countrycode;
			}
			set
			{
				this._countrycode = value;
			}
		}
		
		public String Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		
		[dravivioSynchronizationMark(false)]
		public Int32 ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		
		/// <summary>
		/// Only negative IDs count as locally created; zero and positive IDs do not.
		/// </summary>
		[XmlIgnore]
		public Boolean CreatedLocally
		{
			get
			{
				return _id < 0;
			}
		}
		
		[XmlIgnore]
		public Boolean IsLocal
		{
			get
			{
				return _isLocal;
			}
			set
			{
				_isLocal = value;
			}
		}

		#endregion

		#region Functions

		public Boolean HasVideoType(Boolean isHd)
		{
			if (isHd)
				return this.HasVideoHd;

			return this.HasVideo;
		}

		/// <summary>
		/// Copies only the URL, CDN URL and size of the chosen quality and tags the copy with IsHd.
		/// </summary>
		public dravivioRouteVideoOverview CreateVideoOverview(Boolean isHd)
		{
			return new dravivioRouteVideoOverview()
			{
				VideoURL = isHd ? VideoHdURL : VideoURL,
				VideoCdnURL = isHd ? VideoHdCdnURL : VideoCdnURL,
				VideoSize = isHd ? VideoHdSize : VideoSize,
				IsHd = isHd
			};
		}

		/// <summary>
		/// Changes only the standard-quality fields. A null file clears the URL and sets the size
		/// to 0. Otherwise the URL becomes an absolute file URI built from the full path, and the
		/// size is the file length, or 0 when the file does not exist. A size of 0 makes HasVideo
		/// false.
		/// </summary>
		public void FillLocalVideo(FileInfo file)
		{
			if (file == null)
			{
				this.VideoURL = null;
				this.VideoSize = 0;

				return;
			}

			this.VideoURL = new Uri(file.FullName).AbsoluteUri;

			if (file.Exists)
				this.VideoSize = file.Length;
			else
				this.VideoSize = 0;
		}

		public override String ToString()
		{
			return Name;
		}

		public void Update(dravivioRouteOverview downloaded)
		{
			dravivioUpdateHelper.UpdateFromObject(this, downloaded);
		}

		#endregion
	}
}
