/*
 * Combines the ANT, Windows BLE, COM, BlueGiga and IP device managers behind one
 * dravivioDeviceManager. Each sub-manager is registered so that its events are raised again from
 * this object. Create, destroy, scan and discovery calls are passed to each enabled sub-manager in
 * the fixed SubManagers order, and the create calls stop at the first manager that returns a
 * result. The constructor loads the managers, replays an optional saved configuration to rebuild
 * devices and the trainer, and then marks every sub-manager initialized. One trainer is tracked,
 * and the configuration is updated when devices are added or removed or a trainer is set up.
 */
using alroVel.Device.ANT;
using alroVel.Device.BlueGiga;
using alroVel.Device.COM;
using alroVel.Device.IP;
using alroVel.Device.Mock;
using alroVel.Device.Trainer;
using alroVel.Device.WinBLE;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Xml.Serialization;
namespace alroVel.Device
{
    // Class for all supproted device managers

    [XmlInclude(typeof(Mock.dravivioDeviceMockMainManager))]
    public class dravivioDeviceMainManager : dravivioDeviceManager
    {

        /// <summary>
        /// Each sub-manager field stays null while its Use* switch is off; SubManagers drops null
        /// entries, so every fan-out loop skips disabled managers.
        /// </summary>
        protected dravivioDeviceAntManager antManager;

        protected dravivioDeviceWinBleManager winBleManager;

        protected dravivioDeviceComManager comManager;

        protected dravivioBlueGigaManager blueGigaManager;

        protected dravivioDeviceIPManager ipManager;

        /// <summary>
        /// Saved setup that the constructor replays; when it is non-null, Update(this) runs after
        /// trainer setup and after every device addition or removal.
        /// </summary>
        dravivioDeviceMainManagerConfiguration configuration;

        /// <summary>
        /// The single active trainer; SetupNewTrainer replaces it, and it is cleared when its
        /// resistance controller device is removed.
        /// </summary>
        dravivioDeviceTrainer trainer;

        #region switchToUseBlueGiga
        /// <summary>
        /// Chooses which BLE stack scans: when true the Windows BLE manager is skipped, and when
        /// false the BlueGiga manager is skipped.
        /// </summary>
        private bool _switchToUseBlueGiga = false;
        public bool SwitchUseBlueGiga
        {
            get { return _switchToUseBlueGiga; }
            set
            {
                // The early return stops a repeated assignment from destroying devices a second
                // time.
                if (_switchToUseBlueGiga == value)
                    return;
                _switchToUseBlueGiga = value;
                dravivioDevice[] deviceToDestroy;
                // Switching on BlueGiga destroys the Windows BLE devices and asks BlueGiga to
                // check its hardware; switching off destroys the BlueGiga devices instead.
                if (_switchToUseBlueGiga)
                {
                    deviceToDestroy = winBleManager.Devices;
                    blueGigaManager.CheckHwEnabled();
                }
                else
                {
                    deviceToDestroy = blueGigaManager.Devices;
                }
                // DestroyDevice passes each device to the sub-managers until one of them reports
                // that it removed it.
                foreach(var device in deviceToDestroy)
                {
                    this.DestroyDevice(device);
                }
                this.OnPropertyChanged("SwitchUseBlueGiga");
            }
        }
        #endregion

        #region BLE
        public dravivioDeviceWinBleManager BLEManager
        {
            get { return winBleManager; }
            set
            {
                // Null is ignored so the current manager is kept, and only the first non-null
                // manager is accepted; a second one throws. Registering it forwards its events and
                // hands it the settings.
                if (value == null)
                    return;
                if (winBleManager != null)
                    throw new InvalidOperationException("cannot rewrite Win-BLE manager !!!");
                winBleManager = value;
                this.RegisterManager(winBleManager);
            }
        }
        #endregion

        #region IPManager
        public dravivioDeviceIPManager IPManager
        {
            get { return ipManager; }
            set
            {
                if (value == null)
                    return;
                if (ipManager != null)
                    throw new InvalidOperationException("cannot rewrite IP manager !!!");
                ipManager = value;
                this.RegisterManager(ipManager);
            }
        }
        #endregion

        #region BlueGiga
        public dravivioBlueGigaManager BlueGiga
        {
            get { return blueGigaManager; }
            set
            {
                if (value == null)
                    return;
                if (blueGigaManager != null)
                    throw new InvalidOperationException("cannot rewrite BlueGiga manager !!!");
                blueGigaManager = value;
                this.RegisterManager(blueGigaManager);
            }
        }
        #endregion

