using System;
using System.Xml.Serialization;

namespace alroVel.Route.OldModel
{
	/// <summary>
	/// Información de Tracks obtenida de la Web
	/// </summary>
	[XmlType ("trs")]
	public class TrackNetInfo
	{
		#region Change ----------------------------------------------
		/// <summary>
		/// Raised by most setters. Rating, AvgGrade, MaxGrade, TrackCheckStatus, VideoDesktopUrl
		/// and TrackMode do not raise it.
		/// </summary>
		public event TrackNetInfoAction onChange;

		///<summary>Number of rate received by the server after rating action, in order to refesh the data</summary>
		[XmlElement ("ratc")]
		public Int32 RatingCount {
			get {
				return this.ratingCount;
			}
			set {
				this.ratingCount = value;
				Change ();
			}
		}

		/// <summary>
		/// Not serialized and raises no Change event, unlike most properties here.
		/// </summary>
		[XmlIgnore]
		public double AvgGrade {
			get {
				return this.avgGrade;
			}
			set {
				this.avgGrade = value;
			}
		}

		[XmlIgnore]
		public double MaxGrade {
			get {
				return this.maxGrade;
			}
			set {
				this.maxGrade = value;
			}
		}

		[XmlIgnore]
		public bool TrackDataDownloading {
			get {
				return this.dataDownloading;
			}
			set {
				this.dataDownloading = value;
				Change ();
			}
		}

		/// <summary>
		/// Raises onChange after most setters. The null check lets the track be used with no
		/// subscribers.
		/// </summary>
		void Change ()
		{
			if (onChange != null)
				this.onChange (this);
		}
		#endregion Change ----------------------------------------------

		#region User ----------------------------------------------
		/// <summary>
		/// Id del usuario propietario del Track
		/// </summary>
		[XmlAttribute ("UID")]
		public Int32 TrackOwnerUserID {
			get {
				return this.usrID;
			}
			set {
				this.usrID = value;
				Change ();
			}
		}

		/// <summary>
		/// Nobre del propietario del Track
		/// </summary>		
		[XmlElement ("usr")]
		public string TrackOwnerUserName {
			get {
				return this.usrName;
			}
			set {
				this.usrName = value;
				Change ();
			}
		}
		#endregion period User ----------------------------------------------

		#region Rating ----------------------------------------------

        /// <summary>
        /// Indica si el Track ha sido clasificado por el usuario
        /// </summary>
        [XmlIgnore]
        public bool IsRated {
            get {
                // A rating of 0 counts as not rated, and the setter clamps negatives to 0.
                return rating > 0;
           }
        }

		/// <summary>
		/// Clasificación del Track
		/// </summary>
		[XmlElement ("rat")]
		public float Rating {
			get {
				return this.rating;
			}
			set {
				this.rating = value;

				// Clamps to the 0 to 5 range, so IsRated is false for any negative input. No
				// Change event is raised here.
				if (this.rating < 0)
					this.rating = 0;
				if (this.rating > 5)
					this.rating = 5;
			}
		}
		#endregion Rating ----------------------------------------------

		#region Lock ----------------------------------------------

		/// <summary>
		/// Indica si el track está bloqueado
		/// </summary>
		[XmlIgnore]
		public bool Islocked {
			get {
				// Only positive lock ids count as locked, so the default Int32.MinValue reads as
				// unlocked.
				return this.LockID > 0;
			}
		}

		/// <summary>
		/// Id del bloqueo del Track
		/// </summary>
		[XmlAttribute ("lck")]
		public int LockID {
			get {
				return this.lockID;
			}
			set {
				this.lockID = value;
				Change ();
			}
		}

		#endregion Lock ----------------------------------------------

		#region Version ----------------------------------------------
		/// <summary>
		/// Versión del Track
		/// </summary>
		[XmlAttribute ("vrs")]
		public Int32 Version {
			get {
				return this.version;
			}
			set {
				this.version = value;
				Change ();
			}
		}
		#endregion Version ----------------------------------------------

