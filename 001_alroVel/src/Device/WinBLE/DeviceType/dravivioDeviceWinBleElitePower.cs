/*
 * Binds a WinBLE device to the Elite power controller, which gets the trainer type from devInfo
 * and this device's callbacks for writing data, finishing commands and recording values.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    public class dravivioDeviceWinBleElitePower : dravivioDeviceWinBle
    {
        public dravivioDeviceWinBleElitePower()
            : base() { }

        public dravivioDeviceWinBleElitePower(dravivioDeviceWinBleInfo info)
            : base(info) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEElitePower(devInfo.RepresentedTrainerInfo, WriteData, this.FinishCommandWithResult, this, RecordValue);
        }
    }
}
