/*
 * Pairs a device info, and optionally its device, with a Selected flag that notifies bindings when
 * it changes.
 */
using Caliburn.Micro;
using alroVel.Device;

namespace EvriNia.Settings.Bike
{
    public class SelectedSensorViewModel : PropertyChangedBase
    {
        bool _selected;

        /// <summary>
        /// Built from info alone, so Device stays null.
        /// </summary>
        public SelectedSensorViewModel(dravivioDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        public SelectedSensorViewModel(dravivioDevice device)
        {
            Device = device;
            // The device's own info is taken, so DeviceInfo is set in both constructors.
            DeviceInfo = device.DeviceInfo;
        }

        public dravivioDevice Device
        {
            get;
            set;
        }

        public dravivioDeviceInfo DeviceInfo
        {
            get;
            set;
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                NotifyOfPropertyChange();
            }
        }
    }
}
