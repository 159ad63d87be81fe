/*
 * Presents a BLE remote control. The controller's action events are re-raised with this device as
 * sender, and connection status is computed from the service controllers instead of the base
 * logic.
 */
using alroVel.Device.BLE;
using System.Linq;

namespace alroVel.Device.WinBLE.DeviceType
{
    public class dravivioDeviceWinBleRemoteControl : dravivioDeviceWinBle, dravivioIDeviceRemoteControl
    {
        #region dravivioIDeviceRemoteControl Members
        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;
        public event RemoteControlAction onRemoteControlAction {
            add { _onRemoteControlAction += value; }
            remove { _onRemoteControlAction -= value; } 
        }

        #endregion

        public override dravivioDeviceConnectionStatus ConnectionStatus {
            get {
                // Only service controllers reporting IsInited count, and with none the device is
                // Disconnected. Whether it is Connected or still Connecting depends only on the
                // first inited controller's notification state, in the dictionary's enumeration
                // order.
                dravivioDeviceWinBLEServiceController[] sc = serviceControlers.Values.ToArray().Where(obj => obj.IsInited).ToArray();
                if (sc.Length == 0)
                    return dravivioDeviceConnectionStatus.Disconnected;
                if (!sc[0].IsServiceNotifying)
                    return dravivioDeviceConnectionStatus.Connecting;

                return dravivioDeviceConnectionStatus.Connected;
            }
        }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLERemoteControl(WriteData, this.FinishCommandWithResult, this, RecordValue, null);
            (_controller as dravivioDeviceBLERemoteControl).onRemoteControlAction += new RemoteControlAction(dravivioDeviceWinBleRemoteControl_onRemoteControlAction);
        }

        /// <summary>
        /// Forwards each action through the weak event, with this device instead of the controller
        /// as the sender argument.
        /// </summary>
        void dravivioDeviceWinBleRemoteControl_onRemoteControlAction(dravivioIDeviceRemoteControl remControl, RemoteControlActionType action) {
            CallEvent(_onRemoteControlAction, this, action);
        }

        public dravivioDeviceWinBleRemoteControl()
            : base() { }

        public dravivioDeviceWinBleRemoteControl(dravivioDeviceWinBleInfo info)
            : base(info) { }

        public override string ToString() {
            return "BLE RemoteControl";
        }
    }
}
