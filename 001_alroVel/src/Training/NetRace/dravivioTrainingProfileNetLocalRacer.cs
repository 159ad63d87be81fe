/*
 * Represents the local user in an online race. It links the user to their own server rider entry
 * and takes the race number from it. It also places the user on the route at the distance the
 * server already holds, so a rejoining rider continues from there. Activities started outside
 * warm-up are tagged with the race id.
 */
using alroVel.Activity;
using alroVel.OnlineRace;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.Route;
using System;

namespace alroVel.Training.NetRace
{
	public  class dravivioTrainingProfileNetLocalRacer : dravivioTrainingProfileLocalUser, dravivioINetRaceTraininMember
	{
		private dravivioOnlineRider rider;

		public dravivioTrainingProfileNetLocalRacer(dravivioTrainingNetRace netRace, dravivioUser user, dravivioBike bike, dravivioActivityManager activityManager)
			: base(netRace, user, bike, activityManager)
		{
			rider = netRace.NetRace.GetRiderById(user.Id);
			_raceNumber = rider.RaceNumber;

			// The server distance is used only when the route lookup succeeds; otherwise _distance
			// is left as it was.
			if (dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, rider.Distance, out _latitude, out _longitude, out _altitude))
				_distance = rider.Distance;
		}

		protected override void training_TrainingStarted(dravivioTraining training)
		{
			base.training_TrainingStarted(training);
			if (!training.WarmUpActive)
				mainActivity.NetRaceID = ((dravivioTrainingNetRace)training).NetRace.Id;

			// A warm-up activity is saved too, only without the race id.
			mainActivity.Save();
		}

		public override int RaceNumber
		{
			get
			{
				return base.RaceNumber;
			}
			// The race number is fixed by the server entry, so the numbering from AddMember is
			// ignored.
			set
			{
			}
		}

		public dravivioOnlineRider NetRider { get { return rider; } }

		protected override void TrainingChanged()
		{
			// Distance only moves forward to the server's value, capped at the route length; with
			// a route length of 20000 and a server value of 20500, the distance becomes 20000.
			if (rider.Distance > Distance)
				if (dravivioRouteMath.GetLatLonFromDest(ProfileTraining.Route, rider.Distance, out _latitude, out _longitude, out _altitude))
					_distance = Math.Min(ProfileTraining.Route.OverView.Length, rider.Distance);
			
			base.TrainingChanged();
		}
	}
}
