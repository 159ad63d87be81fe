/*
 * Gives the Elite device a dravivioDeviceBLEElite controller, built in SetupController from the
 * trainer info in devInfo, this device, and its write, finish-command and record methods.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Elite smart trainer.
    /// </summary>
    public class dravivioDeviceBlueGigaElite : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBlueGigaElite(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEElite(devInfo.RepresentedTrainerInfo, WriteData, FinishCommandWithResult, this, RecordValue);
        }
    }
}
