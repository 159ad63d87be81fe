/*
 * Runs an online race as a training profile whose clock follows the server's start time. Adding
 * the local racer syncs the remote riders and then starts either the race or a warm-up, depending
 * on whether the start has passed. On each progress tick it switches from warm-up to the race once
 * the start time is reached. About every five seconds it also pushes the local rider's distance,
 * sensor values and status through the race manager. When that task completes, it mirrors the
 * server's rider list into remote racer members, adding, refreshing and removing them. Ending
 * sends a final status unless the end is already confirmed.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

using alroVel.Training.Profile;
using alroVel.Training.Member;
using alroVel.OnlineRace;
using alroVel.Route;

namespace alroVel.Training.NetRace
{
	public class dravivioTrainingNetRace : dravivioTrainingProfile
	{
		private dravivioOnlineRace _netrace;
		private dravivioOnlineRaceManager onlineRaceNamager;
        /// <summary>
        /// While this is non-null a refresh is pending, so TrainingProgress starts no new one.
        /// </summary>
        private Task refreshTask;
		/// <summary>
		/// Set by a successful ConfirmEnd or when the server lists the local rider as Finished;
		/// once it is true, End skips the final upload.
		/// </summary>
		private bool endConfirmed;
		private DateTime lastRefresh;
		private List<dravivioTrainingProfileNetRacer> netRacers = new List<dravivioTrainingProfileNetRacer>();
		private readonly DateTime _localStartTime;

        /// <summary>
        /// Lets End stay synchronous; the result of ConfirmEnd is discarded.
        /// </summary>
        private async void ConfirmEndAsync()
		{
			await ConfirmEnd();
		}

		public override bool End()
		{
			bool result = base.End();

			if (!endConfirmed)
				ConfirmEndAsync();

			return result;
		}

		public dravivioTrainingNetRace(dravivioOnlineRaceManager manager, dravivioOnlineRace race, dravivioRoute route, TimeSpan syncTimeOffset)
			: base(route, true)
		{
			onlineRaceNamager = manager;
			_netrace = race;
			// Converts the server start to the local clock; for example, a server start of
			// 12:00:10 with an offset of 10 s gives 12:00:00.
			_localStartTime = _netrace.StartTime.Subtract(syncTimeOffset);
			// A late join starts elapsed time at the time already run; RaceTime is zero before the
			// start.
			elapsedTime = RaceTime.TotalSeconds;
			lastRefresh = DateTime.Now;
		}

        public dravivioOnlineRace NetRace { get { return _netrace; } }

        public bool EndConfirmed { get { return endConfirmed; } }

        public async Task<bool> ConfirmEnd()
        {
			// LocalMembers[0] must be a dravivioTrainingProfileNetLocalRacer or the cast throws.
			dravivioTrainingProfileNetLocalRacer local = (dravivioTrainingProfileNetLocalRacer)LocalMembers[0];

			dravivioOnlineRider netRiderChanged = local.NetRider;
            // A crossed finish sends the ride time. A training that ended without the finish sends
            // DNF with its distance. Anything else, such as ending before the start, falls back to
            // Registered.
            if (local.InFinish)
            {
				netRiderChanged.Status = dravivioOnlineRiderStatus.Finished;
				netRiderChanged.RideTime = local.FinishTime.TotalSeconds;
            }
            else if (IsFinished)
            {
				netRiderChanged.Status = dravivioOnlineRiderStatus.DNF;
				netRiderChanged.Distance = local.Distance;
			}
            else
            {
				netRiderChanged.Status = dravivioOnlineRiderStatus.Registered;
			}

            dravivioApiOperationPutOnlineRaceData opEndConfirm = new dravivioApiOperationPutOnlineRaceData(local.User, _netrace.Id, netRiderChanged);
            await opEndConfirm.Start();
			// Once it is true it stays true, so a later failed upload cannot undo an earlier
			// success.
			endConfirmed = endConfirmed || opEndConfirm.Success;

			return endConfirmed;
		}

		private void RefreshNetMembers()
		{
			// Snapshots let netRacers change inside both loops without disturbing the enumeration.
			dravivioOnlineRider[] currentNetRiders = _netrace.Riders.ToArray();
			dravivioTrainingProfileNetRacer[] currentRacers = netRacers.ToArray();

			foreach (var r in currentNetRiders)
			{
				//is local
				if (LocalMembers.FirstOrDefault(l => ((dravivioTrainingProfileNetLocalRacer)l).NetRider == r) != null)
				{
					// A server status of Finished for the local rider counts as a confirmed end.
					if (r.Status == dravivioOnlineRiderStatus.Finished)
						endConfirmed = true;

					// Any remote racer built earlier for the local rider's own server entry is
					// dropped.
					dravivioTrainingProfileNetRacer racer = currentRacers.FirstOrDefault(m => m.NetRider == r);
					if (racer != null)
					{
						netRacers.Remove(racer);
						RemoveMemeber(racer);
					}
				}
				else
				{
                    dravivioTrainingProfileNetRacer racer = currentRacers.FirstOrDefault(m => m.NetRider == r);
                    // Unknown remote riders become new members; known ones re-read their server
                    // data.
                    if (racer == null)
                    {
                        racer = new dravivioTrainingProfileNetRacer(r, this);
                        netRacers.Add(racer);
                        AddMember(racer);
                    }
                    else
                    {
                        racer.Refresh();
                    }
				}
			}

			//delete not existed
			foreach (var r in currentRacers)
			{
				// Members whose rider the server no longer lists are removed.
				if (!currentNetRiders.Contains(r.NetRider))
				{
					netRacers.Remove(r);
					RemoveMemeber(r);
				}
			}
		}

		public DateTime LocalStartTime { get { return _localStartTime; } }

		private TimeSpan RaceTime
		{ 
			get
			{
				// Negative before the start and clamped to zero; 30 s before the start gives zero,
				// so warm-up runs.
				TimeSpan timeSpan = DateTime.Now.Subtract(_localStartTime);
				if (timeSpan < TimeSpan.Zero)
					return TimeSpan.Zero;
				return timeSpan;
			}
		}


		//public override methods
		public override bool Start()
		{
			// The public start methods are disabled; the race starts itself through base.Start in
			// AfterLocalMemberCheck and TrainingProgress.
			return false;
		}

		public override bool StartWarmpUp()
		{
			return false;
		}

		public override bool AddMember(dravivioTrainingMember memberToAdd)
		{
			dravivioINetRaceTraininMember memberNetRace = memberToAdd as dravivioINetRaceTraininMember;
			if (memberNetRace == null)
				throw new InvalidOperationException("net race training member has to implement dravivioINetRaceTraininMember interface");
				
			// A duplicate returns false without renumbering.
			if (members.Contains(memberToAdd))
				return false;

			members.Add(memberToAdd);
			// The number is the member's 1-based join position; the setters of both net racer
			// classes ignore it.
			memberNetRace.RaceNumber = members.Count;
				
			if (memberToAdd is dravivioTrainingProfileNetLocalRacer)
			{
				// Adding the local racer triggers the first rider sync and the start-or-warm-up
				// choice.
				RefreshNetMembers();
				AfterLocalMemberCheck();
			}

			return true;
		}

		private void AfterLocalMemberCheck()
		{
			if (RaceTime > TimeSpan.Zero)
				base.Start();
			else
				base.StartWarmpUp();
		}

		protected override void TrainingProgress(double elapsedTimeDiff)
		{
			base.TrainingProgress(elapsedTimeDiff);

			if (!IsStarted && RaceTime > TimeSpan.Zero)
				base.Start();

			//refresh community riders
			if (refreshTask != null && refreshTask.IsCompleted)
			{
				// A finished refresh is applied here and restarts the five-second interval.
				refreshTask = null;
				lastRefresh = DateTime.Now;
				RefreshNetMembers();
			}

			double sec = DateTime.Now.Subtract(lastRefresh).TotalSeconds;
			// A negative gap also triggers a refresh, which covers a clock set back. A refresh 6 s
			// old sends now, while one 3 s old waits.
			if (sec < 0 || sec > 5)
			{
				if (refreshTask == null)
				{
					dravivioTrainingProfileNetLocalRacer local = (dravivioTrainingProfileNetLocalRacer)LocalMembers[0];
					dravivioOnlineRider netRiderChanged = local.NetRider;

					netRiderChanged.Distance = local.Distance;
					netRiderChanged.DeviceName = local.User.DeviceManager.Trainer.TrainerType.ToString();

					dravivioAttributeValue cadence = local.GetLastActivityValueByAttribute(dravivioAttribute.Cadence);
					// Values are truncated to int, and a missing attribute sends 0.
					netRiderChanged.Cadence = cadence != null ? (int)cadence.Value : 0;

					dravivioAttributeValue heartRate = local.GetLastActivityValueByAttribute(dravivioAttribute.HeartRate);
					netRiderChanged.HeartRate = heartRate != null ? (int)heartRate.Value : 0;

					dravivioAttributeValue power = local.GetLastActivityValueByAttribute(dravivioAttribute.Power);
					netRiderChanged.Power = power != null ? (int)power.Value : 0;

					dravivioAttributeValue speed = local.GetLastActivityValueByAttribute(dravivioAttribute.Speed);
					netRiderChanged.Speed = speed != null ? (int)speed.Value : 0;

					// A finish takes precedence over running, running over DNF, and anything else
					// reports Waiting with no ride time.
					if (local.InFinish)
					{
						netRiderChanged.Status = dravivioOnlineRiderStatus.Finished;
						netRiderChanged.RideTime = local.FinishTime.TotalSeconds;
					}
					else if (IsStarted)
					{
						netRiderChanged.Status = dravivioOnlineRiderStatus.Running;
						netRiderChanged.RideTime = ElapsedTime;
					}
					else if (IsFinished)
					{
						netRiderChanged.Status = dravivioOnlineRiderStatus.DNF;
					}
					else
					{
						netRiderChanged.Status = dravivioOnlineRiderStatus.Waiting;
						netRiderChanged.RideTime = 0;
					}

                    // Storing the task lets later ticks detect completion and apply the result.
                    refreshTask = onlineRaceNamager.RefreshRidersData(_netrace);
				}
			}
		}
	}
}
