/*
 * Keeps a device's remaining trial days and counts them down locally, using the UTC time of the
 * last verification. ShouldSynchronizeSelf runs this countdown when more than UPDATE_PERIOD
 * seconds have passed or the clock went backwards, then saves without synchronizing. ApplyVoucher
 * redeems a voucher with the hardware fingerprint and takes the returned days as the new count.
 * Update merges a loaded copy.
 */
using System;
using System.Threading.Tasks;
using alroVel;
using alroVel.Device;
using alroVel.IO;
using alroVel.Synchronization;

namespace alroVel.Trial
{
	/// <summary>
	/// Trial mode object
	/// </summary>
	public class dravivioTrialInfo : dravivioSynchronizationObject, dravivioISaveCheck
	{
		public const double UPDATE_PERIOD = 10 * 60; // seconds

		public const double SYNC_PERIOD = 24 * 60 * 60; // seconds; once a day

		/// <summary>
		/// A new or deserialized object starts as verified now, so its countdown runs from creation
		/// until Update or UpdateNow replaces the stamp.
		/// </summary>
		public System.DateTime LastVerification { get; set; } = LastVerificationNow;

		[System.Xml.Serialization.XmlIgnore]
		public override TimeSpan SynchronizationPeriod { get; } = TimeSpan.FromSeconds(SYNC_PERIOD);

		public dravivioTrialInfo(string deviceId)
		{
			this.DeviceId = deviceId;
		}

		public dravivioTrialInfo()
		{
		}

		public bool IsValid => RemainingDays > 0;

		public bool IsLong => RemainingDays > 14;

		public double RemainingDays
		{
			get => _remainingDays;
			set
			{
				if (_remainingDays == value) return;
				_remainingDays = value;
				OnPropertyChanged(nameof(RemainingDays));
				// This two properties depends on RemainingDays
				OnPropertyChanged(nameof(IsValid));
				OnPropertyChanged(nameof(IsLong));
			}
		}
		double _remainingDays;

		[alroVel.Synchronization.dravivioSynchronizationMark(false)]
		public string CheckHash { get; set; }

		[alroVel.Synchronization.dravivioSynchronizationMark(false)]
		public string DeviceId { get; set; }

		private static DateTime LastVerificationNow => DateTime.UtcNow;

		public void Update(dravivioTrialInfo loaded)
		{
			// A loaded stamp no later than ours is adopted. A later stamp would give negative
			// elapsed days, so it is logged and replaced by now.
			if (loaded.LastVerification <= this.LastVerification)
			{
				this.LastVerification = loaded.LastVerification;
			}
			else
			{
				dravivioLogger.GetLogger(this).Warn("Update loaded.LastVerification in the future");
				this.LastVerification = LastVerificationNow;
			}

			this.RemainingDays = loaded.RemainingDays;
		}

		public void UpdateNow(double remainingDays)
		{
			LastVerification = LastVerificationNow;
			RemainingDays = remainingDays;
		}

		private void UpdateNow()
		{
			var remainingDays = this.RemainingDays;
			var now = DateTime.UtcNow;
			// Example: 10 remaining days last verified 2.5 days ago gives 7.5, and the stamp moves
			// to now. A future stamp only logs and keeps the count, and the result never goes
			// below 0.
			var elapsedDays = now.Subtract(LastVerification).TotalDays;
			if (elapsedDays > 0)
			{
				remainingDays -= elapsedDays;
			}
			else if (elapsedDays < 0)
			{
				dravivioLogger.GetLogger(this).Error("LastVerification in the future");
			}
			if(remainingDays < 0)
			{
				remainingDays = 0;
			}
			LastVerification = now;
			RemainingDays = remainingDays;
		}

		public async Task ApplyVoucher(alroVel.User.dravivioUser user, string voucher)
		{
			var opVoucher = new dravivioApiOperationVoucher(user, dravivioHwFingerPrint.FingerPrint(), voucher);
			await opVoucher.Start();
			opVoucher.ThrowExceptionIfError();
			UpdateNow((double)opVoucher.Result);
			this.SaveWithoutSynchronization();
		}

		protected override void CreateSynchronizer()
		{
			if (_synchronizer == null)
				_synchronizer = new dravivioTrialInfoSynchronizator(this);
		}

		protected override bool ShouldSynchronizeSelf()
		{
			var elapsedSeconds = System.DateTime.UtcNow.Subtract(LastVerification).TotalSeconds;
			if (elapsedSeconds < 0 || elapsedSeconds > UPDATE_PERIOD)
			{
				UpdateNow();
				this.SaveWithoutSynchronization();
			}
			return base.ShouldSynchronizeSelf();
		}
	}

}
