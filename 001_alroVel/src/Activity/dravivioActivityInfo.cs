/*
 * Summary record of an activity: id, name, type, start time, duration, distance and headline
 * statistics. It is filled either from the API through the factory or from a full
 * dravivioActivity. A negative Id marks a record created locally and not yet known to the server.
 * Update copies fields from a downloaded summary; UpdateFromActivity copies from the activity and
 * then fills any statistic still at zero.
 */
using System;
using System.Xml.Serialization;
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.Training;
using alroVel.User;

namespace alroVel.Activity
{
	public class dravivioActivityInfo
	{
		public dravivioActivityInfo()
		{
		}
		
		/// <summary>
		/// SetAndUpdateInfo runs first, and only then is this summary attached as the activity's
		/// Info.
		/// </summary>
		public dravivioActivityInfo(dravivioActivity activity)
		{
			activity.SetAndUpdateInfo(this);

			activity.Info = this;
		}
		
		public int Id
		{
			get;
			set;
		}

		/// <summary>
		/// Derived from Id on each read, so it is not written to XML.
		/// </summary>
		[XmlIgnore]
		public bool CreatedLocally
		{
			get { return Id < 0; }
		}

		public String ActivityName
		{
			get;
			set;
		}

		[dravivioSynchronizationMark(false)]
		public String DetailFileName
		{
			get;
			set;
		}

		public dravivioTrainingType TrainingType
		{
			get;
			set;
		}

		public DateTime StartTime
		{
			get;
			set;
		}

		public double DurationPrecise
		{
			get;
			set;
		}

		public float Distance
		{
			get;
			set;
		}

		public double StatisticTSS
		{
			get;
			set;
		}

		public double StatisticIF
		{
			get;
			set;
		}

		public double StatisticAverageHeartRate
		{
			get;
			set;
		}

		public double StatisticAveragePower
		{
			get;
			set;
		}

		public double StatisticAverageSpeed
		{
			get;
			set;
		}

		public bool IsDurationBellowMin()
		{
			return DurationPrecise < dravivioActivity.MIN_DURATION_IN_SEC;
		}

		public bool IsAboutSame(dravivioActivityInfo other)
		{
			// Matches when start times differ by at most two seconds either way: 2 s apart
			// matches, 3 s apart does not.
			return System.Math.Abs(StartTime.Subtract(other.StartTime).TotalSeconds) <= 2;
		}

		public void Update(dravivioActivityInfo downloaded)
		{
			dravivioUpdateHelper.UpdateFromObject(this, downloaded);
		}

		public void UpdateFromActivity(dravivioActivity activity)
		{
			dravivioUpdateHelper.UpdateFromObject(this, activity);
			// Set after the generic copy: the activity duration is a TimeSpan, stored here as a
			// number of seconds.
			DurationPrecise = activity.DurationPrecise.TotalSeconds;
			DetailFileName = activity.FileName;
			if (activity.Statistic != null)
			{
				// Zero counts as unset, so a statistic that already has a value is kept and the
				// activity's value is used only to fill a gap.
				if (StatisticTSS == 0)
				{
					StatisticTSS = activity.Statistic.TSS;
				}
				if (StatisticIF == 0)
				{
					StatisticIF = activity.Statistic.IF;
				}
				if (StatisticAverageHeartRate == 0)
				{
					StatisticAverageHeartRate = activity.GetAverageValue(dravivioAttribute.HeartRate);
				}
				if (StatisticAveragePower == 0)
				{
					StatisticAveragePower = activity.GetAverageValue(dravivioAttribute.Power);
				}
				if (StatisticAverageSpeed == 0)
				{
					StatisticAverageSpeed = activity.GetAverageValue(dravivioAttribute.Speed);
				}
			}
		}
	}
}
