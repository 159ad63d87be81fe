/*
 * Gives this device a dravivioDeviceBLEElitePower controller. SetupController builds it from the
 * trainer info in devInfo, this device as the BLE device, and its write, finish-command and record
 * methods.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Elite trainer of the ELITE_POWER1 class.
    /// </summary>
    public class dravivioDeviceBlueGigaElitePower : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBlueGigaElitePower(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEElitePower(devInfo.RepresentedTrainerInfo, WriteData, FinishCommandWithResult, this, RecordValue);
        }
    }
}
