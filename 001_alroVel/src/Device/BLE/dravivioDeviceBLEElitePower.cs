using alroVel.Device.PageReader.BLE;
using alroVel.Device.Trainer;

namespace alroVel.Device.BLE
{
    /// <summary>
    /// Elite trainer of the ELITE_POWER1 class: braked like the smart Elite, but its speed comes from
    /// the standard speed and cadence service, so the Elite roller geometry is not applied.
    /// </summary>
    public class dravivioDeviceBLEElitePower : dravivioDeviceBLEElite
    {
        public dravivioDeviceBLEElitePower(dravivioTrainerType trainerType, writeAction writeMethod, FinishCommandWithResultDelegate commandMethod, dravivioIBleDevice controlledDevice, recordAction recMthod)
            : base(trainerType, writeMethod, commandMethod, controlledDevice, recMthod)
        {
        }

        protected override void SetUpEliteSpeedReader(dravivioDeviceBleComboReader reader)
        {
        }
    }
}