        #region COM
        public dravivioDeviceComManager COMManager
        {
            get { return comManager; }
            set
            {
                if (value == null)
                    return;
                if (comManager != null)
                    throw new InvalidOperationException("cannot rewrite COM manager !!!");
                comManager = value;
                this.RegisterManager(comManager);
            }
        }

        [XmlIgnore]
        public bool UseCOM
        {
            get { return comManager != null; }
            set
            {
                // Equal values return early, so the manager is never disposed twice or created
                // twice.
                if (this.UseCOM == value)
                    return;
                // Turning the switch off disposes the manager, removes its nine event handlers and
                // drops the reference. Turning it on creates a new manager and registers it.
                if (comManager != null)
                {
                    comManager.Dispose();
                    UnRegisterManager(comManager);
                    comManager = null;
                }
                else
                {
                    comManager = new dravivioDeviceComManager();
                    this.RegisterManager(comManager);
                }
            }
        }
        #endregion

        [XmlIgnore]
        public bool UseIP
        {
            get { return ipManager != null; }
            set
            {
                if (this.UseIP == value)
                    return;
                if (ipManager != null)
                {
                    ipManager.Dispose();
                    UnRegisterManager(ipManager);
                    ipManager = null;
                }
                else
                {
                    ipManager = new dravivioDeviceIPManager();
                    this.RegisterManager(ipManager);
                }
            }
        }

        [XmlIgnore]
        public bool UseBlueGiga
        {
            get { return blueGigaManager != null; }
            set
            {
                if (this.UseBlueGiga == value)
                    return;
                if (blueGigaManager != null)
                {
                    blueGigaManager.Dispose();
                    UnRegisterManager(blueGigaManager);
                    blueGigaManager = null;
                }
                else
                {
                    blueGigaManager = new dravivioBlueGigaManager();
                    this.RegisterManager(blueGigaManager);
                }
            }
        }

        [XmlIgnore]
        public bool UseWinBLE
        {
            get { return winBleManager != null; }
            set
            {
                if (this.UseWinBLE == value)
                    return;
                if (winBleManager != null)
                {
                    winBleManager.Dispose();
                    UnRegisterManager(winBleManager);
                    winBleManager = null;
                }
                else
                {
                    winBleManager = new dravivioDeviceWinBleManager();
                    this.RegisterManager(winBleManager);
                }
            }
        }


        #region Manager registration
        /// <summary>
        /// Subscribes to all nine sub-manager events so that they surface through this manager,
        /// then passes on the shared settings. A sub-manager's Settings accepts only one non-null
        /// environment, so passing a different one later throws.
        /// </summary>
        protected void RegisterManager(dravivioDeviceManager manager)
        {
            manager.TrainerAdded += this.subManager_TrainerAdded;
            manager.TrainerDiscoverFinished += this.subManager_TrainerDiscoverFinished;
            manager.NewTrainerDiscovered += this.subManager_NewTrainerDiscovered;
            manager.NewDeviceDiscovered += this.subManager_NewDeviceDiscovered;
            manager.DeviceDiscoverFinished += this.subManager_DeviceDiscoverFinished;
            manager.DeviceRemoved += this.subManager_DeviceRemoved;
            manager.DeviceAdded += this.subManager_DeviceAdded;
            manager.DeviceConnectionStatusChanged += this.subManager_DeviceConnectionStatusChanged;
            manager.NewValue += this.subManager_NewValue;
            manager.Settings = settings;
        }

        /// <summary>
        /// Removes the same nine handlers that RegisterManager added, so a manager that was
        /// switched off no longer forwards events here. Settings are left untouched.
        /// </summary>
        protected void UnRegisterManager(dravivioDeviceManager manager)
        {
            manager.TrainerAdded -= this.subManager_TrainerAdded;
            manager.TrainerDiscoverFinished -= this.subManager_TrainerDiscoverFinished;
            manager.NewTrainerDiscovered -= this.subManager_NewTrainerDiscovered;
            manager.NewDeviceDiscovered -= this.subManager_NewDeviceDiscovered;
            manager.DeviceDiscoverFinished -= this.subManager_DeviceDiscoverFinished;
            manager.DeviceRemoved -= this.subManager_DeviceRemoved;
            manager.DeviceAdded -= this.subManager_DeviceAdded;
            manager.DeviceConnectionStatusChanged -= this.subManager_DeviceConnectionStatusChanged;
            manager.NewValue -= this.subManager_NewValue;
        }
        #endregion



