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
	/// dialog. Started with the container; it is a singleton there, since the backend holds its
	/// message handlers weakly.
	/// </summary>
	public class BleService : EvriNia.Container.StartupTask
	{
		public BleService(DialogService dialogService, dravivioApplicationBackend backend)
		{
			this._dialogService = dialogService;
			this._backend = backend;
		}

		public void Start()
		{
			this._backend.NewMessage += this.Backend_NewMessage;
		}

		// The devices publish on their own threads and wait for no answer (the passkey's bonding
		// reply comes on the thread that asked): the dialogs open on the UI thread, later.
		private void Backend_NewMessage(object message)
		{
			if(message is dravivioDeviceBlueGigaInsertedMessage)
				Application.Current.Dispatcher.BeginInvoke(new System.Action(() => this.Handle((dravivioDeviceBlueGigaInsertedMessage)message)));
			else if(message is dravivioDeviceBlePairingPasskeyRequestMessage)
				Application.Current.Dispatcher.BeginInvoke(new System.Action(() => this.Handle((dravivioDeviceBlePairingPasskeyRequestMessage)message)));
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
		private readonly dravivioApplicationBackend _backend;
		private bool _passkeyDialogVisible;
		private object _passkeyDialogLock = new object();
	}
}
