/*
 * Presents a dravivioDeviceBLERemoteControl controller as this device's remote control.
 * SetupController creates the controller and subscribes to its action event. The handler passes
 * each action on with this device as the sender.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Handlebar remote control.
    /// </summary>
    public class dravivioDeviceBlueGigaRemoteControl : dravivioDeviceBlueGiga, dravivioIDeviceRemoteControl
    {
        /// <summary>
        /// Handlers live in this weak event; the public event only forwards add and remove to it.
        /// </summary>
        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;
        public event RemoteControlAction onRemoteControlAction
        {
            add { _onRemoteControlAction += value; }
            remove { _onRemoteControlAction -= value; }
        }

        public dravivioDeviceBlueGigaRemoteControl(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLERemoteControl(WriteData, FinishCommandWithResult, this, RecordValue, null);
            ((dravivioDeviceBLERemoteControl)_controller).onRemoteControlAction += Controller_onRemoteControlAction;
        }

        private void Controller_onRemoteControlAction(dravivioIDeviceRemoteControl remControl, RemoteControlActionType action)
        {
            CallEvent(_onRemoteControlAction, this, action);
        }
    }
}
