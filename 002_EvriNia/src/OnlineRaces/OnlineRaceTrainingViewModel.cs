using Caliburn.Micro;
using alroVel.Training.Member;
using alroVel.Training.NetRace;
using EvriNia.Routes.Training;
using EvriNia.Routes.Messages;
using alroVel.Training.Profile;
using System;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Training;
using IHandle = Caliburn.Micro.IHandle;

namespace EvriNia.OnlineRaces
{
	/// <summary>
	/// Online race view: warm-up until the race starts, cool-down after it ends, and server
	/// confirmation of the end before the training is closed.
	/// </summary>
	public class OnlineRaceTrainingViewModel : ProfileTrainingViewModel, Caliburn.Micro.IHandle<OnlineRaceStartRequestMessage>, Caliburn.Micro.IHandle<TrainingInstanceRequestMessage>
	{
		#region Fields
		private bool _hideStartRacePanel;
		private bool _netRaceWarmUp;
		private bool _netRaceCoolDown;
		private bool _endConfirmed;
		private bool _showConfirmEndDialog;
		private SponsorshipView _sponsorshipView;
		#endregion

		#region Properties
		public override bool HideStartRacePanel
		{
			get { return _hideStartRacePanel; }
			set
			{
				_hideStartRacePanel = value;
				NotifyOfPropertyChange("HideStartRacePanel");
			}
		}

		public override bool NetRaceWarmUp
		{
			get { return _netRaceWarmUp; }
			set
			{
				_netRaceWarmUp = value;
				NotifyOfPropertyChange("NetRaceWarmUp");
			}
		}

		public override bool NetRaceCoolDown
		{
			get { return _netRaceCoolDown; }
			set
			{
				_netRaceCoolDown = value;
				NotifyOfPropertyChange("NetRaceCoolDown");
			}
		}

		public bool EndConfirmed
		{
			get { return _endConfirmed; }
			set
			{
				_endConfirmed = value;
				NotifyOfPropertyChange("EndConfirmed");
			}
		}

		public override bool ShowConfirmEndDialog
		{
			get { return _showConfirmEndDialog; }
			set
			{
				_showConfirmEndDialog = value;
				NotifyOfPropertyChange("ShowConfirmEndDialog");
			}
		}

		// not named SponsorshipView: the binder would bind (and blank) the view's element of that name
		public SponsorshipView SponsorshipViewElement
		{
			get { return _sponsorshipView; }
			set
			{
				_sponsorshipView = value;
				NotifyOfPropertyChange("SponsorshipViewElement");
			}
		}
		#endregion

		public OnlineRaceTrainingViewModel(dravivioTrainingProfileLocalUser member, GoogleMaps map, bool videoEnabled) : 
			base (member, map, videoEnabled, true, false)
		{
			training.TrainingStarted += training_TrainingStarted;
			training.MemberAdded += training_MemberAdded;

			HideStartRacePanel = true;
			// The race may already have started when this view opens, so the lap button, the
			// rating and the warm-up state follow the current training state.
			TrainingStarted = LapButtonEnabled = training.IsStarted;
			NetRaceWarmUp = !training.IsStarted;
			// The backend starts the race's warm-up itself; like a route ride's, it starts at the
			// panel's 100.
			if (training.WarmUpActive)
				training.WarmpUpResistance = 100;

		}

		protected override async void member_onFinish(dravivioTrainingMember member)
		{
			TrainingFinished = true;
			ResultsDetail = new RouteResultsViewModel(member as dravivioTrainingProfileLocalUser, true, this);

			dravivioTrainingNetRace netRaceTraining = training as dravivioTrainingNetRace;
			// Skips another server round trip when the end has already been confirmed.
			if (netRaceTraining.EndConfirmed == false)
			{
				EndConfirmed = await netRaceTraining.ConfirmEnd();
			}
			else
			{
				EndConfirmed = true;
			}
		}

		private void training_TrainingStarted(alroVel.Training.dravivioTraining training)
		{
			LapButtonEnabled = true;
			NetRaceWarmUp = false;
		}

		private void training_MemberAdded(dravivioTrainingMember member)
		{
			// The partners panel appears only when there is at least one member besides the local
			// user.
			PartnersPanelVisible = training.Members.Length > 1;
			Map.AddPartner((member as dravivioITrainingProfileMember).RaceNumber);
		}

		public void Handle(OnlineRaceStartRequestMessage message)
		{
			DateTime startTime = (training as dravivioTrainingNetRace).LocalStartTime;
			_messenger.PublishOnUIThread(new OnlineRaceStartResponseMessage(startTime));
		}

		public override void Handle(CoolDownFinishedMessage message)
		{
			// Events are unsubscribed first so late training events do not change state while the
			// view closes.
			UnsubscribeMemberEvents();
			UnsubscribeTrainingEvents(training);

			NetRaceCoolDown = CoolDown = false;
			TrainingFinished = false;
			dravivioTrainingNetRace netRaceTraining = training as dravivioTrainingNetRace;

			if (netRaceTraining.EndConfirmed)
			{
				CloseTraining();
				return;
			}

			// If the end is unconfirmed and the rider reached the finish, the user is asked to
			// retry confirming; otherwise the training closes without confirmation.
			if (_localTraining.InFinish)
			{
				ShowConfirmEndDialog = true;
			}
			else
			{
				CloseTraining();
			}

		}

		public override void Handle(TrainingMessage message)
		{
			base.Handle(message);

			MessageType messageType = message.MessageType;
			switch (messageType)
			{
				case MessageType.ExitTraining:
					CloseTraining(); 
					break;
			}
		}
		

		protected override void ShowCoolDown()
		{
			// The warm-up flags are cleared before cool-down is shown, so only one phase panel is
			// visible; CoolDown stays set (it shows the same panel), so the race's end does not
			// stop the ride before its cool-down.
			WarmUp = NetRaceWarmUp = false;
			NetRaceCoolDown = true;
			base.ShowCoolDown();
			
		}

		private void CloseTraining()
		{
			//its similar to cooldown finished
			base.Handle(new CoolDownFinishedMessage(true));
		}

		public void Handle(TrainingInstanceRequestMessage message)
		{
			_messenger.PublishOnUIThread(new TrainingInstanceResponseMessage(training as dravivioTrainingNetRace));
		}
	}
}
