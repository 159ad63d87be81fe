/*
 * Handles the dialog that confirms the end of a race. On subscribing it asks for the running
 * net-race training, and Handle stores the reply. TryAgain confirms the end, and Exit publishes
 * ExitTraining, which closes the training.
 */
using System;
using Caliburn.Micro;
using EvriNia.Main;
using EvriNia.Routes;
using EvriNia.Routes.Messages;
using alroVel.Synchronization;
using alroVel.Training.NetRace;
using IHandle = Caliburn.Micro.IHandle;

namespace EvriNia.OnlineRaces
{
	public class ConfirmEndViewModel : SubscribedViewModelBase, Caliburn.Micro.IHandle<TrainingInstanceResponseMessage>
	{
		#region Fields
		private dravivioTrainingNetRace training;
		#endregion

		protected override void DoSubscribe()
		{
			base.DoSubscribe();
			_messenger.PublishOnUIThread(new TrainingInstanceRequestMessage());
		}

		/// <summary>
		/// Does nothing until the training reply has arrived. If the end is not confirmed, the
		/// dialog stays open so the user can try again.
		/// </summary>
		public async void TryAgain()
		{
			if (training == null)
			{
				return;
			}

			_messenger.PublishOnUIThread(MainProgressMessage.Show);
			bool confirmed = await training.ConfirmEnd();
			_messenger.PublishOnUIThread(MainProgressMessage.Hide);
			if (confirmed)
			{
				Exit();
			}
		}

		public void Exit()
		{
			_messenger.PublishOnUIThread(TrainingMessage.ExitTraining);
		}

		public void Handle(TrainingInstanceResponseMessage message)
		{
			training = message.Training;
		}
	}
}
