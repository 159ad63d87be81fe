/*
 * Gives this device a dravivioDeviceBLEIC400 controller, built in SetupController from this
 * device, its write, finish-command and record methods, and null as the last argument.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// TalroDor Phantom 5 / IC400 trainer.
    /// </summary>
    public class dravivioDeviceBlueGigaIC400 : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBlueGigaIC400(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEIC400(WriteData, FinishCommandWithResult, this, RecordValue, null);
        }
    }
}