        #region ANT manager

        [XmlElement]
        public dravivioDeviceAntManager ANTManager
        {
            get { return antManager; }
            set
            {
                // Uses the same one-time, null-ignoring rule as the other manager properties.
                if (value == null)
                    return;
                if (antManager != null)
                    throw new InvalidOperationException("cannot rewrite ANT manager !!!");
                antManager = value;
                RegisterManager(antManager);
            }
        }

        [XmlIgnore]
        public bool UseANT
        {
            get { return antManager != null; }
            set
            {
                // Equal values return early, so the ANT manager is never disposed twice or created
                // twice.
                if (this.UseANT == value)
                    return;
                if (antManager != null)
                {
                    antManager.Dispose();
                    UnRegisterManager(antManager);
                    antManager = null;
                }
                else
                {
                    antManager = new dravivioDeviceAntManager();
                    this.RegisterManager(antManager);
                }
            }
        }
        #endregion

        #region trainer

        /// <summary>
        /// The old trainer's resistance controller device is destroyed through the sub-managers
        /// before a new trainer of the given type is built against this manager. Then the
        /// configuration is updated. TrainerAdded is raised only when a device backs the trainer,
        /// so CreateTrainerWithoutDevice raises no event.
        /// </summary>
        private void SetupNewTrainer(dravivioTrainerType trainerType, dravivioDevice trainerDevice = null)
        {
            if (trainer != null)
            {
                DestroyDevice(trainer.ResistanceContorollerDevice);
                trainer = null;
            }
            trainer = new dravivioDeviceTrainer(trainerType, this);
            if(configuration != null)
                configuration.Update(this);
            if(trainerDevice != null)
                CallEvent(this._TrainerAdded, this, trainerDevice, trainerType);
        }
        #endregion

        /// <summary>
        /// A sub-manager reports a new trainer device; it becomes the single active trainer here,
        /// replacing any previous one.
        /// </summary>
        private void subManager_TrainerAdded(dravivioDeviceManager manager, dravivioDevice trainerDevice, dravivioTrainerType trainerType)
        {
            SetupNewTrainer(trainerType, trainerDevice);
        }

        /// <summary>
        /// The parameterless constructor, which XmlSerializer needs, loads every manager and
        /// replays no configuration.
        /// </summary>
        public dravivioDeviceMainManager() : this(null)
        {

        }

        /// <summary>
        /// if you need to load some managers before other, feel free to override
        /// </summary>
        protected virtual void LoadManagers()
        {
            // This virtual call runs from the base constructor before any derived constructor
            // body, so overrides must not rely on fields that a derived constructor sets.
            this.UseANT = true;
            this.UseWinBLE = true;
            this.UseCOM = true;
            this.UseBlueGiga = true;
            this.UseIP = true;
        }

        public dravivioDeviceMainManager(dravivioDeviceMainManagerConfiguration configuration)
        {
            // The configuration field is assigned only after the managers load, so DeviceAdded
            // handlers fired during loading skip configuration.Update.
            LoadManagers();

            this.configuration = configuration;
            if(configuration != null)
            {
                // Each saved device is recreated through the first sub-manager that accepts it.
                // The one whose ID equals TrainerID becomes the trainer when a trainer type is
                // saved; every other device is created as a plain device.
                foreach(var i in configuration.Devices)
                {
                    if(i.DeviceID.IDValue == configuration.TrainerID && configuration.TrainerTypeApi != null)
                    {
                        // The sub-managers are not initialized yet, so the base CreateTrainer
                        // stores the trainer type in discoverTrainerType before delegating.
                        CreateTrainer(i, configuration.TrainerTypeApi);
                    }else
                    {
                        CreateDevice(i);
                    }
                }

                // there was no device setup, but we have created trainer
                if (trainer == null && configuration.TrainerTypeApi != null)
                    CreateTrainerWithoutDevice(configuration.TrainerTypeApi);
                // The switch is applied after the devices are recreated, so turning it on here
                // destroys any Windows BLE devices that were just restored from the configuration.
                SwitchUseBlueGiga = configuration.BlueGigaSwitch;
            }

            // Setting Initialized runs Initialize on each sub-manager once. The Trainer setter
            // checks this manager's own flag, which is not set here.
            foreach (var i in this.SubManagers)
            {
                i.Initialized = true;
            }
        }

