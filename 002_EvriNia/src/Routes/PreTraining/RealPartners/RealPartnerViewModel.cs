/*
 * View model for one real partner rider: it picks a screen for the partner and lists each of the
 * user's devices with a live connected flag. DoLoad enables the user's device manager, hooks bike
 * and connection-status changes, and then either opens the bike editor when no bike or trainer
 * exists or builds the sensor list. DoUnload undoes these steps in reverse order.
 * ReloadDeviceManager is the one place that moves the status subscription between managers, and
 * DeviceManager_DevicesChanged updates the matching sensor entry in place.
 */
using alroVel.Device;
using alroVel.User;
using alroVel.User.Bike;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Settings.Bike;

namespace EvriNia.Routes.PreTraining.RealPartners
{
    public class RealPartnerViewModel : ViewModelBase, IPartnerHolder, IRealPartner
    {
        dravivioUser _user;
        dravivioDeviceMainManager _deviceManager;

        List<ScreenInfo> _screens;
        ScreenInfo _screen;

        /// <summary>
        /// Built only by ReloadSensors; each entry holds a device as its key and its connected
        /// state as its value, and status events flip the value in place rather than rebuilding the
        /// list.
        /// </summary>
        List<KeyValueNotify<bool>> _sensorValues;

        public RealPartnerViewModel(dravivioUser partner, IList<ScreenInfo> selectedScreens)
        {
            _user = partner;
            // All screens are copied into a list once here, so screens added later are not seen.
            _screens = ScreenInfo.GetAll().ToList();

            PreselectScreen(selectedScreens);
        }

        public dravivioUser User
        {
            get { return _user; }
        }

        public ScreenInfo Screen
        {
            get { return _screen; }
            set
            {
                _screen = value;
                NotifyOfPropertyChange(nameof(Screen));
            }
        }

        public IEnumerable<ScreenInfo> Screens
        {
            get { return _screens; }
        }

        public object GetPartner()
        {
            return this;
        }

        public List<KeyValueNotify<bool>> SensorValues
        {
            get { return _sensorValues; }
            set
            {
                _sensorValues = value;
                NotifyOfPropertyChange(nameof(SensorValues));
            }
        }

        public void EditBike()
        {
            var view = new BikeSelectView();
            var model = (BikeSelectViewModel)view.GetBindModel();
            model.SetData(_user);
            view.ShowInDialog(false);
            // Sensors are rebuilt after ShowInDialog returns, so a bike chosen in the editor shows
            // up.
            ReloadSensors();
        }

        private void PreselectScreen(IList<ScreenInfo> selectedScreens)
        {
            // With no screens at all, Screen stays null.
            if (_screens.Count <= 0)
                return;

            // Takes the first screen not already used by another partner; for example, with
            // screens A, B and C and A already selected, B is chosen. If every screen is taken,
            // the code falls back to ScreenInfo.Selected.
            Screen = _screens.FirstOrDefault(s => !selectedScreens.Contains(s));

            if (Screen == null)
            {
                Screen = ScreenInfo.Selected;
            }
        }

        protected override void DoLoad()
        {
            _user.SetDeviceManagerEnable(true);
            _user.Bikes.SelectedBikeChanged += Bikes_SelectedBikeChanged;
            ReloadDeviceManager(User.DeviceManager);

            //if user has no bike setup
            if (_user.Bikes.SelectedBike == null || _deviceManager.Trainer == null)
            {
                // EditBike itself calls ReloadSensors once the dialog closes, so this early return
                // still ends with a sensor list.
                EditBike();
                return;
            }
            else
            {
                ReloadSensors();
            }
        }

        protected override void DoUnload()
        {
            // Passing null unhooks the status handler from the current manager before the manager
            // is disabled.
            ReloadDeviceManager(null);

            _user.Bikes.SelectedBikeChanged -= Bikes_SelectedBikeChanged;
            _user.SetDeviceManagerEnable(false);
        }

        private void ReloadDeviceManager(dravivioDeviceMainManager dm)
        {
            // Unhooking the old manager first means at most one manager has this handler attached,
            // so a device change is never handled twice.
            if (_deviceManager != null)
            {
                _deviceManager.DeviceConnectionStatusChanged -= DeviceManager_DevicesChanged;
            }

            _deviceManager = dm;

            if (_deviceManager != null)
            {
                _deviceManager.DeviceConnectionStatusChanged += DeviceManager_DevicesChanged;
            }
        }

        private void Bikes_SelectedBikeChanged(dravivioBike oldValue, dravivioBike newValue)
        {
            // Re-reads User.DeviceManager and moves the status subscription to it; the sensor list
            // is not rebuilt here and keeps the previous devices until ReloadSensors runs again.
            ReloadDeviceManager(User.DeviceManager);
        }

        private void DeviceManager_DevicesChanged(dravivioDevice dev)
        {
            // Events are ignored before ReloadSensors has run or when the user has no devices.
            if (_sensorValues == null || _sensorValues.Count <= 0)
                return;

            // Finds the entry by comparing Key with ==; a device that is not in the list is
            // ignored.
            var kv = _sensorValues.FirstOrDefault(
                (KeyValueNotify<bool> kv2) => kv2.Key == dev);

            if (kv == null)
                return;

            kv.Value = (dev.ConnectionStatus == dravivioDeviceConnectionStatus.Connected);
        }

        void ReloadSensors()
        {
            var allDevices = _deviceManager.Devices;
            var trainerDevice = _deviceManager.Trainer?.ResistanceContorollerDevice;

            // OrderBy on a bool puts false before true, so the trainer's resistance-controller
            // device sorts last and the others sort by name; for example, a trainer named Alpha
            // beside HR and Cadence gives Cadence, HR, Alpha. With no trainer, trainerDevice is
            // null and no device is singled out.
            SensorValues = allDevices.OrderBy(
                (dravivioDevice d) => (d == trainerDevice)).ThenBy(d => d.Name).Select(
                (dravivioDevice d) => new KeyValueNotify<bool>(d, (d.ConnectionStatus == dravivioDeviceConnectionStatus.Connected))).ToList();
        }
    }
}
