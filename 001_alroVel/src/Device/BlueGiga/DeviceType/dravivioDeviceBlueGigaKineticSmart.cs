/*
 * Gives this device a dravivioDeviceBLEKineticSmart controller, built in SetupController from this
 * device, its write, finish-command and record methods, and null last.
 */
using alroVel.Device.BLE;
using alroVel.Device.Command;

namespace alroVel.Device.BlueGiga.DeviceType
{
    /// <summary>
    /// Kinetic Smart Control trainer.
    /// </summary>
    public class dravivioDeviceBlueGigaKineticSmart : dravivioDeviceBlueGiga
    {
        public dravivioDeviceBlueGigaKineticSmart(dravivioDeviceInfoBlueGiga info)
            : base(info)
        {
        }

        protected override void SetupController()
        {
            _controller = new dravivioDeviceBLEKineticSmart(WriteData, FinishCommandWithResult, this, RecordValue, null);
        }
    }
}
