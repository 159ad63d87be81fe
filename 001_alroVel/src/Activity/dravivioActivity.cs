/*
 * Holds one recorded workout: its time series, laps, statistics, owner and lifecycle state, plus
 * JSON contract types for sensor statistics. Storage and API code fill it through the public
 * properties. FileName is mirrored into Info.DetailFileName, which file storage uses to find the
 * file on disk. Duration comes from an explicit value or, when that is zero, from the longest time
 * series. The State setter refuses a change into Recording from any other state, and the min, max
 * and average getters read from Statistic, so Statistic must be assigned before they are called.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using alroVel.Synchronization;
using alroVel.Activity.Statistic;
using alroVel.IO;
using alroVel.User;
using alroVel.Training;
using System.Runtime.Serialization;

namespace alroVel.Activity
{
	public class dravivioActivity : dravivioSynchronizationIdObject
	{
		/// <summary>
		/// Threshold for IsDurationBellowMin: a DurationPrecise of 29.9 s is below it, while
		/// exactly 30 s is not.
		/// </summary>
		public const int MIN_DURATION_IN_SEC = 30;

		private readonly dravivioCollectionNotificator<dravivioActivityTimeseries> _timeseries;
		private readonly dravivioCollectionNotificator<dravivioActivityLap> _laps;
		private string _fileName;
		private dravivioActivityState _state;
		private dravivioUser _owner;
		private dravivioActivityStatistic _statistic;
		/// <summary>
		/// Zero means no explicit duration was stored, so the DurationPrecise getter computes one
		/// from the time series instead.
		/// </summary>
		private TimeSpan _durationPrecise = TimeSpan.Zero;

		[XmlIgnore]
		public dravivioActivityPedalData PedalData { get; } = new dravivioActivityPedalData ();

		public enum dravivioActivityType {
			normal,
			warmUp,
			coolDown
		}

		/// <summary>
		/// dravivioActivity statistic class for api JSON
		/// </summary>
		[DataContract]
		public class dravivioStatistic
		{
			/// <summary>
			/// Trainer type.
			/// </summary>
			[DataMember(Name="trainer_type")]
			public int? TrainerType { get; set; }

			[DataMember(Name="sensors")]
			public List<dravivioActivityStatisticDevice> Sensors { get; set; }
		}

		[DataContract]
		public class dravivioActivityStatisticDevice
		{
			[DataMember(Name="id")]
			public String Id  { get; set; }

			[DataMember(Name="name")]
			public string DeviceName { get; set; }

			[DataMember(Name="attributes")]
			public int[] Attributes { get; set; }

			[DataMember(Name="protocol")]
			public String Protocol  { get; set; }

			[DataMember(Name="is_trainer")]
			public Boolean IsTrainer { get; set; }
			
		}

		/// <summary>
		/// Time series notifications are switched off, while laps keep their default. The fresh
		/// Info is filled from this activity before the user constructor sets owner, UserId and
		/// statistic, so at that point it reflects only the defaults.
		/// </summary>
		public dravivioActivity()
		{
			this._timeseries = new dravivioCollectionNotificator<dravivioActivityTimeseries>();
			this._timeseries.IsNotifying = false;
			this._laps = new dravivioCollectionNotificator<dravivioActivityLap>();
			SetAndUpdateInfo (new dravivioActivityInfo ());
		}

		/// <summary>
		/// Chains to the parameterless constructor and then sets the owner field directly. Any
		/// later assignment to Owner therefore throws. user must not be null.
		/// </summary>
		public dravivioActivity(dravivioUser user) : this()
		{
			this._owner = user;
			this.UserId = user.Id;
			this._statistic = new dravivioActivityStatistic (user);

		}

		public int UserId { get; set; }
		public bool IsNetRace => NetRaceID > 0;
		public string ActivityName { get; set; }

		[XmlIgnore]
		public string FileName
		{
			get { return this._fileName; }
			// Keeps Info.DetailFileName in step, because the file storage manager locates and
			// reuses the activity file by that name. When Info is null, only the local field
			// changes.
			set
			{
				this._fileName = value;
				if (this.Info != null)
					this.Info.DetailFileName = value;
			}
		}

		public dravivioActivityFTPResult FTPResult { get; set; }

		public dravivioStatistic ActivityStatistic { get; set; }

		public bool OldFormula { get; set; }

		public bool RaceRecord { get; set; }

		public dravivioActivityType ActivityType { get; set; }

		public dravivioTrainingType TrainingType { get; set; }

		public int Rating { get; set; }

		[XmlIgnore]
		public dravivioSport Sport { get; set; }

		/// <summary>
		/// Integer mirror of Sport for serialization, because Sport itself is excluded from XML.
		/// </summary>
		public int SportId
		{
			get { return (int) Sport; }
			set { Sport = (dravivioSport) value; }
		}

		public int VirtualRouteId { get; set; }
		public int IntervalId { get; set; }
		public DateTime StartTime { get; set; }

		[XmlElement(Type = typeof(dravivioTimeSpanXmlWrapper))]
		public TimeSpan DurationPrecise
		{
			get
			{
				// A stored zero counts as unset, so assigning TimeSpan.Zero restores the computed
				// value. For example, with series lasting 60 s and 75 s, the getter returns 75 s.
				if (_durationPrecise == TimeSpan.Zero) {
					return ComputeDuration ();
				}
				return _durationPrecise;
			}
			set
			{
				_durationPrecise = value;
			}
		}

		/// <summary>
		/// removes ms since it can make problems with duration
		/// </summary>
		/// <value>The duration.</value>
		[XmlIgnore]
		public TimeSpan Duration { get {return DateTimeHelper.FloorToSeconds (this.DurationPrecise);} }

		public float Distance { get; set; }
		public string DeviceType { get; set; }
		public float UserWeight { get; set; }

		public dravivioActivityState State
		{
			set
			{
				// Only a change into Recording from a different state throws. Setting Recording
				// again while already Recording passes.
				if (value == dravivioActivityState.Recording && this._state != value)
					throw new InvalidOperationException("Cannot restart running of activity. Once activity is finished, cannot be run again.");

				this._state = value;

				// Finishing or starting to record drops any pending API process id.
				if (value == dravivioActivityState.Finished || value == dravivioActivityState.Recording)
					this.ApiProcessId = null;

				this.OnPropertyChanged("State");
			}
			get { return this._state; }
		}

		public int NetRaceID { get; set; }

		/// <summary>
		/// Writes the base id field directly instead of going through the Id property.
		/// </summary>
		internal void ReplaceId(int newValue)
		{
			this._id = newValue;
		}

		public void SetVirtualRouteIdSafe(int id)
		{
			// Negative ids are clamped to zero, so -3 becomes 0.
			this.VirtualRouteId = id < 0 ? 0 : id;
		}

		public string ApiProcessId { get; set; }

		public dravivioError Error { get; set; }

		[XmlIgnore]
		public dravivioUser Owner
		{
			set
			{
				// Once an owner is set, any further assignment throws. UserId is copied from the
				// owner only when it is not already positive, so a loaded UserId is kept.
				if (this._owner != null)
					throw new InvalidOperationException("cannot rewrite Owner");

				this._owner = value;
				if (this._owner != null && this.UserId <= 0)
					this.UserId = this._owner.Id;
			}
			get { return this._owner; }
		}

		public dravivioCollectionNotificator<dravivioActivityLap> Laps { get { return this._laps; } }

		public dravivioActivityStatistic Statistic
		{
			set { this._statistic = value; }
			get { return this._statistic; }
		}

		public dravivioCollectionNotificator<dravivioActivityTimeseries> Timeseries { get { return this._timeseries; } }

		[XmlIgnore]
		public dravivioActivityInfo Info { get; set; }


		/// <summary>
		/// The info is updated from the current activity before being stored, so it is already
		/// filled when callers read it.
		/// </summary>
		public void SetAndUpdateInfo(dravivioActivityInfo info)
		{
			info.UpdateFromActivity (this);
			Info = info;
		}

		public dravivioActivityTimeseries GetTimeseries(dravivioAttribute attr)
		{
			// Returns the first series for the attribute, or null when there is none.
			return Timeseries.FirstOrDefault (x => x.Attribute == attr);
		}

		public float GetAverageValue(dravivioAttribute attribute)
		{
			return GetStatisticForAttribute(attribute).Average;
		}

		public float GetMaxValue(dravivioAttribute attribute)
		{
			return GetStatisticForAttribute(attribute).Max;
		}

		public float GetMinValue(dravivioAttribute attribute)
		{
			return GetStatisticForAttribute(attribute).Min;
		}

		/// <summary>
		/// Uses the precise duration, so milliseconds count: 29.5 s is below the minimum.
		/// </summary>
		public bool IsDurationBellowMin()
		{
			return this.DurationPrecise.TotalSeconds < MIN_DURATION_IN_SEC;
		}

		protected override void CreateSynchronizer()
		{
			// Created on the first call and reused afterwards.
			if (_synchronizer == null) {
				_synchronizer = new dravivioActivitySynchronizer (this);
			}

		}

		protected override bool ShouldSynchronizeSelf()
		{
			// Only activities in Import or Importing state synchronize themselves.
			return this.State == dravivioActivityState.Import || this.State == dravivioActivityState.Importing;
		}

		private TimeSpan ComputeDuration()
		{
			// An empty time series collection gives zero, and the DurationPrecise getter then
			// returns zero as well.
			if (_timeseries.Count == 0) {
				return TimeSpan.Zero;
			}
			return this._timeseries.Max (a => a.Duration);
		}

		private dravivioAttributeStatistic GetStatisticForAttribute(dravivioAttribute attribute)
		{
			// Needs _statistic, which is set either by the user constructor or by the Statistic
			// setter. The parameterless constructor leaves it null.
			return _statistic.AttributesStatistics.GetStatisticForAttribute (attribute);
		}
	}
}