        protected override void Initialize()
        {
            // Runs when this manager's Initialized becomes true; it passes this manager to the
            // trainer's InitFromManager.
            if (trainer != null)
                trainer.InitFromManager(this);
        }

        [XmlElement]
        public dravivioDeviceTrainer Trainer
        {
            get { return trainer; }
            set
            {
                // The trainer can be assigned only before initialization, such as during XML
                // deserialization. After that it changes only through SetupNewTrainer or device
                // removal.
                if (this.Initialized)
                    throw new InvalidOperationException("cannot set trainer");
                trainer = value;
            }
        }

        public override dravivioDeviceManager[] SubManagers
        {
            // A new array is built on every access, in the order ANT, Windows BLE, COM, BlueGiga,
            // IP, with disabled managers filtered out. This order decides which manager wins in
            // the create methods.
            get { return new dravivioDeviceManager[]{ this.antManager, this.winBleManager, this.comManager, blueGigaManager, ipManager }.Where(m => m != null).ToArray(); }
        }

        private void subManager_NewValue(dravivioDeviceAttributeValue val)
        {
            this.CallEvent(this._NewValue, val);
        }

        private void subManager_DeviceConnectionStatusChanged(dravivioDevice dev)
        {
            // Every connection change is forwarded. A change on the trainer's resistance
            // controller also raises TrainerConnectionStatusChanged.
            this.CallEvent(this._DeviceConnectionStatusChanged,  dev);
            if(trainer != null && trainer.ResistanceContorollerDevice == dev)
            {
                this.CallEvent(this._TrainerConnectionStatusChanged, dev);
            }
        }


        #region Devices creations

        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            dravivioDevice res = null;
            // Returns the first non-null device in SubManagers order. It returns null when no
            // manager accepts the info, including when no manager is enabled.
            foreach (var manager in this.SubManagers)
            {
                res = manager.CreateDevice(DeviceInfo);
                if (res != null)
                    return res;
            }
            return null;
        }

        public override  bool DestroyDevice(dravivioDevice dev)
        {
            // Stops at the first sub-manager that returns true, which means a device is destroyed
            // by at most one manager. Returns false when none claims it.
            foreach(var manager in this.SubManagers)
            {
                if (manager.DestroyDevice(dev))
                    return true;
            }
            return false;
        }

