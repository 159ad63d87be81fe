/*
 * Decides whether training may start by checking the logged user's trainer device and
 * subscription. Each failure publishes a warning or error notification through the event
 * aggregator. Every check reads the logged user again from the users manager, so results follow
 * whoever is logged in at call time. CheckAll checks the subscription before the trainer, and the
 * two Is methods answer subscription questions without publishing anything.
 */
using System;
using Caliburn.Micro;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.Trial;
using alroVel.User;
using alroVel.User.Subscription;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Settings;

namespace EvriNia.Training
{
	public class PretrainingCheckerService
	{
		private readonly IEventAggregator _messenger;
		private readonly dravivioUsersManager _usersManager;
		private readonly dravivioTrialInfo _trialInfo;

		public PretrainingCheckerService(IEventAggregator messenger, dravivioUsersManager usersManager, dravivioTrialInfo trialInfo)
		{
			_messenger = messenger;
			_usersManager = usersManager;
			_trialInfo = trialInfo;
		}

		public bool CheckTrainer(bool warn = false)
		{
			dravivioDeviceTrainer trainer = GetTrainer();
			if (trainer == null) {
				NotifyError(Resources.SelectTrainerFirst, warn);
				return false;
			}

			dravivioDeviceTrainingReadyStatus status = trainer.IsReadyForTraining();
			// A non-OK status outside the three handled cases still fails, with an empty message.
			if (status != dravivioDeviceTrainingReadyStatus.OK) {
				string error = string.Empty;
				switch (status) {
					case dravivioDeviceTrainingReadyStatus.MissingPower: {
						error = Resources.txtMissingPower;
						break;
					}
					case dravivioDeviceTrainingReadyStatus.MissingSpeed: {
						error = Resources.txtMissingSpeed;
						break;
					}
					case dravivioDeviceTrainingReadyStatus.MissingSecondPedal: {
						error = Resources.txtMissingSecondPedal;
						break;
					}
				}

				NotifyError(error, warn);
				return false;
			}
			return true;
		}

		public bool CheckSubscription(bool premium = false, bool warn = false)
		{
			dravivioDeviceTrainer trainer = GetTrainer();
			// If Mock trainer, authorize every subscription to test training displays
			if (trainer != null && trainer.IsMock)
				return true;

			// A valid trial passes before the subscription is looked at, just as a mock trainer
			// does.
			if (_trialInfo != null && _trialInfo.IsValid)
				return true;

			dravivioUserSubscription subscription = GetSubscription();
			// Checks run from strictest to loosest by enum order: with premium requested, a
			// Standard subscription fails here, while a Premium one goes on to the standard and
			// validity checks.
			if (premium) {
				if (subscription == null || subscription.Type < dravivioUserSubscriptionType.Premium) {
					NotifyError(Resources.SubscriptionPremiumRequired, warn);
					return false;
				}
			}

			if (subscription == null || subscription.Type < dravivioUserSubscriptionType.Standard) {
				NotifyError(Resources.SubscriptionStandardRequired, warn);
				return false;
			}

			// A subscription of the right type that is not valid gets a message with a link whose
			// action opens the subscription tab of the settings view.
			if (!subscription.IsValid) {
				Action act = () => {
					_messenger.PublishOnUIThread(new MainNavigateMessage(new SettingsView("tabSubscription")));
				};
				System.Windows.Controls.TextBlock content = UIHelper.CreateHtmlTextBlockWithGoToAction(Resources.SubscriptionInvalid, Main.Resources.menuHelpSubscription, act);
				NotifyError(content, warn);
				return false;
			}
			return true;
		}

		public bool CheckAll(bool premium = false)
		{
			// The && stops at the first failure, so a subscription failure hides any trainer
			// message; both checks publish errors, not warnings.
			return CheckSubscription(premium) && CheckTrainer();
		}

		public bool IsSubscriptionFree()
		{
			dravivioUserSubscription subscription = GetSubscription();
			// A valid trial never counts as free; otherwise no subscription, a Free one or an
			// invalid one does.
			return !_trialInfo.IsValid && (subscription == null || subscription.Type == dravivioUserSubscriptionType.Free || !subscription.IsValid);
		}

		public bool IsSubscriptionPremium()
		{
			dravivioUserSubscription subscription = GetSubscription();
			return _trialInfo.IsValid || (subscription != null && subscription.Type >= dravivioUserSubscriptionType.Premium && subscription.IsValid);
		}

		#region Privates
		/// <summary>
		/// content is an object so that both resource strings and the built TextBlock can be shown.
		/// </summary>
		private void NotifyError(object content, bool warn)
		{
			NotificationMessage message;
			if (warn)
				message = NotificationMessage.Warn(content);
			else
				message = NotificationMessage.Error(content);
			_messenger.PublishOnUIThread(message);
		}

		/// <summary>
		/// Returns null when there is no logged user, no device manager or no trainer.
		/// </summary>
		private dravivioDeviceTrainer GetTrainer()
		{
			dravivioUser user = GetUser();
			if (user == null)
				return null;
			dravivioDeviceMainManager manager = user.DeviceManager;
			if (manager == null)
				return null;
			return manager.Trainer;
		}

		private dravivioUserSubscription GetSubscription()
		{
			dravivioUser user = GetUser();
			if (user == null)
				return null;
			return user.Subscription;
		}

		private dravivioUser GetUser()
		{
			return _usersManager.LoggedUser;
		}
		#endregion
	}
}
