/*
 * Holds network devices that the user adds by address, since nothing is discovered here. Only
 * Cyclus2 infos are turned into devices, and each info at most once. A one-second timer calls
 * Connect on every listed device, so an IP device that failed or dropped keeps being retried until
 * it is destroyed.
 */
using alroVel.Device.IP.Cyclus2;
using alroVel.Device.Trainer;
using alroVel.Threading;
using System.Xml.Serialization;

namespace alroVel.Device.IP
{
    /// <summary>
    /// Devices on the local network. They are not discovered: the user enters an address, so a
    /// device comes only from CreateTrainer or a saved configuration. Devices are asked to
    /// (re)connect every second.
    /// </summary>
    [XmlRoot("DeviceManager")]
    public class dravivioDeviceIPManager : dravivioDeviceManager
    {
        private OneTickTimer connectTimer;

        public dravivioDeviceIPManager()
        {
            // Already connected or connecting IP devices return from Connect without a new
            // attempt, so ticking all of them each second only retries the others.
            connectTimer = new OneTickTimer(ConnectDevices, 1000);
            connectTimer.Start(0);
        }

        private void ConnectDevices(object state)
        {
            // A snapshot, so devices added or destroyed during a tick do not disturb the loop.
            foreach (var dev in internalDeviceList.ToArray())
                dev.Connect();
        }

        public override dravivioDeviceInfo[] DiscoveredDevices => new dravivioDeviceInfo[0];

        public override dravivioDeviceInfo[] DiscoveredTrainers => new dravivioDeviceInfo[0];

        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            var info = DeviceInfo as dravivioDeviceInfoCyclus2;
            // Any other info type, or an info that already has a device, gives null and nothing is
            // added.
            if (info == null || IsDeviceCreated(info))
                return null;
            var dev = new dravivioDeviceCyclus2(info);
            internalDeviceList.Add(dev);
            return dev;
        }

        /// <summary>
        /// The trainer type comes with the info (dravivioDeviceInfoCyclus2.CreateNewDevice).
        /// </summary>
        public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo)
        {
            var info = DeviceInfo as dravivioDeviceInfoCyclus2;
            if (info == null)
                return null;
            // An info that arrives without a trainer type gets the manager's discoverTrainerType.
            if (info.RepresentedTrainerInfo == null)
                info.RepresentedTrainerInfo = discoverTrainerType;
            var dev = CreateDevice(info);
            // TrainerAdded fires only when a new device was created, not for a duplicate info.
            if (dev != null)
                CallEvent(_TrainerAdded, this, dev, info.RepresentedTrainerInfo);
            return dev;
        }

        public override bool DestroyDevice(dravivioDevice dev)
        {
            if (!internalDeviceList.Contains(dev))
                return false;
            // Disconnected first, so the connection is closed before the device leaves the list
            // and the reconnect timer stops reaching it.
            dev.Disconnect();
            return internalDeviceList.Remove(dev);
        }

        public override void Dispose()
        {
            // The reconnect timer is disposed before the base manager is disposed.
            if (connectTimer != null)
            {
                connectTimer.Dispose();
                connectTimer = null;
            }
            base.Dispose();
        }
    }
}
