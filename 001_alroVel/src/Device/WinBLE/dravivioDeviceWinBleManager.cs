/*
 * Finds, creates and keeps connected WinBLE devices through the shared hardware controller.
 * ScanForNewDevices or ScanForNewTrainers marks scanInProgress, clears the matching discovered
 * list and calls hw.ScanAll. When hw raises ScanFinished, hw_ScanFinished filters hw.BLEDevices by
 * services and raises discovery events. CreateDevice and CreateTrainer turn a discovered info into
 * a device in internalDeviceList, and a one-second timer calls Connect on each listed device.
 * CreateTrainer relies on discoverTrainerType from the last trainer scan. Dispose detaches from hw
 * and stops the timer, after which scans are refused.
 */
using alroVel;
using alroVel.Device;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using alroVel.Device.Trainer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.WinBLE
{
    public class dravivioDeviceWinBleManager : dravivioDeviceManager
    {

        #region dravivioDeviceManager members
        #region Properies
        /// <summary>
        /// Subscribers are held in the weak event below and called when the hardware controller
        /// reports that it turned on.
        /// </summary>
        public event Action WinBLETurnedON
        {
            add { _BLETurnedON += value; }
            remove { _BLETurnedON -= value; }
        }

        /// <summary>
        /// Read live from the hardware controller; nothing is cached here.
        /// </summary>
        public bool IsWinBleTurnedON {
            get {
                return hw.IsTurnedON;
            }
        }

        private dravivioWeakEvent<Action> _BLETurnedON;
        #endregion

        /// <summary>
        /// One shared instance; ManagerLoop takes its lock before the device list lock.
        /// </summary>
        dravivioDeviceWinBleHWController hw = dravivioDeviceWinBleHWController.Instance;
        dravivioCollectionNotificator<dravivioDeviceWinBle> devices = new dravivioCollectionNotificator<dravivioDeviceWinBle>();
        /// <summary>
        /// Filled by hw_ScanFinished and cleared when a scan of the same kind starts. Once the
        /// manager is Initialized, CreateDevice and CreateTrainer accept only entries found here.
        /// </summary>
        List<dravivioDeviceWinBleInfo> discoveredSensors = new List<dravivioDeviceWinBleInfo>();
        List<dravivioDeviceWinBleInfo> discoveredTrainers = new List<dravivioDeviceWinBleInfo>();

        static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Set to null by Dispose; the scan methods test it so they refuse work after disposal.
        /// </summary>
        System.Threading.Timer tmrLoop;

        public dravivioDeviceWinBleManager() {
            hw.ScanFinished += hw_ScanFinished;
            hw.WinBLETurnedON += hw_WinBLETurnedON;
            // Due time 0 and period 1000 ms: the loop runs at once, then every second on a
            // thread-pool thread.
            tmrLoop = new System.Threading.Timer(ManagerLoop, null, 0, 1000);
        }

        void hw_WinBLETurnedON() {
            CallEvent(_BLETurnedON);
        }

        bool scanDevices;
        bool scanInProgress;
        /// <summary>
        /// Calls Connect on every listed device each second, whatever its state. recurze makes a
        /// tick that starts while the previous one still runs return at once. The list is copied
        /// with ToArray so changes made during Connect do not disturb the loop.
        /// </summary>
        private void ManagerLoop(object state) {
            if (recurze)
                return;
            recurze = true;
            lock (hw) {
                lock (internalDeviceList) {
                    foreach (dravivioDeviceWinBle dev in internalDeviceList.ToArray()) {
                        dev.Connect();
                    }
                }
            }
            recurze = false;
        }

        bool recurze = false;

        #region dravivioDeviceManager members

        /// <summary>
        /// Returns false for a device not in the list. Otherwise it disconnects the device before
        /// removing it, under the list lock.
        /// </summary>
        public override bool DestroyDevice(dravivioDevice dev) {
            lock (internalDeviceList) {
                if (!internalDeviceList.Contains(dev))
                    return false;
                dravivioDeviceWinBle ble = dev as dravivioDeviceWinBle;
                ble.Disconnect();
                internalDeviceList.Remove(dev);
                return true;
            }
        }

        /// <summary>
        /// Returns null for a non-WinBLE info, for an info not in discoveredSensors once
        /// Initialized, and for an ID already in the list. A device advertising the remote-control
        /// service becomes the remote-control subclass; any other becomes a plain
        /// dravivioDeviceWinBle.
        /// </summary>
        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo) {
            dravivioDeviceWinBleInfo info = DeviceInfo as dravivioDeviceWinBleInfo;

            if (info == null)
                return null;

            if (!discoveredSensors.Contains(DeviceInfo) && Initialized)
                return null;

            // Duplicates are matched by IDValue string, so a second info object for the same
            // device is also refused.
            if (internalDeviceList.Count(obj => obj.DeviceInfo.DeviceID.IDValue == DeviceInfo.DeviceID.IDValue) > 0)
                return null; //That sensor is already created.

            dravivioDeviceWinBle bleDev = null;

            // ServiceGUID strings are compared with Guid.ToString(), which is lowercase with
            // hyphens, so stored strings in another format never match.
            if (info.SupportedServices.Where(s => s.ServiceGUID == BleApi.GUID_REMOTECONTROL.ToString()).Count() == 0) {
                bleDev = new dravivioDeviceWinBle(info);
            } else {
                bleDev = new DeviceType.dravivioDeviceWinBleRemoteControl(info);
            }

            internalDeviceList.Add(bleDev);
            CallEvent(_DeviceAdded, bleDev);
            return bleDev;
        }

        /// <summary>
        /// Base disposal runs first; the null check on tmrLoop makes later calls return without
        /// unsubscribing twice.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            if (tmrLoop == null)
                return;
            hw.ScanFinished -= hw_ScanFinished;
            hw.WinBLETurnedON -= hw_WinBLETurnedON;
            tmrLoop.Dispose();
            tmrLoop = null;
        }

        #region dravivioDeviceManager members


        /// <summary>
        /// Unlike CreateDevice, an existing device with the same ID is destroyed and replaced
        /// rather than refused. The subclass comes from discoverTrainerType, set by the last
        /// ScanForNewTrainers call, not from anything stored in the info.
        /// </summary>
        public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo) {
            dravivioDeviceWinBleInfo info = DeviceInfo as dravivioDeviceWinBleInfo;

            if (info == null)
                return null;

            if (!discoveredTrainers.Contains(DeviceInfo) && Initialized)
                return null;

            dravivioDevice existingDevice = internalDeviceList.FirstOrDefault(obj => obj.DeviceInfo.DeviceID.IDValue == DeviceInfo.DeviceID.IDValue);
            if (existingDevice != null) {
                //Device already created so destroy it.
                DestroyDevice(existingDevice);
            }

            dravivioDeviceWinBle bleDev = null;

            // Stored on the info so the new device's controller and ToString can read the trainer
            // type.
            info.RepresentedTrainerInfo = discoverTrainerType;

            // POWERBEAM and HAMMERMAGNUS share the PowerBeam class, PHANTOM5 maps to the IC400
            // class, and CLASSIC_GENERAL and POWERMETER_GENERAL use plain dravivioDeviceWinBle.
            // Any other class throws before anything is added, though an existing device with the
            // same ID has by then already been destroyed.
            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1) {
                bleDev = new DeviceType.dravivioDeviceWinBleElite(info);
            } else
                if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1) {
                    bleDev = new DeviceType.dravivioDeviceWinBleElitePower(info);
                } else
                    if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_POWERBEAM || discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS) {
                        bleDev = new DeviceType.dravivioDeviceWinBlePowerBeam(info);
                    } else
                        if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_PHANTOM5) {
                            bleDev = new DeviceType.dravivioDeviceWinBleIC400(info);
                        } else
                            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_INRIDE) {
                                bleDev = new DeviceType.dravivioDeviceWinBleKineticInRide(info);
                            } else
                                if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_BLE) {
                                    bleDev = new DeviceType.dravivioDeviceWinBleKettler(info);
                                } else
                                    if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_SMART) {
                                        bleDev = new DeviceType.dravivioDeviceWinBleKineticSmart(info);
                                    } else
                                        if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.BRARELIO_SMART1) {
                                            bleDev = new DeviceType.dravivioDeviceWinBleBrarelioFECTrainer(info);
                                        } else
                                            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.WAHOO_SMART1) {
                                                bleDev = new DeviceType.dravivioDeviceWinBleKickr(info);
                                            } else
                                                if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL) {
                                                    bleDev = new dravivioDeviceWinBle(info);
                                                } else
                                                    if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL) {
                                                        bleDev = new dravivioDeviceWinBle(info);
                                                    } else
                                                        throw new NotImplementedException("Not implmeneted device class in WIN BLE manager");

            internalDeviceList.Add(bleDev);
            // Trainer listeners are notified first, then general device listeners.
            CallEvent(_TrainerAdded, this, bleDev, discoverTrainerType);
            CallEvent(_DeviceAdded, bleDev);

            return bleDev;
        }
        /// <summary>
        /// Sensors need no particular service; any device advertising the KICKER service is
        /// excluded.
        /// </summary>
        bool CheckScanSensorsFilter(dravivioDeviceWinBleInfo devInfo) {
            return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BleApi.GUID_KICKER });
        }

        /// <summary>
        /// Picks required and banned services by the class of the trainer being scanned for. For
        /// WAHOO_SMART1, a device must offer both POWER and KICKER and neither REMOTECONTROL nor
        /// POWERBEAM, so one with POWER alone is rejected. Classes not listed here reject every
        /// device.
        /// </summary>
        bool CheckScanTrainerFilter(dravivioDeviceWinBleInfo devInfo) {
            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_SMART1 || discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.ELITE_POWER1) {
                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_ELITE_TRAINER }, new Guid[] { });
            } else
                if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_PHANTOM5 || discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_POWERBEAM || discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.TALRODOR_HAMMERMAGNUS) {
                    return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_POWER, BleApi.GUID_POWERBEAM }, new Guid[] { BleApi.GUID_REMOTECONTROL, BleApi.GUID_KICKER });
                } else
                    if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.BRARELIO_SMART1) {
                        return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_POWER }, new Guid[] { BleApi.GUID_REMOTECONTROL, BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER });
                    } else
                        if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.WAHOO_SMART1) {
                            return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_POWER, BleApi.GUID_KICKER }, new Guid[] { BleApi.GUID_REMOTECONTROL, BleApi.GUID_POWERBEAM });
                        } else
                            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_INRIDE) {
                                return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_KINETIC_IN_RIDE_POWERSERVICE }, new Guid[] { });
                            } else
                                if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_BLE) {
                                    return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_KETTLER_Service }, new Guid[] { });
                                } else
                                    if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KINETIC_SMART) {
                                        return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_KINETIC_SMART_POWERSERVICE }, new Guid[] { });
                                    } else
                                        if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.POWERMETER_GENERAL) {
                                            return CheckScanFilter(devInfo, new Guid[] { BleApi.GUID_POWER }, new Guid[] { BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER });
                                        } else
                                            if (discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.CLASSIC_GENERAL) {
                                                return CheckScanFilter(devInfo, new Guid[] { }, new Guid[] { BleApi.GUID_REMOTECONTROL, BleApi.GUID_POWERBEAM, BleApi.GUID_KICKER });
                                            }
            return false;
        }

        /// <summary>
        /// True only when every required service is present and no banned service is; with both
        /// arrays empty, any device passes. Matching uses the same lowercase GUID string comparison
        /// as CreateDevice.
        /// </summary>
        bool CheckScanFilter(dravivioDeviceWinBleInfo devInfo, Guid[] requiredServises, Guid[] bannedServices) {
            foreach (Guid s in requiredServises) {
                if (devInfo.SupportedServices.Count(obj => obj.ServiceGUID == s.ToString()) == 0)
                    return false;
            }
            foreach (Guid s in bannedServices) {
                if (devInfo.SupportedServices.Count(obj => obj.ServiceGUID == s.ToString()) > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ignores ScanFinished when this manager started no scan. Devices already created are
        /// skipped, and each info that passes the filter is added to the list and announced on its
        /// own before the finish event.
        /// </summary>
        void hw_ScanFinished(dravivioDeviceWinBleHWController BleController) {
            if (!scanInProgress)
                return;

            dravivioDeviceWinBleInfo[] winBLEInfos = hw.BLEDevices; //arrays of devices discovered. 

            if (scanDevices) {
                foreach (dravivioDeviceWinBleInfo devInfo in winBLEInfos) {
                    if (IsDeviceCreated(devInfo))
                        continue;

                    if (CheckScanSensorsFilter(devInfo)) {
                        discoveredSensors.Add(devInfo);
                        CallEvent(_NewDeviceDiscovered, devInfo);
                    }
                }
            } else
                foreach (dravivioDeviceWinBleInfo devInfo in winBLEInfos) {
                    if (IsDeviceCreated(devInfo))
                        continue;

                    if (CheckScanTrainerFilter(devInfo)) {
                        discoveredTrainers.Add(devInfo);
                        CallEvent(_NewTrainerDiscovered, devInfo);
                    }

                }

            // Cleared before the finish events so their handlers can start another scan.
            scanInProgress = false;

            if (scanDevices)
                CallEvent(_DeviceDiscoverFinished, this);
            else
                CallEvent(_TrainerDiscoverFinished, this);

        }

        public override bool ScanInProgress {
            get {
                return scanInProgress;
            }
        }

        /// <summary>
        /// Refused while a scan runs or after Dispose. Only the sensor list is cleared; discovered
        /// trainers remain.
        /// </summary>
        public override bool ScanForNewDevices() {
            if (scanInProgress || tmrLoop == null)
                return false;
            scanDevices = true;
            scanInProgress = true;
            discoveredSensors.Clear();
            hw.ScanAll();
            return true;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list.
        /// </summary>
        public override dravivioDeviceInfo[] DiscoveredTrainers {
            get {
                return discoveredTrainers.ToArray();
            }
        }

        public override dravivioDeviceInfo[] DiscoveredDevices {
            get {
                return discoveredSensors.ToArray();
            }
        }

        /// <summary>
        /// Also refuses trainer types whose class does not list WinBLE among its interfaces.
        /// discoverTrainerType is stored before ScanAll so that both the filter in hw_ScanFinished
        /// and a later CreateTrainer use it.
        /// </summary>
        public override bool ScanForNewTrainers(dravivioTrainerType trainerInfo) {
            if (scanInProgress || tmrLoop==null)
                return false;

            if (!trainerInfo.TrainerClass.Interfaces.Contains(dravivioDeviceConnectionInterface.WinBLE))
                return false;

            scanDevices = false;
            scanInProgress = true;
            discoveredTrainers.Clear();
            discoverTrainerType = trainerInfo;
            hw.ScanAll();
            return true;
        }

        #endregion
    }
    #endregion
    #endregion
}
