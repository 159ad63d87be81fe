/*
 * Presents the SRM trainer's keys as this device's remote control. SetupController creates a
 * dravivioDeviceBLESrmTrainer and subscribes to its action event. The handler passes each action
 * on with this device, not the controller, as the sender.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// SRM trainer; its keys act as a remote control.
    /// </summary>
    public class dravivioDeviceBlueGigaSrmTrainer : dravivioDeviceBlueGiga, dravivioIDeviceRemoteControl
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

        public dravivioDeviceBlueGigaSrmTrainer(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLESrmTrainer(WriteData, FinishCommandWithResult, this, RecordValue);
            ((dravivioDeviceBLESrmTrainer)_controller).onRemoteControlAction += Controller_onRemoteControlAction;
        }

        private void Controller_onRemoteControlAction(dravivioIDeviceRemoteControl remControl, RemoteControlActionType action)
        {
            CallEvent(_onRemoteControlAction, this, action);
        }
    }
}
