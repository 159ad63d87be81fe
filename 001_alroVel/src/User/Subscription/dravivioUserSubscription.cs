using System;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Device;
using alroVel.IO;
using alroVel.Synchronization;
using alroVel.User;

namespace alroVel.User.Subscription
{
	/// <summary>
	/// Valid only if the device is allowed, the subscribed days have not run out since the last
	/// server check, and that check is at most 14 days old; the Unlimited type is always valid.
	/// </summary>
	public class dravivioUserSubscription : dravivioSynchronizationObject, dravivioISaveCheck
	{
		#region UPDATE_VALUES_CONSTANTS

		// How often subscription will be update - seconds
		private const int UPDATE_SECONDS = 60;

		/// <summary>
		/// Grace period in days without a server check before the subscription counts as offline.
		/// </summary>
		private const int OFFLINE_DAYS = 14;

		#endregion //UPDATE_VALUES_CONSTANTS

		private dravivioUserSubscriptionType _type;

		private int _days;

		private float _subscriptionDaysToEnd;

		private bool _isExpired;

		private bool _isOffline;

		public dravivioUserSubscriptionType Type
		{
			get => _type;
			set
			{
				if (_type == value)
					return;
				_type = value;
				OnPropertyChanged("Type");
				UpdateValid();
			}
		}

		public int Days
		{
			get => _days;
			set => _days = value;
		}

		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public float SubscriptionDaysToEnd
		{
			get => _subscriptionDaysToEnd;
			set
			{
				if (_subscriptionDaysToEnd == value)
					return;
				_subscriptionDaysToEnd = value;

				// The Unlimited type never expires, even with zero or negative days left.
				IsExpired = _subscriptionDaysToEnd <= 0 && _type != dravivioUserSubscriptionType.Unlimited;
				OnPropertyChanged(nameof(SubscriptionDaysToEnd));
			}
		}

		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public bool IsExpired
		{
			get => _isExpired;
			private set
			{
				if (_isExpired == value)
					return;
				_isExpired = value;
				OnPropertyChanged(nameof(IsExpired));
				UpdateValid();
			}
		}

		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public bool IsOffline
		{
			get => _isOffline;
			private set
			{
				if (_isOffline == value)
					return;
				_isOffline = value;
				OnPropertyChanged("IsOffline");
				UpdateValid();
			}
		}

		public bool DeviceAllowed
		{
			get => _deviceAllowed;
			set
			{
				if (_deviceAllowed == value)
					return;
				_deviceAllowed = value;
				OnPropertyChanged(nameof(DeviceAllowed));
				UpdateValid();
			}
		}

		private bool _deviceAllowed = true;

		private bool _isValid = true;

		/// <summary>
		/// Check IsValid. Usually you don't need to call UpdateValues(),
		/// because it is called when some property change, but you can 
		/// call this method e. g. when uou need to find out right and
		/// exact state of server communication. Remember that you can
		/// use UpdateValues(true) for update immediately and
		/// UpdateValues() it is checking UPDATE_SECONDS.
		/// </summary>
		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public bool IsValid
		{
			get
			{
				// Reading refreshes the derived state at most once every UPDATE_SECONDS.
				UpdateValues();
				return _isValid;
			}
			set
			{
				if (_isValid == value) return;
				_isValid = value;
				OnPropertyChanged(nameof(IsValid));
			}
		}

		public DateTime LastVerify
		{
			get => _lastVerify;
			set => _lastVerify = value;
		}

		/// <summary>
		/// Date of last verification of data from server
		/// </summary>
		private DateTime _lastVerify = DateTime.MinValue;

		private DateTime _lastUpdate = DateTime.MinValue;

		/// <summary>
		/// Serial number of the device assigned to the subscription
		/// </summary>
		public string LicenceNumber 
		{
			get => _licenceNumber;
			set => _licenceNumber = value;
		}

		string _licenceNumber;


		/// <summary>
		/// These data are not fixed. No need to synchronize.
		/// But they are important when loading user's subscription after turn-off
		/// </summary>
		[dravivioSynchronizationMark(false)]
		public int UserId { get; set; }

		[XmlIgnore]
		[dravivioSynchronizationMark(false)]
		public dravivioUser Owner { get; private set; }

		public dravivioUserSubscription()
		{
			// Computes the starting validity from the default field values.
			UpdateValid();
		}

		private dravivioUserSubscriptionFileStorageManager _storage;

		public dravivioUserSubscription(dravivioUser owner)
			:this()
		{
			Owner = owner;
			UserId = owner.Id;
			// Owner must be set first, because the storage manager builds its path from Owner.Id.
			_storage = new dravivioUserSubscriptionFileStorageManager(this);
			_storage.LoadFromStorage();
			// Forced so state loaded from file is evaluated at once, not after the throttle.
			UpdateValues(true);
		}

		public string CheckHash { get; set; }

		protected override void CreateSynchronizer()
		{
			if (_synchronizer == null)
				_synchronizer = new dravivioUserSubscriptionSynchronizer(this);
		}

		public void VerifyNow(dravivioUserSubscription other)
		{
			// Marks the time of the server data, from which remaining days and offline state are
			// counted.
			LastVerify = DateTime.Now;
			Type = other.Type;
			Days = other.Days;
			DeviceAllowed = other.DeviceAllowed;
			LicenceNumber = other.LicenceNumber;
			UpdateValues(true);
		}

		[VisibleForTestOnly]
		internal void UpdateValues(bool force = false)
		{
			DateTime now = DateTime.Now;

			if (force == false)
			{
				// A negative span, e.g. after the clock is moved back, also forces an update.
				var planUpdateTime = now.Subtract(_lastUpdate).TotalSeconds;

				// Check if it is time to update
				if (planUpdateTime >= 0 && planUpdateTime < UPDATE_SECONDS)
				{
					return;
				}
			}

			_lastUpdate = now;

			// Number of days from server check
			var daysFromLastVerify = (float)now.Subtract(_lastVerify).TotalDays;

			// A last check in the future is treated as infinitely old, making the subscription
			// both offline and expired.
			if (daysFromLastVerify < 0)
			{
				// When we have invalid _lastVerify, day from last verify consider as
				// too much, but not exactly. This is needed because when we check
				// subscription days to end it is compared as float
				daysFromLastVerify = float.MaxValue;
			}

			IsOffline = daysFromLastVerify > OFFLINE_DAYS;
			// E.g. Days 30 and 10.5 days since the check leave 19.5 days; never checked makes this
			// very negative.
			SubscriptionDaysToEnd = Days - daysFromLastVerify;
		}

		private void UpdateValid()
		{
			if (_type == dravivioUserSubscriptionType.Unlimited)
			{
				IsValid = true;
				return;
			}

			// All three flags must allow use; each setter calls this again when its flag changes.
			IsValid = DeviceAllowed && !IsExpired && !IsOffline;
		}
	}
}
