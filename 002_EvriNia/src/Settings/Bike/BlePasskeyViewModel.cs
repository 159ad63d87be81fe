/*
 * Collects a numeric BLE pairing passkey, hands it to the device, and closes its dialog when
 * bonding finishes or the device connects. Typed text goes through PasskeyGui, which parses it
 * into _passkey and drives CanConfirm, and Confirm then sends the parsed value. SetData or
 * SetTestData must run before load, because DoLoad subscribes to the device's events. DoUnload
 * unsubscribes, and unless bonding succeeded or the device is already bonded, it destroys an
 * unconnected device and publishes an error. InfoWindow must be set before Confirm or Close.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.BlueGiga;
using alroVel.User;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Settings.Bike {
	public class BlePasskeyViewModel : ViewModelBase
	{
		public BlePasskeyViewModel()
		{
			// This is used only to find the user to save after a device is destroyed.
			this.usersManager = IoC.Get<dravivioUsersManager>(null);
		}

		public IInfoWindow InfoWindow { private get; set; }

		public string EnterPasskeyText
		{
			// With no BlueGiga device set, as after SetTestData, the name argument is null.
			get { return string.Format(Resources.txtBlePasskey, device?.DeviceInfo.Name); }
		}

		public string PasskeyGui
		{
			get { return this._passkeyGui; }
			set
			{
				this._passkeyGui = value;
				this.NotifyOfPropertyChange(() => this.PasskeyGui);
				// The finally block re-notifies CanConfirm even when parsing leaves by an
				// exception.
				try
				{
					ParsePasskey(this._passkeyGui, out this._passkey);
				}
				finally
				{
					this.NotifyOfPropertyChange(() => this.CanConfirm);
				}
			}
		}

		public bool CanConfirm
		{
			get { return this._passkey.HasValue; }
		}

		public static void ParsePasskey(string s, out uint? passkey)
		{
			// The out argument is the field itself, so it holds null until a value is assigned;
			// for example, after "abc" CanConfirm stays false.
			passkey = null;

			uint p;
			if(!uint.TryParse(s, out p))
				Validations.ThrowNotNumber();
			if(p < 0)
				Validations.ThrowNotNumber();

			passkey = p;
		}

		public void SetData(dravivioDeviceBlueGiga device, dravivioDeviceManager deviceManager)
		{
			Preconditions.CheckArgumentNotNull(device, nameof(device));
			Preconditions.CheckArgumentNotNull(deviceManager, nameof(deviceManager));

			this.bondableDevice = device;
			// One object fills both roles here, while SetTestData leaves device null, which skips
			// the connection event and the destroy step.
			this.device = device;
			this.deviceManager = deviceManager;
		}

		public void SetTestData(dravivioIBleBondableDevice device)
		{
			Preconditions.CheckArgumentNotNull(device, nameof(device));

			this.bondableDevice = device;
		}

		public void Confirm()
		{
			// Progress stays visible until BondingFinished or a connection closes the dialog.
			this.InfoWindow.ProgressVisible = true;
			this.EnterPairingPasskey();
		}

		public void Close()
		{
			this.InfoWindow.ProgressVisible = false;
			this.InfoWindow.Close();
		}

		protected override void DoLoad()
		{
			base.DoLoad();
			this.SubscribeDeviceEvents();
		}

		protected override void DoUnload()
		{
			this.UnsubscribeDeviceEvents();
			// Unsubscribing first means no handler can change bondingFinished while the outcome is
			// judged.
			this.CheckStatusAndNotifyError();
			base.DoUnload();
		}

		private void EnterPairingPasskey()
		{
			if(!this._passkey.HasValue)
				return;

			this.bondableDevice.EnterPairingPasskey(this._passkey.Value);
		}

		private void CloseImmediately()
		{
			var dispatcherObject = this.GetView() as DispatcherObject;
			// Without a DispatcherObject view, Close runs directly on the calling thread.
			if(dispatcherObject == null)
			{
				this.Close();
				return;
			}

			dispatcherObject.InvokeImmediately(this.Close);
		}

		private void SubscribeDeviceEvents()
		{
			this.bondableDevice.BondingFinished += this.Device_BondingFinished;
			if(this.device == null)
				return;
			this.device.ConnectionStatusChanged += this.Device_ConnectionStatusChanged;
		}

		private void UnsubscribeDeviceEvents()
		{
			this.bondableDevice.BondingFinished -= this.Device_BondingFinished;
			if(this.device == null)
				return;
			this.device.ConnectionStatusChanged -= this.Device_ConnectionStatusChanged;
		}

		private void CheckStatusAndNotifyError()
		{
			// A bonding that succeeded or an already bonded device counts as handled; a failed one (a
			// wrong passkey) shows the error, as a dialog closed without bonding does.
			if(this.bondingFinished || this.bondableDevice.IsBonded)
				return;
			// A device that did connect is kept; only an unconnected one is removed.
			if(this.device != null && this.device.ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
				this.DestroyDevice();

			// The error is attached to another open InfoWindow's content, or to none if only this
			// dialog is open.
			var parentView = Application.Current.Windows.OfType<InfoWindow>().Where(w => w != this.InfoWindow)
				.FirstOrDefault();
			var mainContent = parentView?.MainContent;

			this._messenger.PublishOnUIThread(NotificationMessage.Error(string.Format(Resources.errBlePasskey, device?.Name), mainContent));
		}

		private void DestroyDevice()
		{
			this.deviceManager.DestroyDevice(this.device);
			// The user whose BlueGiga manager this is, if any, is saved after the removal.
			var user = this.usersManager.Users.Where(u => u.DeviceManager != null && u.DeviceManager.BlueGiga == this.deviceManager).FirstOrDefault();
			user?.SaveWithoutSynchronization();
		}

		private void Device_ConnectionStatusChanged(dravivioDevice device)
		{
			if(device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected)
				this.CloseImmediately();
		}

		private void Device_BondingFinished(dravivioIBleBondableDevice device, bool success)
		{
			// Stays false on failure, so the unload reports the error.
			this.bondingFinished = success;
			if(!success)
				this.device.Disconnect();
			this.CloseImmediately();
		}

		private readonly dravivioUsersManager usersManager;
		private dravivioIBleBondableDevice bondableDevice;
		private dravivioDeviceBlueGiga device;
		private dravivioDeviceManager deviceManager;
		private string _passkeyGui;
		private uint? _passkey;
		private bool bondingFinished;
	}
}
