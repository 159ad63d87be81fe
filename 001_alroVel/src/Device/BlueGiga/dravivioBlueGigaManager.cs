/*
 * Manages Bluetooth LE sensors and trainers through the shared dravivioBlueGigaHWController
 * instance. It listens to the controller's discovery, scan-finished and accessibility events, and
 * a one-second timer asks every managed device to connect. A scan runs either for sensors or for
 * one chosen trainer type, set by ScanForNewDevices or ScanForNewTrainers through scanDevices and
 * discoverTrainerType. Discovered infos pass service-GUID filters into separate lists, and
 * CreateDevice or CreateTrainer turn a listed info into a device object, hook its pairing request
 * and raise the add events. scanInProgress is set by the scan methods, cleared by hw_ScanFinished,
 * and pauses the connect loop meanwhile.
 */
using System;
using alroVel.Device.BLE;
using alroVel.Device.BlueGiga.DeviceType;
using log4net;
using System.Reflection;
using alroVel.Device.Trainer;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.BlueGiga
{

    public class dravivioBlueGigaManager:dravivioDeviceManager
    {
        /// <summary>
        /// Holds the handlers of BlueGigaInsertedOrEjected; the event's accessors only forward to
        /// it, and hw_AccessibleChanged raises it through CallEvent with no arguments.
        /// </summary>
        private dravivioWeakEvent<Action> _inserted;
        public event Action BlueGigaInsertedOrEjected
        {
            add
            {
                _inserted += value;
            }
            remove
            {
                _inserted -= value;
            }
        }

        /// <summary>
        /// Read straight from the controller on each access, so it can differ from the state at the
        /// last BlueGigaInsertedOrEjected notification.
        /// </summary>
        public bool IsBlueGigaInserted { get { return hw.IsAccessible; } }

        /// <summary>
        /// The singleton is shared, so the constructor subscribes to its events and Dispose must
        /// unsubscribe them again.
        /// </summary>
        private dravivioBlueGigaHWController hw = dravivioBlueGigaHWController.Instance;
        private dravivioCollectionNotificator<dravivioDeviceBlueGiga> devices = new dravivioCollectionNotificator<dravivioDeviceBlueGiga>();
        /// <summary>
        /// Filled only during a sensor scan and cleared when the next one starts; once Initialized
        /// is true, CreateDevice accepts only infos found in this list.
        /// </summary>
        private List<dravivioDeviceInfoBlueGiga> discoveredSensors = new List<dravivioDeviceInfoBlueGiga>();
        /// <summary>
        /// Filled only during a trainer scan for discoverTrainerType and cleared when the next one
        /// starts; once Initialized is true, CreateTrainer accepts only infos found here.
        /// </summary>
        private List<dravivioDeviceInfoBlueGiga> discoveredTrainers = new List<dravivioDeviceInfoBlueGiga>();
        /// <summary>
        /// Set to null by Dispose, and both scan methods check for null to refuse scanning after
        /// disposal.
        /// </summary>
        System.Threading.Timer tmrLoop;

        public dravivioBlueGigaManager()
        {
            hw.ScanFinished += hw_ScanFinished;
            hw.AccessibleChanged += hw_AccessibleChanged;
            hw.DeviceDiscovered += hw_DeviceDiscovered;
            // A due time of 0 and a period of 1000 ms make ManagerLoop run at once and then every
            // second on a thread-pool thread.
            tmrLoop = new System.Threading.Timer(ManagerLoop, null, 0, 1000);
        }

        public void CheckHwOneTime()
        {
            hw.CheckHwOneTime();
        }
        public void CheckHwEnabled()
        {
            hw.CheckHwEnable(true);
        }

        /// <summary>
        /// The bool argument is ignored; listeners get no value and read IsBlueGigaInserted, which
        /// queries the controller again.
        /// </summary>
        private void hw_AccessibleChanged(bool value)
        {
            CallEvent(_inserted);
            this.OnPropertyChanged(() => IsBlueGigaInserted);
        }

        /// <summary>
        /// Set while a tick is still connecting devices, so a tick that fires before the previous
        /// one ends returns at once instead of starting a second pass.
        /// </summary>
        bool recurze = false;
        void ManagerLoop(object state)
        {
            if (recurze)
                return;
            // Scan methods disconnect devices before starting a scan, and this check keeps the
            // loop from reconnecting them until hw_ScanFinished or a failed BeginScan clears
            // scanInProgress.
            if (scanInProgress)
                return;
            recurze = true;
            
            lock (internalDeviceList)
            {
                // Connect is called on every listed device each tick, whatever its current
                // connection status.
                foreach (var i in internalDeviceList.ToArray())
                {
                    ((dravivioDeviceBlueGiga)i).Connect();
                }
            }
            recurze = false;
        }
        
        /// <summary>
        /// Returns false and does nothing for a device not in this manager's list; otherwise it
        /// removes the passkey handler before Destroy, so the destroyed device no longer reaches
        /// BleDevice_PairingPasskeyRequest.
        /// </summary>
        public override bool DestroyDevice(dravivioDevice dev)
        {
            lock (internalDeviceList)
            {
                if (!internalDeviceList.Contains(dev))
                    return false;
                dravivioDeviceBlueGiga d = (dravivioDeviceBlueGiga)dev;
                d.PairingPasskeyRequest -= BleDevice_PairingPasskeyRequest;
                d.Destroy();
                internalDeviceList.Remove(dev);

                return true;
            }
        }
        private static log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        /// <summary>
        /// Creates the device without checking the discovered lists or duplicate IDs; an info whose
        /// Services contains GUID_REMOTECONTROL by exact comparison gets the remote-control
        /// subclass, any other gets the base BLE device.
        /// </summary>
        public dravivioDeviceBlueGiga CreateDeviceManually(dravivioDeviceInfoBlueGiga bleInfo)
        {
            dravivioDeviceBlueGiga ret=null;
            if (bleInfo.Services.Where(s => s.CompareTo(BleApi.GUID_REMOTECONTROL) == 0).Count() == 0)
                ret = new dravivioDeviceBlueGiga(bleInfo);
            else
                ret = new dravivioDeviceBlueGigaRemoteControl(bleInfo);
            internalDeviceList.Add(ret);
            ret.PairingPasskeyRequest += BleDevice_PairingPasskeyRequest;
            CallEvent(_DeviceAdded, ret);
            return ret;
        }
        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            dravivioDeviceInfoBlueGiga deviceInfo = DeviceInfo as dravivioDeviceInfoBlueGiga;
            if (deviceInfo == null)
                return null;
            // Before Initialized is true, any BLE info is accepted; afterwards only infos from the
            // latest sensor scan, matched by Contains on the info object.
            if (!discoveredSensors.Contains(DeviceInfo) && Initialized)
                return null;
            // An existing device with the same DeviceID.IDValue makes this return null, so an ID
            // never gets a second sensor device through this path.
            if (internalDeviceList.Count(obj => obj.DeviceInfo.DeviceID.IDValue == DeviceInfo.DeviceID.IDValue) > 0)
                return null;
            return CreateDeviceManually(deviceInfo);   
        }

        public override void StopScanningDevices()
        {
            base.StopScanningDevices();
            // scanInProgress stays true here; it is cleared when the controller raises
            // ScanFinished.
            hw.StopScan();

        }
        public override void StopScanningTrainers()
        {
            base.StopScanningTrainers();
            hw.StopScan();
        }
        public override void Dispose()
        {
            base.Dispose();
            if (tmrLoop != null)
            {
                hw.DeviceDiscovered -= hw_DeviceDiscovered;
                hw.ScanFinished -= hw_ScanFinished;
                hw.AccessibleChanged -= hw_AccessibleChanged;
                tmrLoop.Dispose();
                tmrLoop=null;
            }
        }

        /// <summary>
        /// Skips infos for which IsDeviceCreated is true; otherwise scanDevices, set by the scan
        /// that was started last, chooses which filter runs and which list and event receive the
        /// info.
        /// </summary>
        private void hw_DeviceDiscovered(dravivioDeviceInfoBlueGiga value)
        {
            if (IsDeviceCreated(value))
                return;
            if (scanDevices)
            {
                if (CheckScanSensorsFilter(value))
                {
                    discoveredSensors.Add(value);
                    CallEvent(_NewDeviceDiscovered, value);
                }
            }
            else
            {
                if (CheckScanTrainerFilter(value))
                {
                    discoveredTrainers.Add(value);
                    CallEvent(_NewTrainerDiscovered, value);
                }
            }
        }

        /// <summary>
        /// Unlike CreateDevice, an existing device with the same ID is destroyed and replaced. The
        /// subclass is chosen from discoverTrainerType, the type given to the last
        /// ScanForNewTrainers call, not from the info, so the info should come from that scan.
        /// </summary>
        public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo)
        {
            dravivioDeviceInfoBlueGiga deviceInfo = DeviceInfo as dravivioDeviceInfoBlueGiga;
            if (deviceInfo == null)
                return null;
            if (!discoveredTrainers.Contains(DeviceInfo) && Initialized)
                return null;

            dravivioDevice oldDev = internalDeviceList.FirstOrDefault(obj => obj.DeviceInfo.DeviceID.IDValue == DeviceInfo.DeviceID.IDValue);
            if (oldDev != null)
                DestroyDevice(oldDev);
            dravivioDeviceBlueGiga ret = null;
            // Stamps the scanned trainer type onto the info, so the created device and the error
            // log below see the same type.
            deviceInfo.RepresentedTrainerInfo = discoverTrainerType;
            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1)
                ret = new dravivioDeviceBlueGigaElite(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1)
                ret = new dravivioDeviceBlueGigaElitePower(deviceInfo);
            else if ((discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_POWERBEAM)||(discoverTrainerType.TrainerClass==dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS))
                ret = new dravivioDeviceBlueGigaPowerBeam(deviceInfo);
            else if (discoverTrainerType.TrainerClass==dravivioTrainerTypeClass.SRM_TRAINER)
                ret = new dravivioDeviceBlueGigaSrmTrainer(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_PHANTOM5)
                ret = new dravivioDeviceBlueGigaIC400(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.WAHOO_SMART1)
                ret = new dravivioDeviceBlueGigaKickr(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.BRARELIO_SMART1)
                ret = new dravivioDeviceBrarelioFECTrainer(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_INRIDE)
                ret = new dravivioDeviceBlueGigaKineticInRide(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_BLE)
                ret = new dravivioDeviceBlueGigaKettler(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_SMART)
                ret = new dravivioDeviceBlueGigaKineticSmart(deviceInfo);
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL)
            {
                ret = new dravivioDeviceBlueGiga(deviceInfo);
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL)
                ret = new dravivioDeviceBlueGiga(deviceInfo);
            else
            {
                // RepresentedTrainerInfo is the same object as discoverTrainerType after the
                // assignment above, so the log names the requested type.
                log.Error("Unsupported device class should be created -" + DeviceInfo.RepresentedTrainerInfo.Name);
                return null;
            }
            internalDeviceList.Add(ret);
            ret.PairingPasskeyRequest += BleDevice_PairingPasskeyRequest;
            // Listeners get TrainerAdded, with the manager, device and trainer type, before the
            // generic DeviceAdded.
            CallEvent(_TrainerAdded, this, ret, discoverTrainerType);
            CallEvent(_DeviceAdded, ret);
            return ret;
        }


        /// <summary>
        /// Combines the first two bytes of ToByteArray, the first as the high byte; for example
        /// bytes 0x12 and 0x34 give 0x1234, which is 4660.
        /// </summary>
        public static ushort GetGuidSHortID(Guid g)
        {
            byte[] b = g.ToByteArray();
            return (ushort)( (b[0] * 256) + b[1]);
        }
        /// <summary>
        /// Bytes are unsigned, so a maximum of 0 over bytes 2 to 5 means all four are zero; only
        /// then is the GUID compared by its 16-bit value.
        /// </summary>
        public static bool IsShortID(Guid g)
        {
            byte[] b = g.ToByteArray();
            return (b.Skip(2).Take(4).Max() == 0);
        }
        /// <summary>
        /// No service is required, so any discovered device passes unless it advertises the
        /// GUID_POWERBEAM or GUID_KICKER service.
        /// </summary>
        private bool CheckScanSensorsFilter(dravivioDeviceInfoBlueGiga devInfo)
        {
            return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER });
        }
        /// <summary>
        /// Each trainer class has its own required and banned services, and some also check the
        /// advertised name; a null trainer type, or a class not handled here, rejects every device.
        /// </summary>
        private bool CheckScanTrainerFilter(dravivioDeviceInfoBlueGiga devInfo)
        {
            if (discoverTrainerType == null)
                return false;

            if ((discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_PHANTOM5)||(discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_POWERBEAM)||(discoverTrainerType.TrainerClass==dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS))
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_POWER, BleApi.GUID_POWERBEAM }, new Guid[] { BleApi.GUID_REMOTECONTROL, BleApi.GUID_KICKER });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.SRM_TRAINER)
            {
                // Case-insensitive substring test, so any advertised name containing SRM passes
                // this step.
                if (!devInfo.Name.ToUpper().Contains("SRM"))
                    return false;
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BleApi.GUID_REMOTECONTROL,BleApi.GUID_KICKER});
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.BRARELIO_SMART1)
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_POWER }, new Guid[] { BleApi.GUID_REMOTECONTROL, BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.WAHOO_SMART1)
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_POWER }, new Guid[] { BleApi.GUID_REMOTECONTROL, BleApi.GUID_POWERBEAM });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL)
            {
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BleApi.GUID_POWERBEAM,BleApi.GUID_KICKER});
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_INRIDE)
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE }, new Guid[] {});
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_BLE)
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_KETTLER_Service }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_SMART)
            {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_KINETIC_SMART_POWERSERVICE }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1)
            {
		// The whole advertised name must equal the type's blename parameter, ignoring case; no
		// service is required or banned afterwards.
		if (devInfo.Name.ToUpper() != discoverTrainerType.GetParameter("blename").ToUpper())
			return false;
                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { });
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1)
            {
                // Same name check as above, but the device must also advertise GUID_ELITE_TRAINER.
                if (devInfo.Name.ToUpper() != discoverTrainerType.GetParameter("blename").ToUpper())
			return false;
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_ELITE_TRAINER }, new Guid[] {});
            }
            else if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL)
            {
                if (CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER, BleApi.GUID_REMOTECONTROL }))
                    return true;
                return false;
            }
            return false;
            
        }
        /// <summary>
        /// Returns true only if every required service is found in devInfo.Services and no banned
        /// one is; two empty arrays let every device pass. For a filter GUID with a short ID, each
        /// advertised GUID is reduced to its first two bytes too, so any advertised GUID starting
        /// with the same two bytes matches; other filter GUIDs need an exact match.
        /// </summary>
        private bool CheckScanFilter(dravivioDeviceInfoBlueGiga devInfo, Guid[] requiredServises, Guid[] bannedServices)
        {
            foreach (var s in requiredServises)
            {
                byte[] b = s.ToByteArray();
                if (IsShortID(s))
                {
                    ushort sID = GetGuidSHortID(s);

                    if (devInfo.Services.Count(obj => GetGuidSHortID(obj).CompareTo(sID) == 0) == 0)
                        return false;
                }
                else
                {
                    if (devInfo.Services.Count(obj => obj.CompareTo(s) == 0) == 0)
                        return false;
                }


            }
            foreach (var s in bannedServices)
            {
                byte[] b = s.ToByteArray();
                if (IsShortID(s))
                {
                    ushort sID = GetGuidSHortID(s);
                    if (devInfo.Services.Count(obj => GetGuidSHortID(obj).CompareTo(sID) == 0) > 0)
                        return false;
                }
                else
                {
                    if (devInfo.Services.Count(obj => obj.CompareTo(s) == 0) > 0)
                        return false;
                }
            }
            return true;
        }

        private bool scanDevices = false;
        private bool scanInProgress = false;

        public override bool ScanInProgress
        {
            get { return scanInProgress; }
        }

        /// <summary>
        /// Raises a finish event only for a scan started here, choosing the device or trainer event
        /// from scanDevices, and clears the flag first so a repeated ScanFinished is ignored.
        /// </summary>
        void hw_ScanFinished()
        {
            if (scanInProgress)
            {
                scanInProgress = false;
                if (scanDevices)
                {
                    CallEvent(_DeviceDiscoverFinished, this);
                }
                else
                {
                    CallEvent(_TrainerDiscoverFinished, this);
                }
            }

        }
        /// <summary>
        /// Returns false while a scan runs or after Dispose. scanInProgress is set before devices
        /// are disconnected so ManagerLoop stops reconnecting them; if BeginScan returns false the
        /// flag drops back and the loop resumes connecting.
        /// </summary>
        public override bool ScanForNewDevices()
        {
            if ((scanInProgress)||(tmrLoop==null))
                return false;

            scanDevices = true;
            discoveredSensors.Clear();
            // This local array hides the devices field of the same name; it is a snapshot copied
            // under the list lock.
            dravivioDevice[] devices = null;
            lock (internalDeviceList)
            {
                devices = internalDeviceList.ToArray();
            }
            scanInProgress = true;
            foreach (var i in devices)
            {
                if (i.ConnectionStatus != dravivioDeviceConnectionStatus.Disconnected)
                    i.Disconnect();
            }
            scanInProgress = hw.BeginScan();
            return scanInProgress;
        }

        public override dravivioDeviceInfo[] DiscoveredTrainers
        {
            get
            {
                return discoveredTrainers.ToArray();
            }
        }

        public override dravivioDeviceInfo[] DiscoveredDevices
        {
            get
            {
                return discoveredSensors.ToArray();
            }
        }

        /// <summary>
        /// Runs every already managed device's info through hw_DeviceDiscovered, which uses the
        /// filter chosen by scanDevices and discoverTrainerType at call time.
        /// </summary>
        void CheckLocalScan()
        {
            foreach (dravivioDeviceBlueGiga dev in internalDeviceList.ToArray())
                hw_DeviceDiscovered((dravivioDeviceInfoBlueGiga)dev.DeviceInfo);
        }
        public override bool ScanForNewTrainers(dravivioTrainerType trainerInfo)
        {
            if ((scanInProgress)||(tmrLoop==null))
            {
                return false;
            }
            // Only trainer types whose class lists the WinBLE interface can be scanned by this
            // manager.
            if (!trainerInfo.TrainerClass.Interfaces.Contains(dravivioDeviceConnectionInterface.WinBLE))
            {
                return false;
            }

            scanDevices = false;
            // The trainer type and the cleared list must be set before CheckLocalScan, because the
            // discovery handler reads them.
            discoverTrainerType = trainerInfo;
            discoveredTrainers.Clear();
            CheckLocalScan();
            dravivioDevice[] devices = null;
            lock (internalDeviceList)
            {
                devices = internalDeviceList.ToArray();
            }
            scanInProgress = true;
            foreach (var i in devices)
            {
                // Unlike a sensor scan, only devices still Connecting are disconnected; devices
                // already connected stay connected during the scan.
                if (i.ConnectionStatus == dravivioDeviceConnectionStatus.Connecting)
                    i.Disconnect();
            }
            scanInProgress = hw.BeginScan();
            return scanInProgress;
        }
        /// <summary>
        /// Forwards the request as an application message carrying the device and this manager.
        /// </summary>
        void BleDevice_PairingPasskeyRequest(dravivioIBleBondableDevice device)
        {
            dravivioApplicationBackend.PublishMessage(new dravivioDeviceBlePairingPasskeyRequestMessage((dravivioDeviceBlueGiga)device,this));
        }
    }
}
