using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using System.Management;

using System.IO.Ports;

using alroVel;
using alroVel.Threading;
using alroVel.Device.Trainer;
using alroVel.ComponentModel;

namespace alroVel.Device.COM {
    /// <summary>
    /// Device manager for COM devices
    /// </summary>
    public class dravivioDeviceComManager : dravivioDeviceManager {

        #region fields

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        #endregion

        #region members

        /// <summary>
        /// Duration of trainer scanning process
        /// </summary>
        public const int SCAN_DURATION_IN_SEC = 30;

        /// <summary>
        /// Serial ports in the pc
        /// </summary>
        private List<dravivioSerialPort> ports;

        /// <summary>
        /// Map of ports activated by a device
        /// </summary>
        private Dictionary<dravivioSerialPort, dravivioDeviceCom> portDevices;

        /// <summary>
        /// List of created COM devices
        /// </summary>
        private List<dravivioDeviceCom> connectCycle = new List<dravivioDeviceCom>();

        /// <summary>
        /// Timer to track connection progress
        /// </summary>
        private OneTickTimer tmrConnect;

        /// <summary>
        /// Indicationf if a trainer scanning is in progress
        /// </summary>
        private bool scanInProgress = false;

        /// <summary>
        /// In progress indication of BLE discovery
        /// </summary>
        private bool bleDiscoverInProgress = false;

        /// <summary>
        /// indication of BLE discovery finished event
        /// </summary>
        private bool bleDiscoverFinished = false;

        /// <summary>
        /// BLE port / address associations
        /// </summary>
        private Dictionary<String, string> bleAddress = new Dictionary<string, string>();

        /// <summary>
        /// Invalid BLE port
        /// </summary>
        private List<String> invalidBlePorts = new List<string>();

        private dravivioDeviceCom currentConnectDevice = null;
        
        private DateTime connectionAttempStart = DateTime.MinValue;
        private List<dravivioDeviceCom> tempDevices = new List<dravivioDeviceCom>();
        private List<dravivioDeviceInfo> discoveredTrainers = new List<dravivioDeviceInfo>();

        #endregion

        #region constructor
        public dravivioDeviceComManager()
            : base() {

            this.portDevices = new Dictionary<dravivioSerialPort, dravivioDeviceCom>();
            this.ports = new List<dravivioSerialPort>();       
       
            this.tmrConnect = new OneTickTimer(this.ConnectTimerCallback, 2000);
            this.tmrConnect.Start(0);
        }

        #endregion

        #region privates


