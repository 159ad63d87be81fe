/*
 * Binds a WinBLE device to the Kinetic InRide controller with this device's write, command-finish
 * and value-recording callbacks, passing null as the last argument. ToString shows a fixed label
 * until a trainer type is assigned.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    public class dravivioDeviceWinBleKineticInRide : dravivioDeviceWinBle
    {
        public dravivioDeviceWinBleKineticInRide()
            : base() { }

        public dravivioDeviceWinBleKineticInRide(dravivioDeviceWinBleInfo info)
            : base(info) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEKineticInRide(WriteData, this.FinishCommandWithResult, this, RecordValue, null);
        }

        public override string ToString() {

            if (devInfo.RepresentedTrainerInfo == null)
                return "BLE Kinetic InRide";
            else
                return base.ToString();
        }
    }
}
