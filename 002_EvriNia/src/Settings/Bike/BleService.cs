using alroVel;
using alroVel.Device.BlueGiga;
using alroVel.User;
using log4net;
using System.Windows;
using EvriNia.Controls;
using EvriNia.Main.BackendErrors;

namespace EvriNia.Settings.Bike {
	/// <summary>
	/// Reacts to backend Bluetooth messages: offers to enable the dongle and shows the passkey
	/// dialog.
	/// </summary>
	public class BleService
	{
		public BleService(DialogService dialogService)
		{
			this._dialogService = dialogService;
		}

		public void Handle(dravivioDeviceBlueGigaInsertedMessage m)
		{
			var s = Caliburn.Micro.IoC.Get<dravivioUsersManager>(null);
			if(s.LoggedUser == null)
				return;

			// Asks only when the dongle is not yet in use, so an enabled user is never asked
			// again.
			if(s.LoggedUser.DeviceManager.SwitchUseBlueGiga)
				return;

			if(this._dialogService.ShowYesNoDialog(EvriNia.Main.BackendErrors.Resources.UseBlueGigaDialog, EvriNia.Main.BackendErrors.Resources.UseBlueGigaDialogTitle))
				s.LoggedUser.DeviceManager.SwitchUseBlueGiga = true;
		}

		public void Handle(dravivioDeviceBlePairingPasskeyRequestMessage m)
		{
			bool visible;
			lock(this._passkeyDialogLock)
			{
				visible = this._passkeyDialogVisible;
			}

			// Only one passkey dialog is shown at a time; later requests are logged and dropped
			// while one is open.
			if(visible)
			{
				log.Warn("Another BlePasskeyView visible");
				return;
			}

			var viewModel = new BlePasskeyViewModel();
			viewModel.SetData(m.Device, m.Manager);

			lock(this._passkeyDialogLock)
			{
				this._passkeyDialogVisible = true;
			}
			// ShowInDialog blocks until the dialog closes; the finally clears the flag even if
			// showing throws.
			try
			{
				BlePasskeyView.ShowInDialog(viewModel);
			}
			finally
			{
				lock(this._passkeyDialogLock)
				{
					this._passkeyDialogVisible = false;
				}
			}
		}

		private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
		private readonly DialogService _dialogService;
		private bool _passkeyDialogVisible;
		private object _passkeyDialogLock = new object();
	}
}
