/*
 * Binds a WinBLE device to the Elite controller, passing it the trainer type held in devInfo
 * together with this device's write, command-finish and value-recording callbacks.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    public class dravivioDeviceWinBleElite : dravivioDeviceWinBle
    {
        public dravivioDeviceWinBleElite()
            : base() { }

        public dravivioDeviceWinBleElite(dravivioDeviceWinBleInfo info)
            : base(info) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEElite(devInfo.RepresentedTrainerInfo, WriteData, this.FinishCommandWithResult, this, RecordValue);
        }
    }
}
