/*
 * Binds a WinBLE device to the Kinetic Smart controller with this device's write, command-finish
 * and value-recording callbacks and a null last argument. The class has default internal access,
 * so only its own assembly can create it.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    class dravivioDeviceWinBleKineticSmart : dravivioDeviceWinBle
    {
        public dravivioDeviceWinBleKineticSmart()
            : base() { }

        public dravivioDeviceWinBleKineticSmart(dravivioDeviceWinBleInfo info)
            : base(info) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEKineticSmart(WriteData, this.FinishCommandWithResult, this, RecordValue, null);
        }

        public override string ToString() {

            if (devInfo.RepresentedTrainerInfo == null)
                return "BLE Kinetic Smart";
            else
                return base.ToString();
        }
    }
}