        private void ConnectTimerCallback(object state) {
            dravivioDevice[] objCopy = null;
            lock (this.internalDeviceList)
                objCopy = this.internalDeviceList.ToArray();

            if (this.currentConnectDevice != null) {
                if (!objCopy.Contains(this.currentConnectDevice)) {
                    this.StopConnectAttemp();
                    return;
                }

                DateTime now = DateTime.Now;
                TimeSpan ts = now.Subtract(this.connectionAttempStart);
                double secSpan = ts.TotalSeconds;

                // A negative span means the clock moved backwards; treat it like an expired 20
                // second window so the attempt cannot hang.
                if (secSpan < 0 || secSpan > 20) {
                    //connect duration expired
                    this.StopConnectAttemp();
                }

                lock (this.tempDevices) {
                    foreach (dravivioDeviceCom connDev in this.tempDevices) {
                        if (connDev.ConnectionStatus == dravivioDeviceConnectionStatus.Connected) {
                            log.Debug("COM connection slot found");

                            dravivioSerialPort port = connDev.MainPort;
                            // Keep the target device before StopConnectAttemp clears
                            // currentConnectDevice and disconnects the helper devices.
                            dravivioDeviceCom realCurr = this.currentConnectDevice; //copy will be destroued
                            // Only for Bluetooth ports is the helper's connection state copied
                            // onto the real device, and it must happen before the helper is
                            // disconnected.
                            if (connDev.MainPort.BLEMode) realCurr.ApplyConnectionStatus(connDev, port);
                            this.StopConnectAttemp();
                            // The port is handed over after the helpers are torn down, so no
                            // helper still holds it open when the real device takes it.
                            realCurr.AllocatePort(port);
                            this.portDevices.Add(port, realCurr);
                            
                            // Return here: the foreach is over tempDevices, which
                            // StopConnectAttemp has just cleared.
                            return;
                        }
                    }  //foreach
                }//lock
            } //currentDevice not null

            if (this.scanInProgress) {
                //tracking scanning in progress
                DateTime now = DateTime.Now;
                TimeSpan ts = now.Subtract(this.connectionAttempStart);
                double secSpan = ts.TotalSeconds;

                // Scan and connect attempts share connectionAttempStart; a scan runs up to
                // SCAN_DURATION_IN_SEC (30 s) and also stops on a backwards clock.
                if (secSpan < 0 || secSpan > dravivioDeviceComManager.SCAN_DURATION_IN_SEC) {
                    this.StopScanningTrainers();
                }

                bool anyProgress = false;
                lock (this.tempDevices) {
                    foreach (dravivioDeviceCom connDev in this.tempDevices) {
                        if (connDev.ConnectionStatus == dravivioDeviceConnectionStatus.Connected) {
                            //discovered trainer
                            if (!this.discoveredTrainers.Contains(connDev.DeviceInfo)) {
                                this.discoveredTrainers.Add(connDev.DeviceInfo);
                                // Each trainer is reported once per scan; discoveredTrainers is
                                // cleared only when a new scan starts.
                                this.CallEvent(this._NewTrainerDiscovered, connDev.DeviceInfo);
                            }
                        }
                        else
                            anyProgress = true;
                    }
                }

                // Ends the scan early when every port device has connected, or when there are none
                // at all.
                if (!anyProgress)
                    this.StopScanningTrainers();

                // No reconnecting and no port reload during a scan, so the port list stays fixed
                // under the scan devices.
                return;
            }

            //process all the devices

            lock (this.ports) {
                //connect device to open port
                foreach (dravivioDeviceCom connDev in objCopy) {
                    // A device with no port is queued for at most one connect attempt per cycle;
                    // connectCycle keeps the same device from being retried in a loop.
                    if (connDev.MainPort == null) {
                        //not connected, try connect
                        if (!this.connectCycle.Contains(connDev) && !this.scanInProgress)
                            this.StartConnectToDevice(connDev);
                    }
                    else {
                        //process connected
                        connDev.Connect();
                    }
                } //foreach devices
            } //lock ports


            // The cycle resets only when no attempt is running, so every portless device gets
            // another turn.
            if (this.currentConnectDevice == null && !this.scanInProgress)
                this.connectCycle.Clear();

            this.ReloadPorts();
        }


        private void StartConnectToDevice(dravivioDeviceCom dev) {
            // Only one connect attempt at a time; the timer retries the others later.
            if (this.currentConnectDevice != null) return;

            this.connectCycle.Add(dev);
            this.currentConnectDevice = dev;
            this.currentConnectDevice.HelperConnectionInProgress = true;

            this.connectionAttempStart = DateTime.Now;

            lock (this.ports) {
                foreach (dravivioSerialPort port in this.ports) {
                    if (!this.portDevices.ContainsKey(port)) {
                        //create device on port
                        dravivioDeviceCom dev1 = this.currentConnectDevice.CreateConnectHelperDevice(port);
                        if (dev1 != null)
                            this.tempDevices.Add(dev1);
                    }
                } //foreach port
            } //lock ports

            log.Debug("COM connection attemp started");
        }

        private void StopConnectAttemp() {
            if (this.currentConnectDevice == null) return;

            this.currentConnectDevice.HelperConnectionInProgress = false;

            lock (this.tempDevices) {
                foreach (dravivioDeviceCom dev in this.tempDevices) {
                    dev.Disconnect();
                }
                this.tempDevices.Clear();
            }

            this.currentConnectDevice = null;
            log.Debug("COM connection attemo stopped");
        }

