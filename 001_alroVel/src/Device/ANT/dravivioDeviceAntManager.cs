using System.Xml.Serialization;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// Devices on ANT USB sticks. It follows the sticks that dravivioDeviceAntHWSource finds; with
    /// no stick plugged in it has nothing to do.
    /// </summary>
    [XmlRoot("DeviceManager")]
    public class dravivioDeviceAntManager : dravivioDeviceManager
    {
        private readonly dravivioDeviceAntHWSource hwSource;

        public dravivioDeviceAntManager()
        {
            hwSource = dravivioDeviceAntHWSource.MainInstance;
            hwSource.StickInserted += HwSource_StickInserted;
            hwSource.StickEjected += HwSource_StickEjected;
        }

        protected dravivioWeakEvent<dravivioDeviceManagerAction> _ANTStickInserted = new dravivioWeakEvent<dravivioDeviceManagerAction>();
        public event dravivioDeviceManagerAction ANTStickInserted
        {
            add { _ANTStickInserted += value; }
            remove { _ANTStickInserted -= value; }
        }

        protected dravivioWeakEvent<dravivioDeviceManagerAction> _ANTStickRemoved = new dravivioWeakEvent<dravivioDeviceManagerAction>();
        public event dravivioDeviceManagerAction ANTStickRemoved
        {
            add { _ANTStickRemoved += value; }
            remove { _ANTStickRemoved -= value; }
        }

        public override dravivioDeviceInfo[] DiscoveredDevices => new dravivioDeviceInfo[0];

        public override dravivioDeviceInfo[] DiscoveredTrainers => new dravivioDeviceInfo[0];

        [XmlIgnore]
        public int ANTSticksCount => hwSource.SticksCount;

        private void HwSource_StickInserted()
        {
            CallEvent(_ANTStickInserted, this);
        }

        private void HwSource_StickEjected()
        {
            CallEvent(_ANTStickRemoved, this);
        }

        public override void Dispose()
        {
            hwSource.StickInserted -= HwSource_StickInserted;
            hwSource.StickEjected -= HwSource_StickEjected;
            base.Dispose();
        }
    }
}