		#region Size ----------------------------------------------
		/// <summary>
		/// Tamaaño en Bytes del Track
		/// </summary>
		[XmlElement ("tsz")]
		public long TrackSize {
			get {
				return this.trackSize;
			}
			set {
				this.trackSize = value;
				Change ();
			}
		}

		/// Tamaaño en Bytes del Video
		[XmlElement ("vsz")]
		public long VideoSize {
			get {
				return this.videoSize;
			}
			set {
				this.videoSize = value;
				Change ();
			}
		}
		#endregion Size ----------------------------------------------

		#region Content ----------------------------------------------

		/// <summary>
		/// Modalidad del Track - PLANO o GE
		/// </summary>
		[XmlIgnore]
		public TrackMode TrackMode {
			get {
				if ((this.content & 0x02) > 0)
					return TrackMode.GE;
				return TrackMode.PLAIN;
			}
			set {
				// Sets the GE bit first so that, for PLAIN, subtracting 0x02 always clears it
				// whatever its prior state. This only holds for non-negative codes: on the default
				// Int32.MinValue, OR sets the bit and subtraction then flips other bits. No Change
				// event is raised here.
				this.content |= 0x02;

				if (value == TrackMode.PLAIN) {
					this.content -= 0x02;
				}

			}
		}

		/// <summary>
		/// Modalidad del Track - PLANO o GE y si es un Track de Video
		/// </summary>
		[XmlAttribute ("cnt")]
		public Int32 ContentCode {
			get {
				return this.content;
			}
			set {
				this.content = value;
				Change ();
			}
		}

		[XmlAttribute ("crt")]
		public Int32 TrackCheckStatus
		{
			get
			{
				// Non-video tracks always report status 1, whatever was stored. Only video tracks
				// expose the stored value.
				if(this.VideoTrack)
					return this.checkStatus;
				return 1;
			}
			set
			{
				this.checkStatus = value;
			}
		}

		/// <summary>
		/// Indica si el Track de Video de datos cronometrados
		/// </summary>
		[XmlIgnore]
		public bool VideoTrack {
			get {
					return (this.content & 0x04) > 0;
			}
			set {
				// Set-then-subtract clears bit 0x04 when value is false; it relies on the OR
				// having set the bit, so the order must stay. Example: content 6 with false gives
				// 6 | 4 = 6, then 6 - 4 = 2.
				this.content |= 0x04;
				if (!value){
					this.content -= 0x04;
				}
				Change ();
			}
		}
		/// <summary>
		/// Indica si el Track contiene imágenes
		/// </summary>
		[XmlIgnore]
		public bool ContainsImages {
			get {
				return (this.content & 0x08) > 0;
			}
			set {
				// Same set-then-subtract pattern as VideoTrack, for the images bit 0x08.
				this.content |= 0x08;

				if (!value)
				{
					this.content -= 0x08;
				}
				Change();
			}
		}

		/// <summary>
		/// Indica si el Track contiene sonidos
		/// </summary>
		[XmlIgnore]
		public bool ContainsSounds {
			get {
				return (this.content & 0x10) > 0;
			}
			set {
				// Same set-then-subtract pattern, for the sounds bit 0x10.
				this.content |= 0x10;

				if (!value)
				{
					this.content -= 0x10;
				}
				Change();
			}
		}
		#endregion Content ----------------------------------------------

		#region Kind ----------------------------------------------
		/// <summary>
		/// Tipo de actividad del Track Running, Cycling, etc
		/// </summary>
		[XmlAttribute ("knd")]
		public Int32 KindCode {
			get {
				return this.kind;
			}
			set {
				this.kind = value;
				Change ();
			}
		}
		#endregion Kind ----------------------------------------------

        #region wappoint ----------------------------------------------

        /// <summary>
        /// Id del Track en la bd del Web Server
        /// </summary>
        [XmlAttribute ("ID")]
        public int GID
        {
            get
            {
                return this.gid;
            }
            set
            {
                this.gid = value;
                Change ();
            }
        }

        /// <summary>
        /// Longitude of the center point of the track bound
        /// </summary>
        [XmlElement ("lon")]
        public double Longitude {
            get {
                return this.lon;
            }
            set {
                this.lon = value;
                Change ();
            }
        }