        private void ReloadBLEPorts() {
            try {
                this.bleAddress.Clear();
                this.invalidBlePorts.Clear();

                // Empty sequence, so p is never null if the WMI search throws.
                IEnumerable<Tuple<String, String>> p = new [] {new Tuple<string, string>(null, null)}.Skip(1);
                using (var oMs = new ManagementObjectDisposer())
                    p = (from m in oMs.Search("SELECT * FROM Win32_SerialPort") 
                        select new Tuple<string, string>((string)m["DeviceID"], (string)m["PNPDeviceID"])).ToList();

                foreach (Tuple<String, String> pd in p) {
                    String pnp = pd.Item2; //pnp id

                    if (pnp.Contains(@"BTHENUM")) {
                        //found bluetooth VSP, find address
                        String addr = pnp.Split('&')[4].Split('_')[0];
                        // Twelve characters and not all zeros; otherwise the port is listed as
                        // invalid and left out of the port list.
                        if (addr.Length == 12 && addr != "000000000000") {
                            //address will not work if device is not paired, thus it can not be 000000000000
                            this.bleAddress.Add(pd.Item1, addr);
                        }
                        else {
                            // Invalid Bluetooth ports are dropped from the new port names before
                            // ports are created.
                            this.invalidBlePorts.Add(pd.Item1);
                        }
                    }
                } //foreach port
            } //try
            catch (System.Management.ManagementException mex) {
                log.Warn("BLuetooth port enumarating -wrong system management settings", mex);
            }
            catch (UnauthorizedAccessException uauex) {
                log.Warn("BLuetooth port enumarating access denied", uauex);
            }
            catch (Exception ex) {
                log.Error("BLE port enumarating error", ex);
            }
            finally {
                //this is done asynchronously (and rarely), not anytime call timers elapsed
                this.bleDiscoverFinished = true;
            }

        }

        private void ReloadPorts() {
            //get newly grabbed pors
            String[] pnames = SerialPort.GetPortNames();
            List<String> newPorts = new List<string>(pnames);

            //get removed ports and filter out newly added
            List<dravivioSerialPort> removedPorts = new List<dravivioSerialPort>();

            // Alternates between calls: one call starts WMI enumeration on a background thread, a
            // later call applies the result once it has finished.
            if (!this.bleDiscoverInProgress) {
                this.bleDiscoverFinished = false;
                this.bleDiscoverInProgress = true;
                Thread tBLE = new Thread(this.ReloadBLEPorts);
                tBLE.Priority = ThreadPriority.Lowest;
                tBLE.SetApartmentState(ApartmentState.MTA);
                tBLE.Start();
                //this job is running asynchronously, check result later
            }
            else if (this.bleDiscoverFinished) {
                // Cleared so the next call starts a fresh enumeration.
                this.bleDiscoverInProgress = false;

                //continue only of BLE enumeration finished

                lock (this.ports) {
                    foreach (String p in this.invalidBlePorts) {
                        if (newPorts.Contains(p)) newPorts.Remove(p);
                    }

                    // Ports still present are taken off newPorts, so only truly new names are
                    // added below.
                    foreach (dravivioSerialPort p in this.ports) {
                        if (newPorts.Contains(p.PortName)) {
                            newPorts.Remove(p.PortName);
                            continue;
                        }

                        removedPorts.Add(p);
                    }

                    foreach (String p in newPorts) {
                        //add new port
                        dravivioSerialPort port = new dravivioSerialPort(p);
                        if (this.bleAddress.ContainsKey(p)) {
                            //that's a ble port, add address
                            port.BLEAddress = this.bleAddress[p];
                        }
                        this.ports.Add(port);
                    }

                    foreach (dravivioSerialPort p in removedPorts) {
                        // A vanished port in use is freed from its device as well as from the map.
                        if (this.portDevices.ContainsKey(p)) {
                            //port was in use, close it
                            dravivioDeviceCom dev = this.portDevices[p];
                            this.portDevices.Remove(p);
                            dev.DeallocPort(p);
                        }
                        this.ports.Remove(p);
                    }
                } //lock ports
            } //BLE enumeration finished

        }

        /// <summary>
        /// Destroy device (close con com port if open, and remove from list)
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public override bool DestroyDevice(dravivioDevice dev) {
            dravivioDeviceCom device = dev as dravivioDeviceCom;
            if (device == null) return false;

            lock (this.internalDeviceList) {
                // Only devices managed here are removed; the port is taken out of the map but not
                // deallocated from the device.
                if (!this.internalDeviceList.Contains(dev)) return false;

                //deallocate port
                if (device.MainPort != null && this.portDevices.ContainsKey(device.MainPort))
                    this.portDevices.Remove(device.MainPort);
                device.Disconnect();

                this.internalDeviceList.Remove(dev);
                return true;
            }
        }

        #endregion

        #region creating new devices

        /// <summary>
        /// Create new device with specified DeviceInfo, if possible and not excessive
        /// </summary>
        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo) {
            return null;
        }

