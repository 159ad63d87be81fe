/*
 * Wraps the BLE Kettler controller and relays its button presses as this device's own remote
 * control events. SetupController creates the controller and subscribes to it. The handler
 * re-raises each action with this device, not the controller, as the sender.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Kettler trainer; its buttons act as a remote control.
    /// </summary>
    public class dravivioDeviceBlueGigaKettler : dravivioDeviceBlueGiga, dravivioIDeviceRemoteControl
    {
        /// <summary>
        /// Weak event storage; the public event's add and remove only forward to it.
        /// </summary>
        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;
        public event RemoteControlAction onRemoteControlAction
        {
            add { _onRemoteControlAction += value; }
            remove { _onRemoteControlAction -= value; }
        }

        public dravivioDeviceBlueGigaKettler(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEKettler(devInfo.RepresentedTrainerInfo, WriteData, FinishCommandWithResult, this, RecordValue);
            ((dravivioDeviceBLEKettler)_controller).onRemoteControlAction += Controller_onRemoteControlAction;
        }

        private void Controller_onRemoteControlAction(dravivioIDeviceRemoteControl remControl, RemoteControlActionType action)
        {
            CallEvent(_onRemoteControlAction, this, action);
        }
    }
}
