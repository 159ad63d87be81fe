/*
 * Represents a remote rider in an online race, built entirely from the server's rider record.
 * Refresh runs on creation and at each resync. It converts the server distance into a route
 * position, builds attribute values from the record, stores them as the last activity values and
 * raises ValueChanged for each one. A Finished status raises onFinish once. Skipping ahead and
 * race-number changes are refused.
 */
using System.Collections.Generic;
using alroVel.Route;
using alroVel.OnlineRace;
using alroVel.Training.Profile;
using alroVel.Training.Member;

namespace alroVel.Training.NetRace
{
	public class dravivioTrainingProfileNetRacer : dravivioTrainingMember, dravivioINetRaceTraininMember
	{
		private dravivioOnlineRider _rider;
		private dravivioTrainingNetRace _race;
		private double _altitude;
		private double _latitude;
		private double _longitude;
		/// <summary>
		/// A latch that makes onFinish fire once even though Refresh keeps running with a Finished
		/// status.
		/// </summary>
		private bool _finished;
		private dravivioWeakEvent<dravivioTrainingMemberAction> _onFinish;
		public event dravivioTrainingMemberAction onFinish
		{
			add { _onFinish += value; }
			remove { _onFinish -= value; }
		}

		public dravivioTrainingProfileNetRacer(dravivioOnlineRider rider, dravivioTrainingNetRace race):base(race)
		{
			_race = race;
			_rider = rider;

			Refresh();
		}

		public void Refresh()
		{
			dravivioRouteMath.GetLatLonFromDest(_race.Route, Distance, out _latitude, out _longitude, out _altitude);
			List<dravivioAttributeValue> list = new List<dravivioAttributeValue>();
			// Dest and RouteDest both carry the server distance.
			list.Add(new dravivioAttributeValue(dravivioAttribute.Dest, Distance));
			list.Add(new dravivioAttributeValue(dravivioAttribute.RouteDest, Distance));
			list.Add(new dravivioAttributeValue(dravivioAttribute.Lat, _latitude));
			list.Add(new dravivioAttributeValue(dravivioAttribute.Lon, _longitude));
			list.Add(new dravivioAttributeValue(dravivioAttribute.Top, _altitude));
			list.Add(new dravivioAttributeValue(dravivioAttribute.Speed, _rider.Speed));
			list.Add(new dravivioAttributeValue(dravivioAttribute.Power, _rider.Power));
			list.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, _rider.Cadence));
			list.Add(new dravivioAttributeValue(dravivioAttribute.HeartRate, _rider.HeartRate));

			if (_rider.Status == dravivioOnlineRiderStatus.Finished && !_finished)
			{
				_finished = true;
				// onFinish is raised before the new values are stored, so its handlers still see
				// the previous LastActivityValues.
				CallEvent(_onFinish, new object[] { this });
			}

			lastActivityValues = list.ToArray();
			foreach (var val in list)
				CallEvent(_ValueChanged, new object[] { this, val });
		}

		public dravivioOnlineRider NetRider { get { return _rider; } }
		/// <summary>
		/// Both distances read the server value; this member keeps no progress of its own.
		/// </summary>
		public double Distance { get { return _rider.Distance; } }
		public double ElapsedDistance { get { return _rider.Distance; } }
		public double Altitude { get { return _altitude; } }
		public double Longitude { get { return _longitude; } }
		public double Latitude { get { return _latitude; } }

		public int RaceNumber { get { return _rider.RaceNumber; } set { } }
		public bool SkipToDistance(double distToSkip) { return false; }
		public bool IsSkipToDistanceAllowed() { return false; }

		public override string MemberName { get { return _rider.UserName; } }
		public override string MemberAvatarUrl { get { return _rider.UserAvatarURL; } }
		public override string MemberCountryCode { get { return _rider.UserCountryCode; } }

		//ITrainingProfileMember interface
		public System.TimeSpan FinishTime
		{
			get
			{
				// Zero until the server reports Finished, then the server's ride time in seconds.
				if (_rider.Status == dravivioOnlineRiderStatus.Finished)
					return System.TimeSpan.FromSeconds(_rider.RideTime);

				return System.TimeSpan.Zero;
			}
		}
	}
}