        /// <summary>
        /// Create new device with specified DeviceInfo. Create TRAINER from Device
        /// </summary>
        public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo) {
            dravivioDeviceComInfo comInfo = DeviceInfo as dravivioDeviceComInfo;
            if (comInfo == null) return null;

            //check if device exist
            if (!this.DiscoveredTrainers.Contains(DeviceInfo))
            {
                // An undiscovered trainer is refused once the manager is initialized; before that,
                // a saved trainer can be recreated.
                if (Initialized)
                    return null;
            }

            // At most one device per DeviceID.
            if (this.internalDeviceList.Count(obj => obj.DeviceInfo.DeviceID.IDValue == DeviceInfo.DeviceID.IDValue) > 0) return null;

            dravivioDeviceCom dev = null;

            // Uses the type from the most recent scan, whatever DeviceInfo described.
            comInfo.RepresentedTrainerInfo = this.discoverTrainerType;

            if (this.discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_GENERAL)
                dev = new KETTLER.dravivioDeviceComKettler((KETTLER.dravivioDeviceComInfoKettler)comInfo);
            else throw new NotImplementedException("device class is not implmemented in COM manager");


            this.internalDeviceList.Add(dev);
            this.CallEvent(this._TrainerAdded, this, dev, this.discoverTrainerType);
            return dev;
        }

        /// <summary>
        /// Create new device with specified DeviceInfo and specified trainer type. Create TRAINER from Device
        /// </summary>
        public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo, dravivioTrainerType trainerType)
        {
            return base.CreateTrainer(DeviceInfo, trainerType);
        }

        #endregion

        #region device scanning

        /// <summary>
        /// Scan for new devices
        /// </summary>
        public override bool ScanForNewDevices() {
            return false;
        }

        private dravivioDeviceCom CreateScanDevice(dravivioSerialPort port) {
            dravivioDeviceCom dev = null;

            // Only the Kettler class is handled; any other class leaves dev null and AllocatePort
            // below throws.
            if (this.discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_GENERAL)
                dev = new KETTLER.dravivioDeviceComKettler();

            dev.AllocatePort(port);
            return dev;
        }

        /// <summary>
        /// Scan for new trainers
        /// </summary>
        /// <param name="trainerInfo">infomartion aboud discovered trainer type</param>
        public override bool ScanForNewTrainers(dravivioTrainerType trainerInfo) {
            if (this.scanInProgress) return false;

            // Trainer classes with no USB interface are never scanned over COM.
            if (!trainerInfo.TrainerClass.Interfaces.Contains(dravivioDeviceConnectionInterface.USB)) return false;

            // A scan takes over the free ports, so a running connect attempt is stopped first.
            if (this.currentConnectDevice != null)
                this.StopConnectAttemp();

            this.discoveredTrainers.Clear();

            
            this.discoverTrainerType = trainerInfo;

            lock (this.ports) {
                foreach (dravivioSerialPort port in this.ports) {
                    // Ports already owned by a device are skipped.
                    if (!this.portDevices.ContainsKey(port)) {
                        //create device on port
                        tempDevices.Add(this.CreateScanDevice(port));
                    }
                } //foreach port
            } //lock ports


            this.connectionAttempStart = DateTime.Now;
            this.scanInProgress = true;

            log.Debug("COM scanning started");
            return true;
        }

        public override bool ScanInProgress {
            get {
                return this.scanInProgress;
            }
        }

        /// <summary>
        /// Indicate to scanner that the device discovery process should be finished
        /// </summary>
        public override void StopScanningTrainers() {
            if (!this.scanInProgress) return;

            lock (this.tempDevices) {
                foreach (dravivioDeviceCom dev in this.tempDevices) {
                    dev.Disconnect();
                }
                this.tempDevices.Clear();
            }

            this.scanInProgress = false;
            this.CallEvent(this._TrainerDiscoverFinished, this);
            log.Debug("COM scannuing stopped");
        }

        #endregion

        #region accessors

        /// <summary>
        /// Return a list of newly detected devices up to the last manager update
        /// </summary>
        public override dravivioDeviceInfo[] DiscoveredDevices {
            get { return new dravivioDeviceInfo[] { }; }
        }

        /// <summary>
        /// Return a list of newly detected trainers up to the last manager update
        /// </summary>
        public override dravivioDeviceInfo[] DiscoveredTrainers {
            // Returns a copy, so callers cannot change the manager's list.
            get { return this.discoveredTrainers.ToArray(); }
        }

        #endregion

    }

}
