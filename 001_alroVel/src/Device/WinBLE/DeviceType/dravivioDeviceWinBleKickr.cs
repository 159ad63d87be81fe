/*
 * Binds a WinBLE device to the Wahoo KICKR controller with this device's write, command-finish and
 * value-recording callbacks, passing null for the controller's last argument. ToString shows a
 * fixed label until a trainer type is assigned.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    public class dravivioDeviceWinBleKickr : dravivioDeviceWinBle
    {
        public dravivioDeviceWinBleKickr()
            : base() { }

        public dravivioDeviceWinBleKickr(dravivioDeviceWinBleInfo info)
            : base(info) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBleKickr(WriteData, this.FinishCommandWithResult, this, RecordValue, null);
        }

        public override string ToString() {

            if (devInfo.RepresentedTrainerInfo == null)
                return "BLE Wahoo KICKR";
            else
                return base.ToString();

        }
    }
}