        /// <summary>
        /// Latitude of the center point of the track bound
        /// </summary>
        [XmlElement ("lat")]
        public double Latitude {
            get {
                return this.lat;
            }
            set {
                this.lat = value;
                Change ();
            }
        }

        #endregion wappoint ----------------------------------------------
		/// <summary>
		/// Nombre del Track
		/// </summary>
		[XmlElement ("nm")]
		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
				Change ();
			}
		}

		/// <summary>
		/// Longitud en metros del Track
		/// </summary>
		[XmlElement ("len")]
		public float Lenght {
			get {
				return this.lenght;
			}
			set {
				this.lenght = value;
				Change ();
			}
		}

		/// <summary>
		/// Desnivel del Track
		/// </summary>
		[XmlElement ("asc")]
		public float Ascent{
			get{
				return this.ascent;
			}
			set{
				this.ascent = value;
				Change();
			}
		}
		/// <summary>
		/// Key para buscar el fichero del Track en el Web server
		/// </summary>
		[XmlElement ("key")]
		public string TrackHash {
			get {
				return this.hash;
			}
			set {
				this.hash = value;
				Change ();
			}
		}

		/// <summary>
		/// Ciudad próxima al Track
		/// </summary>
		[XmlElement ("cty")]
		public string City {
			get {
				return this.city;
			}
			set {
				this.city = value;
				Change ();
			}
		}

		/// <summary>
		/// Estado o provincia o Autonomía próxima al Track
		/// </summary>
		[XmlElement ("stt")]
		public string State {
			get {
				return this.state;
			}
			set {
				this.state = value;
				Change ();
			}
		}

		/// <summary>
		/// Id del país próxino al Track
		/// </summary>
		[XmlAttribute ("CID")]
		public Int32 CountryID {
			get {
				return this.cID;
			}
			set {
				this.cID = value;
				Change ();
			}
		}

		/// <summary>
		/// Dificultad del Track
		/// Muy facil, facil, Normal, Dificil o Muy Dificil
		/// </summary>
		[XmlIgnore]
		public TrackDifficulty Difficulity {
			get {
				// Casts without range checks. The default Int32.MinValue yields an enum value with
				// no named member unless the server sets "dif".
				return (TrackDifficulty)this.difficulty;
			}
			set {
				this.difficulty = (Int32)value;
				Change ();
			}
		}

		/// <summary>
		/// Dificultad del Track en forma numérica
		/// </summary>
		[XmlAttribute ("dif")]
		public Int32 DifficultyNumber {
			get {
				return this.difficulty;
			}
			set {
				this.difficulty = value;
				Change ();
			}
		}

		/// <summary>
		/// Indica si el Track es para Ergómetro
		/// </summary>
		[XmlElement ("erg")]
		public bool ErgoTrack {
			get {
				return this.ergotrack;
			}
			set {
				this.ergotrack = value;
				Change ();
			}
		}

		/// <summary>
		/// Url para descargar video
		/// </summary>
		[XmlElement ("url")]
		public string VideoDesktopUrl {
            get {
                return this.videoDekstopUrl;
            }
            set {
                this.videoDekstopUrl = value;
            }
        }

		#region fields ---------------------------------------------
		/// <summary>
		/// Numeric fields default to NaN or MinValue, so they can be told apart from real zeros
		/// when the server omits them.
		/// </summary>
		double lon = Double.NaN;
		double lat = Double.NaN;

		int cID = Int32.MinValue;

		int difficulty = Int32.MinValue;
		int kind = Int32.MinValue;

		float lenght = Single.NaN;
		float ascent = Single.NaN;

		int content = Int32.MinValue;
		int usrID = Int32.MinValue;

		long videoSize = Int64.MinValue;
		long trackSize = Int64.MinValue;

		int version = Int32.MinValue;
		int lockID = Int32.MinValue;


		string name;

        //// Server's universal id
        int gid = Int32.MinValue;

		string state;

		string city;
		string hash;
		bool ergotrack;
		float rating;
		string usrName;

		int ratingCount;
		int checkStatus;

		string videoDekstopUrl;

		bool dataDownloading;
		double maxGrade;
		double avgGrade;
		#endregion
	}
}
