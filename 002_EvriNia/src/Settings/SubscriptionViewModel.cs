/*
 * Shows the logged user's subscription and trial state, and lets the user upgrade or apply a
 * voucher. The user and subscription object are captured once in the constructor, so a later
 * switch of logged user is not seen here. DoLoad subscribes to PropertyChanged on the subscription
 * and trial info and fills the display strings. Any change on either source re-runs the matching
 * Load method, which rebuilds the day texts and raises change notices for the computed Show flags.
 * DoUnload removes both handlers, so each DoLoad must be paired with a DoUnload to avoid duplicate
 * handlers.
 */
using System;
using alroVel;
using alroVel.Trial;
using alroVel.User;
using alroVel.User.Subscription;
using log4net;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Main.BackendErrors;
using EvriNia.Properties;

namespace EvriNia.Settings
{
	public class SubscriptionViewModel : ViewModelBase
	{
		private readonly dravivioTrialInfo _trialInfo;
		private dravivioUser _user;
		private dravivioUserSubscription _subscription;

		private string _subscriptionStr;
		private string _daysToEnd;
		private string _trialDaysToEnd;
		private string _voucher;

		public SubscriptionViewModel(dravivioUsersManager usersManager, dravivioTrialInfo trialInfo)
		{
			_trialInfo = trialInfo;
			_user = usersManager.LoggedUser;
			_subscription = _user.Subscription;
		}

		public dravivioUserSubscription Subscription
		{
			get { return _subscription; }
		}

		public string SubscriptionStr
		{
			get { return _subscriptionStr; }
			set
			{
				if (_subscriptionStr == value)
					return;
				_subscriptionStr = value;
				NotifyOfPropertyChange(() => SubscriptionStr);
			}
		}

		public Boolean ShowExpire
		{
			get
			{
				// Relies on enum order: only types declared after Trial, and only while the
				// subscription is valid, show an expiry.
				return (_subscription.Type > dravivioUserSubscriptionType.Trial) && _subscription.IsValid;
			}
		}
		public String DaysToEnd
		{
			get { return _daysToEnd; }
			set
			{
				if (_daysToEnd == value)
					return;
				_daysToEnd = value;
				NotifyOfPropertyChange(() => DaysToEnd);
			}
		}

		public Boolean ShowSubscribe
		{
            // && binds tighter than ||, so this is true for any type declared before Automatic, or
            // for an expired subscription on an allowed device.
            get { return _subscription.Type < dravivioUserSubscriptionType.Automatic || _subscription.IsExpired && _subscription.DeviceAllowed; }
		}

		public dravivioTrialInfo TrialInfo
		{
			get { return _trialInfo; }
		}

		public String TrialDaysToEnd
		{
			get { return _trialDaysToEnd; }
			set
			{
				if (_trialDaysToEnd == value)
					return;
				_trialDaysToEnd = value;
				NotifyOfPropertyChange(() => TrialDaysToEnd);
			}
		}

		public string Voucher
		{
			get { return _voucher; }
			set
			{
				_voucher = value;
				NotifyOfPropertyChange(() => Voucher);
			}
		}

		public Boolean ShowTrial
		{
			// Shown for types up to and including Automatic, or whenever the subscription is not
			// valid.
			get { return _subscription.Type <= dravivioUserSubscriptionType.Automatic || !_subscription.IsValid; }
		}

		public void Upgrade()
		{
			OpenUriHelper.Open(OpenUriHelper.GenerateUrlForBuyOrExtendLicence(_user.UserName, _subscription.LicenceNumber));
		}
		
		/// <summary>
		/// async void so it can be bound as a UI action; exceptions other than alroVelException
		/// are not caught here.
		/// </summary>
		public async void ApplyVoucher()
		{
			NotificationHide();
			_messenger.PublishOnUIThread(Main.MainProgressMessage.Show);
			try
			{
				await _trialInfo.ApplyVoucher(_user, _voucher);
			}
			catch (alroVelException ex)
			{
				NotificationError(BackendErrors.Translate(ex, Resources.errVoucherFailed));
				return;
			}
			finally
			{
				_messenger.PublishOnUIThread(Main.MainProgressMessage.Hide);
			}

			// Reached only on success. A failed voucher returns early and keeps the typed text,
			// and the finally block hides the progress indicator in both cases.
			Voucher = null;
		}

		/// <summary>
		/// Expiry is checked before validity, so an expired subscription that is also invalid
		/// reports only the expired suffix. For example, an expired subscription of type X gives
		/// "X" followed by a space and the expired text.
		/// </summary>
		public static string CreateSubscriptionStatus(dravivioUserSubscription subscr)
		{
			if (subscr == null)
				return null;
			string subscrTitle = subscr.Type.ToString();
			if (subscr.IsExpired)
				subscrTitle += " " + Resources.txtSubscriptionExpired;
			else if (!subscr.IsValid)
				subscrTitle += " " + Resources.txtSubscriptionInvalid;
			return subscrTitle;
		}

		protected override void DoLoad()
		{
			_subscription.PropertyChanged += Subscription_PropertyChanged;
			_trialInfo.PropertyChanged += TrialInfo_PropertyChanged;
			LoadSubscription();
			LoadTrial();
		}

		protected override void DoUnload()
		{
			_subscription.PropertyChanged -= Subscription_PropertyChanged;
			_trialInfo.PropertyChanged -= TrialInfo_PropertyChanged;
		}

		private void LoadSubscription()
		{
			SubscriptionStr = CreateSubscriptionStatus(_subscription);

			// The cast truncates toward zero, so 1.9 days shows the one-day text and 0.5 days
			// shows zero days.
			int subscrDays = (int)_subscription.SubscriptionDaysToEnd;
			if (subscrDays == 1)
				DaysToEnd = Resources.after1Day;
			else
				DaysToEnd = string.Format(Resources.afterDays, subscrDays);

			// ShowSubscribe has no setter of its own, so it is announced again every time the
			// subscription text is rebuilt.
			NotifyOfPropertyChange(() => ShowSubscribe);
		}

		private void LoadTrial()
		{
			// Same truncation as the subscription days: 1.7 remaining days takes the one-day text.
			int trialDays = (int)_trialInfo.RemainingDays;
			if (trialDays == 1)
				TrialDaysToEnd = Resources.after1Day;
			else
				TrialDaysToEnd = string.Format(Resources.afterDays, trialDays);

			// ShowTrial is computed, so its change notice has to be raised by hand here.
			NotifyOfPropertyChange(() => ShowTrial);
		}

		/// <summary>
		/// Any property change, whatever its name, rebuilds all the subscription text.
		/// </summary>
		private void Subscription_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			LoadSubscription();
		}

		private void TrialInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			LoadTrial();
		}
	}
}