        public void CreateTrainerWithoutDevice(dravivioTrainerType trainerType)
        {
            // Builds a trainer with no backing device, so no TrainerAdded event is raised.
            SetupNewTrainer(trainerType);
        }

        
        public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo, dravivioTrainerType trainerType)
        {
            dravivioDevice res = null;
            // Same first-match search as CreateDevice, but it passes the trainer type so that
            // uninitialized sub-managers can record it.
            foreach (var manager in this.SubManagers)
            {
                res = manager.CreateTrainer(DeviceInfo, trainerType);
                if (res != null)
                    return res;
            }
            return null;
        }

        public dravivioDeviceManager CreateNewTrainer(dravivioDeviceInfo deviceInfo)
        {
            // Returns the sub-manager that accepted the trainer rather than the device, so the
            // caller learns which stack handles it. Returns null when none accepts.
            foreach (var manager in this.SubManagers)
            {
                if(manager.CreateTrainer(deviceInfo) != null)
                    return manager;
            }
            return null;
        }

        public override dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo)
        {
            dravivioDevice res = null;
            // The single-argument form, with the same first-match order and no trainer type.
            foreach (var manager in this.SubManagers)
            {
                res = manager.CreateTrainer(DeviceInfo);
                if (res != null)
                    return res;
            }
            return null;
        }
        #endregion
 
        public override dravivioDeviceInfo[] DiscoveredDevices
        {
            get
            {
                List<dravivioDeviceInfo> res = new List<dravivioDeviceInfo>();
                // Concatenates each sub-manager's discovered devices in SubManagers order into a
                // new array.
                foreach (var manager in this.SubManagers)
                {
                    res.AddRange(manager.DiscoveredDevices);
                }
                return res.ToArray();
            }
        }

        public override dravivioDeviceInfo[] DiscoveredTrainers
        {
            get
            {
                List<dravivioDeviceInfo> res = new List<dravivioDeviceInfo>();
                foreach (var manager in this.SubManagers)
                {
                    // Sub-managers without trainer discovery return null, which is the base
                    // default, and they are skipped.
                    if (manager.DiscoveredTrainers != null)
                    {
                        res.AddRange(manager.DiscoveredTrainers);
                    }
                }
                return res.ToArray();
            }
        }

        public override bool ScanForNewDevices()
        {
            var anyInitiated = false;
            // Read once because each access to SubManagers builds a new array.
            var man = this.SubManagers;
            foreach (var manager in man)
            {
                // Example: with the switch off, ANT, Windows BLE, COM and IP are asked and
                // BlueGiga is skipped. If ANT alone starts a scan, the method returns true.
                if (manager != this.winBleManager
                    || SwitchUseBlueGiga == false) // Skip BT-LE while blue giga is used
                {
                    if(!(manager == blueGigaManager
                        && !SwitchUseBlueGiga))// skip while blegiga is not used
                    {
                        bool res = manager.ScanForNewDevices();
                        anyInitiated |= res;
                    }
                }
            }
            return anyInitiated;
        }

        public override bool ScanForNewTrainers(dravivioTrainerType trainerInfo)
        {
            bool anyInitiated = false;
            foreach (var manager in this.SubManagers)
            {
                // Uses the same BLE stack choice as ScanForNewDevices. The result is true if at
                // least one manager started a trainer scan.
                if (manager != this.winBleManager
                    || SwitchUseBlueGiga == false) // Skip BT-LE while blue giga is used
                {
                    if (!(manager == blueGigaManager
                        && !SwitchUseBlueGiga))// skip while blegiga is not used
                    {
                        bool res = manager.ScanForNewTrainers(trainerInfo);
                        if (res)
                            anyInitiated |= res;
                    }
                }
            }
            return anyInitiated;
        }

        public override void StopScanningDevices()
        {
            // Stop requests go to every sub-manager, including the BLE stack that was skipped when
            // scanning started.
            foreach (var manager in this.SubManagers)
            {
                manager.StopScanningDevices();
            }
        }

        public override void StopScanningTrainers()
        {
            foreach (var manager in this.SubManagers)
            {
                manager.StopScanningTrainers();
            }
        }

        private void subManager_DeviceAdded(dravivioDevice dev)
        {
            // The configuration is updated before DeviceAdded is forwarded to listeners.
            if (configuration != null)
                configuration.Update(this);
            this.CallEvent(this._DeviceAdded, dev);
        }

        private void subManager_DeviceRemoved(dravivioDevice dev)
        {
            // When the removed device drives the trainer, the trainer is cleared before
            // configuration.Update runs, so that update sees no trainer.
            if(trainer != null)
            {
                if (trainer.ResistanceContorollerDevice == dev)
                    trainer = null;
            }
            if (configuration != null)
                configuration.Update(this);
            this.CallEvent(this._DeviceRemoved, dev);
        }

        public override bool ScanInProgress
        {
            get
            {
                // True while at least one sub-manager reports that a scan is in progress.
                return this.SubManagers.Count(obj => obj.ScanInProgress) > 0;
            }
        }

        private void subManager_DeviceDiscoverFinished(dravivioDeviceManager manager)
        {
            // Each sub-manager reports its own finish, and the combined event is raised only when
            // none is still scanning. Example: ANT finishing while BlueGiga scans raises nothing;
            // BlueGiga finishing later raises it with this manager as the sender.
            if (this.SubManagers.Count(obj => obj.ScanInProgress) == 0)
            {
                this.CallEvent(this._DeviceDiscoverFinished, this);
            }
        }

        private void subManager_NewDeviceDiscovered(dravivioDeviceInfo deviceInfo)
        {
            // Discovery results are forwarded unchanged from whichever sub-manager found them.
            this.CallEvent(this._NewDeviceDiscovered, deviceInfo);
        }

        

        private void subManager_NewTrainerDiscovered(dravivioDeviceInfo deviceInfo)
        {
            this.CallEvent(this._NewTrainerDiscovered, deviceInfo);
        }

        private void subManager_TrainerDiscoverFinished(dravivioDeviceManager manager)
        {
            // Uses the same ScanInProgress check as device discovery, so any device scan still
            // running also holds back this event.
            if (this.SubManagers.Count(obj => obj.ScanInProgress) == 0)
            {
                this.CallEvent(this._TrainerDiscoverFinished, this);
            }
        }
    }
}
