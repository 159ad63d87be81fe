/*
 * Connects a Kettler trainer over WinBLE and exposes its remote-control actions. SetupController
 * creates the Kettler controller with the trainer type from devInfo and subscribes to its action
 * event. Each action is then re-raised through this device's weak event, with the device itself as
 * sender.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    public class dravivioDeviceWinBleKettler : dravivioDeviceWinBle, dravivioIDeviceRemoteControl
    {

        #region dravivioIDeviceRemoteControl Members
        /// <summary>
        /// Handlers are kept in a weak event wrapper; the public event only forwards add and remove
        /// to it.
        /// </summary>
        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;
        public event RemoteControlAction onRemoteControlAction {
            add { _onRemoteControlAction += value; }
            remove { _onRemoteControlAction -= value; }
        }

        #endregion

        public dravivioDeviceWinBleKettler()
            : base() { }

        public dravivioDeviceWinBleKettler(dravivioDeviceWinBleInfo info)
            : base(info) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEKettler(devInfo.RepresentedTrainerInfo, WriteData, this.FinishCommandWithResult, this, RecordValue);

            (_controller as dravivioDeviceBLEKettler).onRemoteControlAction += new RemoteControlAction(dravivioDeviceBlueGigaKettler_onRemoteControlAction);
        }

        void dravivioDeviceBlueGigaKettler_onRemoteControlAction(dravivioIDeviceRemoteControl remControl, RemoteControlActionType action) {
            CallEvent(_onRemoteControlAction, this, action);
        }
    }
}
