/*
 * Base for every device manager. It keeps its own devices in an observable internal list and
 * connects each added device's value and connection events to its own events. It gives default
 * null or false results for creation, scanning and discovery, which subclasses override. A manager
 * with sub-managers reports its devices plus theirs through Devices. The settings environment is
 * set once and pushed to the manager's devices and sub-managers. Initialized moves from false to
 * true once and then calls Initialize.
 */
using alroVel.Device.ANT;
using alroVel.Device.BlueGiga;
using alroVel.Device.Mock;
using alroVel.Device.Trainer;
using alroVel.Device.ValueReader;
using alroVel.Device.WinBLE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace alroVel.Device
{
    /// <summary>
    /// Base class for every device manager
    /// every device manager manages data aquisition from his devices and updates dravivioDeviceAttributeValues
    /// this class does 
    ///     - Devices storing
    ///     - knows all device informations (dravivioDeviceInfo)
    ///     - known all avaliable and supported attributes
    ///     - hold informations about scanning
    /// </summary>
    [XmlInclude(typeof(dravivioDeviceWinBleManager))]
    [XmlInclude(typeof(dravivioDeviceAntManager))]
    [XmlInclude(typeof(dravivioDeviceMockManager))]
    [XmlInclude(typeof(dravivioBlueGigaManager))]
    public abstract class dravivioDeviceManager : dravivioPropertyChangeNotificator, dravivioIDeviceValuesProvidersContainer, IDisposable
    {
        #region Logging
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
        #endregion

        #region Events

        #region _NewDeviceDiscorevd
        public delegate void dravivioDeviceManagerAction(dravivioDeviceManager manager);
        /// <summary>
        /// Every event is stored in a dravivioWeakEvent field that subclasses raise with CallEvent;
        /// the public add and remove accessors only pass handlers through to that field.
        /// </summary>
        protected dravivioWeakEvent<dravivioDeviceInfo.dravivioDeviceInfoAction> _NewDeviceDiscovered = new dravivioWeakEvent<dravivioDeviceInfo.dravivioDeviceInfoAction>();
        public event dravivioDeviceInfo.dravivioDeviceInfoAction NewDeviceDiscovered
        {
            add { _NewDeviceDiscovered += value;   }
            remove {  _NewDeviceDiscovered -= value;   }
        }
        #endregion

        #region _DeviceAdded
        protected dravivioWeakEvent<dravivioDevice.dravivioDeviceAction> _DeviceAdded = new dravivioWeakEvent<dravivioDevice.dravivioDeviceAction>();
        public event dravivioDevice.dravivioDeviceAction DeviceAdded
        {
            add{     _DeviceAdded += value;    }
            remove   {   _DeviceAdded -= value;  }
        }
        #endregion

        #region _DeviceRemoved
        protected dravivioWeakEvent<dravivioDevice.dravivioDeviceAction> _DeviceRemoved = new dravivioWeakEvent<dravivioDevice.dravivioDeviceAction>();
        public event dravivioDevice.dravivioDeviceAction DeviceRemoved
        {
            add { _DeviceRemoved += value;    }
            remove { _DeviceRemoved -= value; }
        }
        #endregion

        #region _DeviceConnectionStatusChanged
        protected dravivioWeakEvent<dravivioDevice.dravivioDeviceAction> _DeviceConnectionStatusChanged = new dravivioWeakEvent<dravivioDevice.dravivioDeviceAction>();
        public event dravivioDevice.dravivioDeviceAction DeviceConnectionStatusChanged
        {
            add { _DeviceConnectionStatusChanged += value;    }
            remove { _DeviceConnectionStatusChanged -= value; }
        }
        #endregion

        #region TraienrConnectionStatusChanged
        protected dravivioWeakEvent<dravivioDevice.dravivioDeviceAction> _TrainerConnectionStatusChanged = new dravivioWeakEvent<dravivioDevice.dravivioDeviceAction>();
        public event dravivioDevice.dravivioDeviceAction TrainerConnectionStatusChanged
        {
            add { _TrainerConnectionStatusChanged += value; }
            remove { _TrainerConnectionStatusChanged -= value; }
        }
        #endregion

        #region _NewValue
        protected dravivioWeakEvent<dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction> _NewValue =new dravivioWeakEvent<dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction>();
        public event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue
        {
            add     {       _NewValue += value;     }
            remove      {       _NewValue -= value;    }
        }
        #endregion

        #region _NewTrainerDiscovered
        protected dravivioWeakEvent<dravivioDeviceInfo.dravivioDeviceInfoAction> _NewTrainerDiscovered = new dravivioWeakEvent<dravivioDeviceInfo.dravivioDeviceInfoAction>();
        public event dravivioDeviceInfo.dravivioDeviceInfoAction NewTrainerDiscovered
        {
            add { _NewTrainerDiscovered += value; }
            remove {_NewTrainerDiscovered -= value; }
        }
        #endregion
 
        #region _DeviceDiscoverFinished
        protected dravivioWeakEvent<dravivioDeviceManagerAction> _DeviceDiscoverFinished = new dravivioWeakEvent<dravivioDeviceManagerAction>();
        public event dravivioDeviceManagerAction DeviceDiscoverFinished
        {
            add {    _DeviceDiscoverFinished += value;  }
            remove      { _DeviceDiscoverFinished -= value; }
        }
        #endregion
        #region _TrainerDiscoverFinished
        protected dravivioWeakEvent<dravivioDeviceManagerAction> _TrainerDiscoverFinished = new dravivioWeakEvent<dravivioDeviceManagerAction>();
        public event dravivioDeviceManagerAction TrainerDiscoverFinished
        {
            add { _TrainerDiscoverFinished += value; }
            remove { _TrainerDiscoverFinished -= value; }
        }
        #endregion

        #region _TrainerAdded
        /// <summary>
        /// Carries the reporting manager, the trainer device and its trainer type; the main manager
        /// uses these to set up its trainer.
        /// </summary>
        public delegate void dravivioDeviceTrainerAddedAction(dravivioDeviceManager manager, dravivioDevice trainerDevice, dravivioTrainerType trainerType);
        protected dravivioWeakEvent<dravivioDeviceTrainerAddedAction> _TrainerAdded = new dravivioWeakEvent<dravivioDeviceTrainerAddedAction>();
        public event dravivioDeviceTrainerAddedAction TrainerAdded
        {
            add { _TrainerAdded += value; }
            remove { _TrainerAdded -= value; }
        }
        #endregion    
        #endregion

        #region Initialize
        bool initialized = false;
        [XmlIgnore]
        internal bool Initialized
        {
            get { return initialized; }
            set
            {
                // The flag only goes one way: resetting true to false throws, a repeated value is
                // ignored, and the first change from false to true calls Initialize once.
                if (!value && initialized)
                    throw new InvalidOperationException("cannot mark manager that is not initialized if already is !!!");
                if (value == initialized)
                    return;
                // The flag is set before Initialize runs, so an override that reads Initialized
                // already sees true.
                initialized = true;
                Initialize();
            }
        }
        protected virtual void Initialize()
        {
        }
        #endregion

        #region Result Getters
        /// <summary>
        /// get device by id
        /// </summary>
        /// <param name="devID"></param>
        /// <returns></returns>
        public dravivioDevice GetDeviceByID(dravivioDeviceID devID)
        {
            return GetDeviceByID(devID.IDValue);
        }
        /// <summary>
        /// get device by string id
        /// </summary>
        /// <param name="devID"></param>
        /// <returns></returns>
        public dravivioDevice GetDeviceByID(string devID)
        {
            // Linear search over Devices, which includes sub-managers' devices. It returns the
            // first device whose IDValue matches, or null if none does.
            var res = this.Devices.Where(obj => obj.DeviceInfo.DeviceID.IDValue == devID);
            if (res.Count() == 0)
                return null;
            return res.First();
        }

        /// <summary>
        /// Wraps internalDeviceList and is exposed as ManagedDevices; the constructor builds it.
        /// </summary>
        private dravivioDeviceCollection publicDeviceList;
        /// <summary>
        /// List of all manager managed devices
        /// </summary>
        [XmlArray]
        public dravivioDeviceCollection ManagedDevices
        {
            get
            {
                return publicDeviceList;
            }
        }

        /// <summary>
        /// sub managers of this manager
        /// </summary>
        public virtual dravivioDeviceManager[] SubManagers
        {
            get { return null; }
        }
        /// <summary>
        /// all devices managed by manager or his subManagers
        /// </summary>
        [XmlIgnore]
        public dravivioDevice[] Devices
        {
            get
            {
                // A manager without sub-managers returns its own list. Otherwise each non-null
                // sub-manager's Devices is added, recursively. Example: a main manager with no
                // devices of its own, where ANT holds 2 and Windows BLE holds 1, returns 3.
                if(this.SubManagers == null || this.SubManagers.Length == 0)
                    return internalDeviceList.ToArray();

                List<dravivioDevice> res = new List<dravivioDevice>();
                res.AddRange(publicDeviceList);
                foreach (var subMan in SubManagers)
                {
                    if(subMan != null)
                        res.AddRange(subMan.Devices);
                }
                return res.ToArray();
            }
        }
        /// <summary>
        /// all trainers discovered by device
        /// </summary>
        public virtual dravivioDeviceInfo[] DiscoveredTrainers
        {
            get
            {
                // Null means the manager does not discover trainers.
                return null;
            }
        }

        /// <summary>
        /// all discovered devices, should return nonnull value only for discovery devices
        /// </summary>
        public virtual dravivioDeviceInfo[] DiscoveredDevices
        {
            get { return null; }
        }
        #endregion

        #region scanning

        public virtual void StopScanningDevices()
        {
        }

        public virtual void StopScanningTrainers()
        {
        }

        /// <summary>
        /// true if manager did not finish scanning
        /// </summary>
        public virtual bool ScanInProgress
        {
            // The main manager combines these flags to decide when discovery has finished.
            get { return false; }
        }

        
        /// <summary>
        /// start scanning for new devices
        /// </summary>
        public virtual bool ScanForNewDevices()
        {
            // Returns true only when a scan was actually started.
            return false;
        }
        #endregion

        /// <summary>
        /// returns devices that supports passed attribute
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public dravivioDevice[] GetDevicesForAttribute(dravivioAttribute attribute)
        {
            // Filters the combined Devices by each device's SupportedAttributes.
            return Devices.Where(obj => obj.DeviceInfo.SupportedAttributes.Contains(attribute)).ToArray();
        }

        public virtual dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            return null;
        }

        public virtual bool DestroyDevice(dravivioDevice dev)
        {
            return false;
        }

        public virtual dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo)
        {
            return null;
        }

        public virtual dravivioDevice CreateTrainer(dravivioDeviceInfo DeviceInfo, dravivioTrainerType trainerType)
        {
            // Before initialization the requested type is stored in discoverTrainerType for the
            // single-argument CreateTrainer to use. After initialization the type is ignored and
            // the call only delegates.
            if (this.Initialized)
                return CreateTrainer(DeviceInfo);
            discoverTrainerType = trainerType;
            return CreateTrainer(DeviceInfo);
        }

        public bool IsDeviceCreated(dravivioDeviceInfo devinf)
        {
            // Checks only this manager's own devices, not those of sub-managers, using ContainsID
            // on the device ID. Entries with no info are skipped, and the loop runs over a copied
            // array.
            foreach (var i in internalDeviceList.Select(x => x.DeviceInfo).ToArray())
            {
                if (i != null && i.DeviceID.ContainsID(devinf.DeviceID))
                    return true;
            }
        
            return false;
        }

        public virtual bool ScanForNewTrainers(dravivioTrainerType trainerType)
        {
            return false;
        }

        /// <summary>
        /// Settings enviroment, has to be setup before use of device manager ! there is no default enviroment ( only in mocks )
        /// </summary>
        [XmlIgnore]
        public virtual dravivioIDeviceEnvironment Settings
        {
            get { return settings; }
            set
            {
                // Settings can be set only once: the same value is ignored and replacing a
                // non-null environment throws. The new value goes to the current devices and to
                // each non-null sub-manager, which applies the same rule.
                if (settings == value)
                    return;
                if (settings != null)
                    throw new InvalidOperationException(
                        "Cannot rewrite settings environment here is possible just one time setup");
                settings = value;
                foreach (var dev in internalDeviceList.ToArray())
                {
                    dev.Settings = settings;
                }
                dravivioDeviceManager[] subs = this.SubManagers;
                if (subs != null)
                {
                    foreach (dravivioDeviceManager subMan in subs)
                    {
                        if(subMan != null)
                            subMan.Settings = settings;
                    }
                }
            }
        }

        /// <summary>
        /// Null until Settings is assigned; devices added before that receive null.
        /// </summary>
        protected dravivioIDeviceEnvironment settings = null;

        /// <summary>
        /// Set by CreateTrainer with a trainer type, but only before initialization.
        /// </summary>
        protected dravivioTrainerType discoverTrainerType;


        public virtual void Dispose()
        {
            // Disconnects this manager's own devices, then disposes each sub-manager.
            foreach (var i in this.internalDeviceList)
            {
                i.Disconnect();
            }

            dravivioDeviceManager[] subManagers = this.SubManagers;
            if (subManagers == null)
                return;
            foreach (var subM in subManagers)
            {
                subM.Dispose();
            }
        }

        protected dravivioCollectionNotificator<dravivioDevice> internalDeviceList = new dravivioCollectionNotificator<dravivioDevice>();

        public dravivioDeviceManager()
        {
            // The list handlers are attached before the public wrapper is built, so every device
            // added afterwards is connected through ItemAdded.
            internalDeviceList.ItemAdded += InternalDeviceList_ItemAdded;
            internalDeviceList.ItemRemoved += InternalDeviceList_ItemRemoved;
            publicDeviceList = new dravivioDeviceCollection(this, internalDeviceList);
        }


        private void InternalDeviceList_ItemRemoved(object sender, EventArgs e)
        {
            // The sender is the device itself. Its handlers are removed before DeviceRemoved
            // fires, so a removed device stops feeding this manager's events.
            dravivioDevice dev = (dravivioDevice)sender;
            dev.NewValue -= device_NewValue;
            dev.ConnectionStatusChanged -= device_ConnectionStatusChanged;
            dev.Settings = settings;
            CallEvent(_DeviceRemoved, dev);
        }
        private void InternalDeviceList_ItemAdded(object sender, EventArgs eventArgs)
        {
            // Connects the device's events and gives it the current settings, which may still be
            // null, before DeviceAdded is raised.
            dravivioDevice dev = (dravivioDevice)sender;
            dev.NewValue += device_NewValue;
            dev.ConnectionStatusChanged += device_ConnectionStatusChanged;
            dev.Settings = settings;
            CallEvent(_DeviceAdded, dev);
        }

        protected virtual void device_ConnectionStatusChanged(dravivioDevice dev)
        {
            // Virtual so subclasses can react to connection changes; the base only raises the
            // event again.
            CallEvent(_DeviceConnectionStatusChanged, dev);
        }

        protected virtual void device_NewValue(dravivioDeviceAttributeValue val)
        {
            CallEvent(_NewValue, val);
        }

        #region IDeviceValuesProvidersContainer

        [XmlIgnore]
        public dravivioIDeviceValuesProvider[] ValuesProviders
        {
            get
            {
                // The combined Devices serve as the value providers, so sub-managers' devices are
                // included.
                return this.Devices;
            }
        }
        #endregion
    }
}
