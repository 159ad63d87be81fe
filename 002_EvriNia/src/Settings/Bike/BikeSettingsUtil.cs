/*
 * Opens the trainer selection dialog and creates trainer devices from what the user picked, and
 * shows trainer detail or WinBLE warning UI. ConnectTrainer shows a modal InfoWindow holding a
 * TrainerView, then reads the bound TrainerViewModel once the window closes. In sensors mode it
 * creates a trainer without a device and then one device per selected sensor; otherwise it creates
 * one trainer from the selected sensor info.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.User;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Helper;

namespace EvriNia.Settings.Bike {
	public static class BikeSettingsUtil
	{
		/// <summary>
		/// Displays a dialog to select a trainer.
		/// </summary>
		/// <returns>True when a trainer was selected and created.</returns>
		public static bool ConnectTrainer(dravivioDeviceMainManager deviceManager, ViewModelBase sender)
		{
			// A null manager returns false before any dialog opens.
			if(deviceManager == null)
				return false;

			var selectTrainerView = new TrainerView();

			var model = VTBind.GetBindModel(selectTrainerView) as TrainerViewModel;
			// The view model needs the manager before the dialog shows, because it passes it to
			// the selection views and, for CYCLUS2_GENERAL, creates the trainer itself.
			model.SetManager(deviceManager);

			var wt = new InfoWindow {
				Title = Resources.btnSelectTrainer,
				MainContent = selectTrainerView,
			};
			wt.SetIconPath("vt_trainer");
			wt.ShowDialog();

			// A null type means no model choice is stored, which also covers going back and the
			// CYCLUS2_GENERAL path, where the view model closes the window before storing a type.
			if(model.SelectedTrainerType == null)
				return false;

			if(model.SensorsMode)
			{
				// An empty sensor selection is treated like a cancel, and nothing is created.
				if(model.SelectedSensors == null || model.SelectedSensors.Length == 0)
					return false;

				var sensors = model.SelectedSensors;
				// The trainer is created before its sensors are added.
				deviceManager.CreateTrainerWithoutDevice(model.SelectedTrainerType);
				foreach(var sensor in sensors)
					deviceManager.CreateDevice(sensor);
			} else
			{
				if(model.SelectedTrainerSensor == null)
					return false;

				deviceManager.CreateTrainer(model.SelectedTrainerSensor, model.SelectedTrainerType);
			}

			return true;
		}

		public static void ShowTrainerDetail(dravivioDevice device, dravivioUser user)
		{
			if(device == null || device.DeviceInfo == null)
				return;

			if(device.DeviceInfo.RepresentedTrainerInfo != null && device.DeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.CYCLUS2_GENERAL)
				ShowSmartDeviceDetail(user);
		}
		public static void ShowWinBleWarning(dravivioDeviceManager manager, ViewModelBase sender)
		{
			// SingleOrDefault throws if more than one WinBLE sub-manager is registered.
			var winBle = manager.SubManagers.SingleOrDefault(m => m.GetType() == typeof(alroVel.Device.WinBLE.dravivioDeviceWinBleManager));
			// No warning is shown when the scan discovered no devices and no trainers.
			if(winBle == null || (winBle.DiscoveredDevices.Length == 0 && winBle.DiscoveredTrainers.Length == 0))
				return;

			var text = $@"{Settings.Resources.txtWinBleInfo} <a href=""http://winble-info.example/ble"">{Properties.Resources.txtMoreHere}</a>";
			// called when a scan ends, on the scan's thread: the text block is made on the UI thread
			Execute.OnUIThread(() => sender.NotificationWarn(UIHelper.CreateHtmlTextBlock(text)));
		}

		private static void ShowSmartDeviceDetail(dravivioUser user)
		{
			if(user.DeviceManager.Trainer.ResistanceContorollerDevice == null)
				return;
			var viewModel = IoC.Get<SensorDetailViewModel>();

			viewModel.WithTrainer(user.DeviceManager.Trainer.ResistanceContorollerDevice);
			SensorDetailView.ShowInDialog(viewModel);
		}
	}
}
