/*
 * Binds a WinBLE device to the TalroDor PowerBeam controller with this device's write,
 * command-finish and value-recording callbacks and a null last argument. The manager creates this
 * class for both the PowerBeam and Hammer/Magnus trainer classes, and ToString shows a fixed label
 * until a trainer type is set.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.WinBLE.DeviceType
{
    /// <summary>
    /// TalroDor PowerBeam trainer, also used for the Hammer/Magnus class.
    /// </summary>
    public class dravivioDeviceWinBlePowerBeam : dravivioDeviceWinBle
    {
        public dravivioDeviceWinBlePowerBeam()
            : base() { }

        public dravivioDeviceWinBlePowerBeam(dravivioDeviceWinBleInfo info)
            : base(info) { }

        protected override void SetupController() {
            _controller = new dravivioDeviceBLEPowerBeam(WriteData, this.FinishCommandWithResult, this, RecordValue, null);
        }

        public override string ToString() {

            if (devInfo.RepresentedTrainerInfo == null)
                return "BLE TalroDor PowerBeam";
            else
                return base.ToString();

        }
    }
}
