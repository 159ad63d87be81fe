/*
 * Enables a calibrate button when the logged user's trainer passes
 * CalibrationDialogViewModel.IsValidDevice. The check reruns on load and on each
 * BikeDevicesChangedMessage, and the view opens the dialog with the stored trainer.
 */
using System;
using alroVel;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.User;
using alroVel.Device.WinBLE;
using Caliburn.Micro;

namespace EvriNia.Settings.Bike {
	/// <summary>
	/// An empty message; publishing it makes subscribers recheck the trainer.
	/// </summary>
	public class BikeDevicesChangedMessage
	{
	}

	public class CalibrationButtonViewModel : ViewAware, IHandle<BikeDevicesChangedMessage>
	{
		public CalibrationButtonViewModel(dravivioApplicationBackend appBackend, IEventAggregator messenger)
		{
			// The user is captured once, at construction.
			this._user = appBackend.LoggedUser;

			messenger.Subscribe(this);
		}

		public bool CanCalibrateTrainer
		{
			get { return this._canCalibrateTrainer; }
			private set
			{
				this._canCalibrateTrainer = value;
				this.NotifyOfPropertyChange(nameof(CanCalibrateTrainer));
			}
		}

		public void CalibrateTrainer()
		{
			var view = (CalibrationButtonView)this.GetView();
			view.OpenCalibrationDialog(this._trainer);
		}

		public void OnLoaded()
		{
			this.CheckTrainer();
		}

		public void Handle(BikeDevicesChangedMessage message)
		{
			this.CheckTrainer();
		}

		private void CheckTrainer()
		{
			var manager = this._user.DeviceManager;
			// A null DeviceManager gives a null trainer, which goes to the validity check.
			this._trainer = manager?.Trainer;

			this.CanCalibrateTrainer = CalibrationDialogViewModel.IsValidDevice(this._trainer);
		}

		private bool _canCalibrateTrainer;
		private dravivioUser _user;
		private dravivioDeviceTrainer _trainer;
	}
}
