/*
 * Holds the core device layer: sensor readers record attribute values into devices, and each
 * reader's source and attribute map to a priority that decides which reading a device keeps. A
 * dravivioDevice keeps one latest value per attribute, which goes stale after VALID_TIME. It also
 * tracks queued commands and raises weak events for new values, finished commands and connection
 * changes. dravivioDeviceCollection mirrors a manager's collection and blocks manual edits once
 * the manager is initialized. Alongside these are environment providers for weight, circumference
 * and gear ratio, a time-limited moving average, a hardware fingerprint built from WMI data, and
 * the serializable configuration, ID and info types.
 */
using alroVel.Device.Trainer;

using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Device
{
    /// <summary>
    /// Maps a reader source and attribute to the priority used when a device decides whether a new
    /// value may replace the stored one; higher wins.
    /// </summary>
    public static class dravivioDevicePriorities
    {
        /// <summary>
        /// Simulator readings always get -1000, so any other source's valid value outranks them. A
        /// pair not matched below, including the sources that merely break out of the inner switch,
        /// gets the default of 100. For example, (SpeedOnlySensor, Speed) gives 120, while
        /// (Trainer_FEC_StationaryBikePage, Speed) gives 100.
        /// </summary>
        public static int GetPriorityForReader(ReaderSource src, dravivioAttribute attribute)
        {
            if (src == ReaderSource.Simulator)
            {
                return -1000;
            }
            switch (attribute)
            {
                // Dedicated power meters rank above trainer FE-C pages. PowerMeter_PowerCal is
                // deliberately low at 40, so most other power sources displace it.
                case dravivioAttribute.Power:
                    {
                        switch (src)
                        {
                            case ReaderSource.PowerMeter_Pedal:
                                return 200;
                            case ReaderSource.PowerMeter_Crank:
                                return 150;
                            case ReaderSource.PowerMeter_RearHub:
                                return 120;
                            case ReaderSource.Ant_Torq_Freqence_reader:
                                return 160;
                            case ReaderSource.Trainer_FEC_TrainerTorqPage:
                                return 110;
                            case ReaderSource.Trainer_FEC_StationaryBikePage:
                                return 109;
                            case ReaderSource.Trainer_FEC_TrainerReader:
                                return 108;
                            case ReaderSource.PowerMeter_general:
                                return 105;
                            case ReaderSource.PowerMeter_PowerCal:
                                return 40;
                                
                        }
                        break;
                    }
                // Crank and the torque/frequency reader rank highest for cadence. The three
                // sources listed at the end break out and get the default 100.
                case dravivioAttribute.Cadence:
                    {
                        switch (src)
                        {
                            case ReaderSource.PowerMeter_Crank:
                                return 200;
                            case ReaderSource.PowerMeter_Pedal:
                                return 150;
                            case ReaderSource.CadenceOnlySensor:
                                return 120;
                            case ReaderSource.ComboSensor:
                                return 110;
                            case ReaderSource.PowerMeter_general:
                                return 100;
                            case ReaderSource.PowerMeter_RearHub:
                                return 50;
                            case ReaderSource.Ant_Torq_Freqence_reader:
                                return 190;
                            case ReaderSource.Trainer_FEC_StationaryBikePage:
                                return 90;
                            case ReaderSource.Trainer_FEC_TrainerReader:
                                return 90;
                            case ReaderSource.Talrodor_Indoor_HUB:
                                return 40;
                            case ReaderSource.HeartRateSensor:
                            case ReaderSource.Trainer_FEC_GeneralDataPage:
                            case ReaderSource.Trainer_FEC_TrainerTorqPage:
                                break;
                        }
                        break;
                    }
                // Pedal and crank power meters rank low for speed (10), so a wheel-based sensor or
                // a rear hub (130) takes over when present.
                case dravivioAttribute.Speed:
                    {
                        switch (src)
                        {
                            case ReaderSource.PowerMeter_Crank:
                            case ReaderSource.PowerMeter_Pedal:
                                return 10;
                            case ReaderSource.SpeedOnlySensor:
                                return 120;
                            case ReaderSource.ComboSensor:
                                return 110;
                            case ReaderSource.PowerMeter_RearHub:
                                return 130;
                            case ReaderSource.PowerMeter_general:
                            case ReaderSource.PowerMeter_PowerCal:
                                return 100;
                            case ReaderSource.Trainer_FEC_TrainerTorqPage:
                                return 105;
                            case ReaderSource.Trainer_FEC_GeneralDataPage:
                                return 104;
                            case ReaderSource.CadenceOnlySensor:
                            case ReaderSource.HeartRateSensor:
                                break;
                        }
                        break;
                    }
                // Only these two sources get a lowered heart-rate priority (90). A heart-rate
                // sensor falls to the default 100 and so outranks them.
                case dravivioAttribute.HeartRate:
                    {
                        switch (src)
                        {
                            case ReaderSource.Kettler:
                            case ReaderSource.Cyclus2:
                                return 90;
                        }
                        break;
                    }
                case dravivioAttribute.Altitude:
                    break;
            }
            return 100;
        }

    }

    /// <summary>
    /// Attribute value carrying the priority it was recorded with; 100 is used when none is given.
    /// </summary>
    public class dravivioPriorityAttributeValue : dravivioAttributeValue
    {
        public const int DEFAULT_ATTRIBUTE_PRIORITY = 100;
        public dravivioPriorityAttributeValue(dravivioAttribute attribute, double value, int priority = DEFAULT_ATTRIBUTE_PRIORITY)
            : base(attribute, value)
        {
            Priority = priority;
        }

        public int Priority { get; private set; }
    }


    /// <summary>
    /// Reports only the transition of a key from valid to invalid, so the caller reacts once per
    /// outage rather than on every invalid reading.
    /// </summary>
    public class dravivioValidCheckHelper<TKey>
    {
        private Dictionary<TKey, bool> lastValid = new Dictionary<TKey, bool>();

        /// <summary>
        /// An unseen key counts as previously valid, so its first invalid reading returns true. For
        /// the sequence valid, invalid, invalid, valid, invalid, the results are false, true,
        /// false, false, true.
        /// </summary>
        public bool CheckNewInvalid(TKey key, bool isValid)
        {
            bool last;
            if (!lastValid.TryGetValue(key, out last))
            {
                last = true;
            }
            if (isValid)
            {
                // Only writes when recovering, so a key that stays valid never gets a dictionary
                // entry.
                if (!last)
                {
                    lastValid[key] = true;
                }
                return false;
            }
            else
            {
                if (!last) return false;
                lastValid[key] = false;
                return true;
            }
        }

        /// <summary>
        /// Lazily yields the values whose key just turned invalid. Because CheckNewInvalid mutates
        /// state, enumerating the result twice gives different output. A null sequence yields
        /// nothing.
        /// </summary>
        public IEnumerable<TValue> GetNewInvalidValues<TValue>(IEnumerable<TValue> values, Func<TValue, TKey> keyFunc) where TValue : IValidatable
        {
            if (values == null) yield break;
            foreach (var value in values)
            {
                if (CheckNewInvalid(keyFunc(value), value.IsValid))
                {
                    yield return value;
                }
            }
        }
    }
}

namespace alroVel.Device
{
    /// <summary>
    /// Serializable snapshot of the main manager's setup: the device list, the trainer selection
    /// and a legacy trainer type.
    /// </summary>
    public class dravivioDeviceMainManagerConfiguration
    {
        public dravivioDeviceMainManagerConfiguration()
        {
        }

        public bool BlueGigaSwitch { get; set; }

        public List<dravivioDeviceInfo> Devices { get; } = new List<dravivioDeviceInfo>();

        public string TrainerID { get; set; }
        public alroVel.Device.Trainer.dravivioTrainerType TrainerTypeApi { get; set; }

        [System.ComponentModel.DefaultValue(dravivioDeviceTrainerType.Disabled)]
        public dravivioDeviceTrainerType TrainerType { get; set; }

        /// <summary>
        /// Ignored until the manager is initialized. Otherwise the device list is rebuilt from
        /// scratch and the legacy TrainerType is reset to Disabled, so only TrainerTypeApi carries
        /// the trainer choice afterwards.
        /// </summary>
        public void Update(dravivioDeviceMainManager m)
        {
            if (!m.Initialized) return;
            BlueGigaSwitch = m.SwitchUseBlueGiga;
            Devices.Clear();
            if (m.Trainer == null)
            {
                TrainerID = null;
            }
            else
            {
                // TrainerID stays null when the trainer has no resistance controller device.
                TrainerID = m.Trainer.ResistanceContorollerDevice?.DeviceInfo.DeviceID.IDValue;
                TrainerTypeApi = m.Trainer.TrainerType;
                TrainerType = dravivioDeviceTrainerType.Disabled;
            }
            Devices.AddRange(m.Devices.Select(d => d.DeviceInfo));
        }

        /// <summary>
        /// Migrates the legacy TrainerType into TrainerTypeApi. It returns true whenever it changed
        /// state. Disabled means there is nothing to do. Without a TrainerID the legacy type is
        /// just cleared. Otherwise the converter fills TrainerTypeApi, only if it is still null,
        /// before the legacy field is cleared.
        /// </summary>
        internal bool ConvertOldTrainerType()
        {
            if (TrainerType == dravivioDeviceTrainerType.Disabled) return false;
            if (TrainerID == null)
            {
                TrainerType = dravivioDeviceTrainerType.Disabled;
                return true;
            }
            if (TrainerTypeApi == null)
            {
                var converter = new dravivioDeviceTrainerTypeConverter(null);
                TrainerTypeApi = converter.Convert(TrainerType);
            }
            TrainerType = dravivioDeviceTrainerType.Disabled;
            return true;
        }
    }

}

namespace alroVel.Device
{
    /// <summary>
    /// Environment with fixed weight and circumference and a gear ratio the user can step up or
    /// down.
    /// </summary>
    public class dravivioDeviceManualEnvironment : dravivioIDeviceEnvironment
    {
        private double ratio;
        private double circumference;
        private double weight;

        public dravivioDeviceManualEnvironment(double weight, double circumference, double ratio)
        {
            this.weight = weight;
            this.circumference = circumference;
            this.ratio = ratio;
        }

        /// <summary>
        /// Steps the ratio by 0.5, clamped to at most 5. For example, 4.8 becomes 5.3 and is
        /// clamped to 5. The constructor value itself is not clamped until the first gear change.
        /// </summary>
        public void GearUp()
        {
            ratio += 0.5;

            if (ratio >= 5)
                ratio = 5;
        }

        /// <summary>
        /// Steps down by 0.5 with a floor of 1; for example, 1.2 becomes 0.7 and is clamped to 1.
        /// </summary>
        public void GearDown()
        {
            ratio -= 0.5;

            if (ratio <= 1)
                ratio = 1;
        }

        public double Weight
        {
            get { return weight; }
        }

        public double Circumference => circumference;
        public double GearRatio => ratio;
    }
}

namespace alroVel.Device
{
    /// <summary>
    /// Moving average over at most winSize recent values, further limited to those recorded within
    /// timeLimit.
    /// </summary>
    public class dravivioDeviceValueSmooting
    {
        /// <summary>
        /// The list capacity set in the constructor is what RecordValue uses as the window size.
        /// window and timestamps are parallel lists whose index 0 is the oldest entry.
        /// </summary>
        private List<double> window;
        private List<DateTime> timestamps;
        private TimeSpan timeLimit;

        public dravivioDeviceValueSmooting(int winSize, TimeSpan timeLimit)
        {
            window = new List<double>(winSize);
            timestamps = new List<DateTime>(winSize);
            this.timeLimit = timeLimit;
        }


        /// <summary>
        /// Despite the name, this drops the oldest entry, at the front, from both lists, keeping
        /// them aligned.
        /// </summary>
        private void RemoveLast()
        {
            window.RemoveAt(0);
            timestamps.RemoveAt(0);
        }

        private void AddNew(double v)
        {
            window.Add(v);
            timestamps.Add(DateTime.Now);
        }

        /// <summary>
        /// Drops entries from the front while they are older than timeLimit. Because entries are in
        /// time order, it stops at the first fresh one.
        /// </summary>
        private void RemoveOld()
        {
            while (window.Count > 0)
            {
                if (DateTime.Now.Subtract(timestamps[0]) > timeLimit)
                    RemoveLast();
                else break;
            }
        }

        /// <summary>
        /// Expires stale entries first, then adds the value, evicting the oldest when the window is
        /// full, and returns the mean. With winSize 3, recording 10, 20 and 30 returns 10, 15 and
        /// 20; recording 40 next evicts 10 and returns 30. The lock on window serializes concurrent
        /// callers.
        /// </summary>
        public double RecordValue(double value)
        {
            lock (window)
            {
                RemoveOld();

                if (window.Count < window.Capacity) AddNew(value);
                else
                {
                    RemoveLast();
                    AddNew(value);
                }
                return window.Average();
            }
        }
    }
}

namespace alroVel.Device
{
    using System;
    using System.Linq;

    /// <summary>
    /// Builds a cached machine fingerprint by hashing CPU, BIOS and baseboard identifiers read
    /// through WMI.
    /// </summary>
    public static class dravivioHwFingerPrint
    {
        public static string MachineName()
        {
            return Environment.MachineName;
        }
        /// <summary>
        /// Computed once per process and kept in _fingerPrint. The three identifier groups are
        /// joined with labels, hashed with GetSaveHash, and given a fixed suffix.
        /// </summary>
        public static string FingerPrint()
        {
            if (string.IsNullOrEmpty(_fingerPrint))
            {
                _fingerPrint = alroVel.IO.dravivioSaveCheckValidator.GetSaveHash("CPU >> " + CpuId() + "\nBIOS >> " +
                                          BiosId() + "\nBASE >> " + BaseId())
                              + "_VTWIN";
                log.Info("FingerPrint " + _fingerPrint); ;
            }
            return _fingerPrint;
        }

        /// <summary>
        /// Returns all instances of the WMI class, or null after logging a warning if the query
        /// fails. Identifier treats null as "no value".
        /// </summary>
        static System.Management.ManagementObjectCollection ClassObjects(string wmiClass)
        {
            try
            {
                var mc = new System.Management.ManagementClass(wmiClass);
                return mc.GetInstances();
            }
            catch (Exception ex)
            {
                log.Warn("Cannot get ManagementClass wmiClass=" + wmiClass, ex);
                return null;
            }
        }

        // try to get defined identifier by defined wmi property key(s)
        private static string Identifier(System.Management.ManagementObjectCollection moc, string wmiProperty)
        {
            string result = "";
            if (moc == null) return result;
            // Takes the property from the first instance that yields it. An instance whose
            // property is missing or null throws, which is swallowed, and the next instance is
            // tried. The loop breaks after the first success.
            foreach (System.Management.ManagementObject mo in moc)
            {
                if (result == "")
                {
                    try
                    {
                        result = mo[wmiProperty].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Prefers UniqueId, then ProcessorId. If neither is available, it falls back to Name, or
        /// Manufacturer when Name is empty, with MaxClockSpeed appended.
        /// </summary>
        static string CpuId()
        {
            var moc = ClassObjects("Win32_Processor");
            var retVal = Identifier(moc, "UniqueId");
            if (retVal != "") return retVal;
            retVal = Identifier(moc, "ProcessorId");
            if (retVal != "") return retVal;
            retVal = Identifier(moc, "Name");
            if (retVal == "") retVal = Identifier(moc, "Manufacturer");
            retVal += Identifier(moc, "MaxClockSpeed");
            return retVal;
        }

        /// <summary>
        /// Concatenates several BIOS properties. Missing ones contribute empty strings, so the
        /// result may be partial or empty.
        /// </summary>
        static string BiosId()
        {
            var moc = ClassObjects("Win32_BIOS");
            return Identifier(moc, "Manufacturer") + Identifier(moc, "SMBIOSBIOSVersion") +
                Identifier(moc, "IdentificationCode") + Identifier(moc, "SerialNumber") +
                Identifier(moc, "ReleaseDate") + Identifier(moc, "Version");
        }

        static string BaseId()
        {
            var moc = ClassObjects("Win32_BaseBoard");
            return Identifier(moc, "Model") + Identifier(moc, "Manufacturer") + Identifier(moc, "Name") + Identifier(moc, "SerialNumber");
        }

        /// <summary>
        /// Initialized before the first FingerPrint call logs, as a static field initializer.
        /// </summary>
        private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod());
        private static string _fingerPrint = string.Empty;
    }
}

namespace alroVel.Device
{
    /// <summary>
    /// Environment derived from a user and their bike: combined weight, wheel perimeter and the
    /// currently selected gear's ratio.
    /// </summary>
    public class dravivioDeviceUserDefinedEnvironment : dravivioIDeviceEnvironment
    {
        private User.Bike.dravivioBike bike;
        private User.dravivioUser user;

        public dravivioDeviceUserDefinedEnvironment(User.dravivioUser user, User.Bike.dravivioBike bike)
        {
            // Both arguments are required because every property dereferences them.
            if (user == null || bike == null) throw new InvalidOperationException("cannot create environment -> missig parameter");


            this.user = user;
            this.bike = bike;
        }

        public User.dravivioUser User
        {
            get { return user; }
        }

        public User.Bike.dravivioBike Bike
        {
            get { return bike; }
        }

        /// <summary>
        /// Total system weight, rider plus bike, for example 75 + 9 = 84.
        /// </summary>
        public double Weight
        {
            get { return user.Weight + bike.Weight; }
        }

        public double Circumference => bike.Perimeter;
        public double GearRatio => bike.Gears.SelectedGear.GearRatio;
    }
}

namespace alroVel.Device
{
    using Collections;

    /// <summary>
    /// View of a manager's device collection. It follows additions and removals there through
    /// events and rejects direct edits once the manager is initialized.
    /// </summary>
    public class dravivioDeviceCollection : dravivioCollectionNotificator<dravivioDevice>
    {
        private dravivioDeviceManager manager;
        private dravivioCollectionNotificator<dravivioDevice> managerCollection;

        public dravivioDeviceCollection(dravivioDeviceManager manager, dravivioCollectionNotificator<dravivioDevice> managerCollection)
        {
            this.managerCollection = managerCollection;

            this.manager = manager;

            // The manager collection's events pass the affected device as sender, which the
            // handlers cast back.
            managerCollection.ItemAdded += managerCollection_ItemAdded;
            managerCollection.ItemRemoved += managerCollection_ItemRemoved;
        }

        /// <summary>
        /// Uses base.Remove so that mirroring is not blocked by the initialization lock in the
        /// override.
        /// </summary>
        private void managerCollection_ItemRemoved(object sender, EventArgs e)
        {
            base.Remove((dravivioDevice)sender);
        }

        /// <summary>
        /// Gives each mirrored device the manager's environment before adding it. The Settings
        /// setter throws if the device already holds a different environment. base.Add bypasses the
        /// ID checks and lock of the override.
        /// </summary>
        private void managerCollection_ItemAdded(object sender, EventArgs e)
        {
            if (Contains((dravivioDevice)sender)) return;
            ((dravivioDevice)sender).Settings = manager.Settings;
            base.Add((dravivioDevice)sender);
        }

        /// <summary>
        /// Silently ignores items without an ID, items whose DeviceID equals (==) one already
        /// present, and the same instance. Only a genuinely new device reaches the initialization
        /// check and throws.
        /// </summary>
        public override void Add(dravivioDevice item)
        {
            if (item.DeviceInfo == null || item.DeviceInfo.DeviceID == null) return;

            // Every existing item's DeviceInfo is dereferenced here, so items in the collection
            // are expected to have one.
            if (this.Count(obj => obj.DeviceInfo.DeviceID == item.DeviceInfo.DeviceID) > 0) return;
            if (Contains(item)) return;

            if (manager.Initialized)
            {
                throw new InvalidOperationException("Devices manager is locked for manuall adding of devices !!!");
            }

            base.Add(item);
        }

        /// <summary>
        /// Same rules as Add, with the check for the same instance done first.
        /// </summary>
        public override void Insert(int index, dravivioDevice item)
        {
            if (Contains(item)) return;

            if (item.DeviceInfo == null || item.DeviceInfo.DeviceID == null) return;

            if (this.Count(obj => obj.DeviceInfo.DeviceID == item.DeviceInfo.DeviceID) > 0) return;


            if (manager.Initialized)
            {
                throw new InvalidOperationException("Devices manager is locekd for manuall adding of devices !!!");
            }


            base.Insert(index, item);
        }

        /// <summary>
        /// Manual removal is refused once initialized; removals coming from the manager go through
        /// the event handler instead.
        /// </summary>
        public override bool Remove(dravivioDevice item)
        {
            if (manager.Initialized)
            {
                throw new InvalidOperationException("Devices manager is locekd for manuall removing of devices !!!");
            }

            return base.Remove(item);
        }
    }
}

namespace alroVel.Device
{
    using Command;

    /// <summary>
    /// Base for all devices. Subclasses push readings through the RecordValue overloads, queue
    /// commands and report results, and override ConnectionStatus, MainType and
    /// SetSupportedCommands.
    /// </summary>
    public abstract class dravivioDevice : dravivioPropertyChangeNotificator, dravivioIDevice, ValueReader.dravivioIDeviceValuesProvider
    {
        /// <summary>
        /// Latest accepted value per attribute, guarded by its own lock because readers and
        /// consumers may run on different threads.
        /// </summary>
        private Dictionary<dravivioAttribute, dravivioDeviceAttributeValue> recorderValues = new Dictionary<dravivioAttribute, dravivioDeviceAttributeValue>();
        protected dravivioDeviceCommandType[] supportedCommands;
        protected dravivioIDeviceEnvironment settings;
        private dravivioDeviceConnectionStatus lastConnectionStatus = dravivioDeviceConnectionStatus.Disconnected;

        private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        public delegate void dravivioDeviceAction(dravivioDevice dev);

        /// <summary>
        /// Can be assigned once, or re-assigned the same instance; a second, different environment
        /// throws.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        internal virtual dravivioIDeviceEnvironment Settings
        {
            get { return settings; }
            set
            {
                if (settings == value) return;
                if (settings != null)
                {
                    throw new InvalidOperationException("Cannot rewrite settings environment here is possible just one time setup");
                }
                settings = value;
            }
        }

        protected dravivioWeakEvent<dravivioDeviceAction> _ConnectionStatusChanged;
        public event dravivioDeviceAction ConnectionStatusChanged
        {
            add { _ConnectionStatusChanged += value; }
            remove { _ConnectionStatusChanged -= value; }
        }

        #region record values

        /// <summary>
        /// Registers the attribute as supported, which requires devInfo to be set. The new value
        /// replaces the stored one when that one has expired or has an equal or lower priority. For
        /// example, crank power at 150 is replaced by pedal power at 200, and a later crank reading
        /// at 150 is ignored until the pedal value becomes invalid after VALID_TIME. NewValue is
        /// raised for every reading, whether stored or not.
        /// </summary>
        protected virtual void RecordValue(dravivioAttribute atr, double value, int priority)
        {
            if (!devInfo.SupportedAttributes.Contains(atr))
            {
                devInfo.SupportedAttributes.Add(atr);
            }
            var val = new dravivioDeviceAttributeValue(this, atr, value, priority);
            lock (recorderValues)
            {
                if (recorderValues.ContainsKey(atr))
                {
                    var last = recorderValues[atr];
                    if (!last.IsValid || last.Priority <= priority)
                    {
                        recorderValues[atr] = val;
                    }
                }
                else
                {
                    recorderValues[atr] = val;
                }
            }
            CallEvent(_NewValue, val);
        }

        /// <summary>
        /// A null value is ignored; otherwise the priority comes from the source and the value's
        /// attribute.
        /// </summary>
        protected void RecordValue(dravivioAttributeValue value, ReaderSource source)
        {
            if (value == null)
            {
                return;
            }  
            RecordValue(value.Attribute, value.Value, dravivioDevicePriorities.GetPriorityForReader(source, value.Attribute));
        }

        protected void RecordValue(dravivioAttribute atr, double value, ReaderSource source)
        {
            RecordValue(atr, value, dravivioDevicePriorities.GetPriorityForReader(source, atr));
        }

        /// <summary>
        /// Each element is looked up with its own attribute, so one source can carry different
        /// priorities per attribute.
        /// </summary>
        protected void RecordValues(dravivioAttributeValue[] values, ReaderSource source)
        {
            if (values == null) return;

            foreach (var val in values)
            {
                RecordValue(val.Attribute, val.Value, dravivioDevicePriorities.GetPriorityForReader(source, val.Attribute));
            }
        }

        private dravivioWeakEvent<dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction> _NewValue;
        public event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue
        {
            add { _NewValue += value; }
            remove { _NewValue -= value; }
        }

        protected List<dravivioDeviceCommand> commandsToCall = new List<dravivioDeviceCommand>();


        private dravivioWeakEvent<dravivioDeviceCommandAction> _CommandFinished;
        public event dravivioDeviceCommandAction CommandFinished
        {
            add { _CommandFinished += value; }
            remove { _CommandFinished -= value; }
        }

        /// <summary>
        /// Calls the virtual SetSupportedCommands from the base constructor, so an override runs
        /// before the derived constructor's body.
        /// </summary>
        public dravivioDevice()
        {
            SetSupportedCommands();
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Name
        {
            get
            {
                // Falls back to ToString when there is no user-defined name; otherwise
                // devInfo.Name yields that name.
                if (string.IsNullOrEmpty(devInfo.UserDefinedName)) return ToString();
                return devInfo.Name;
            }
            set
            {
                devInfo.UserDefinedName = value;
            }
        }

        /// <summary>
        /// Base behaviour only publishes a ConnectionStatus change since the last call. Overrides
        /// are expected to call it after their own connection steps.
        /// </summary>
        public virtual void Connect()
        {
            if (lastConnectionStatus != ConnectionStatus)
            {
                OnPropertyChanged("ConnectionStatus");
                CallEvent(_ConnectionStatusChanged, this);
            }
            lastConnectionStatus = ConnectionStatus;
        }

        public virtual void Disconnect()
        {
        }

        public bool SupportCommandType(dravivioDeviceCommandType commandType)
        {
            if (supportedCommands == null) return false;
            return supportedCommands.Contains(commandType);
        }

        /// <summary>
        /// Queues the command and returns true. It returns false for null, for an instance already
        /// queued, or for a command type missing from supportedCommands.
        /// </summary>
        virtual public bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (cmd == null) return false;
            lock (commandsToCall)
            {
                if (commandsToCall.Contains(cmd)) return false;
                if (!SupportCommandType(cmd.CommandType)) return false;
                commandsToCall.Add(cmd);
            }
            return true;
        }

        virtual protected void SetSupportedCommands()
        {
        }

        protected void FinishCommandWithFailResult(dravivioDeviceCommand cmd, string errMessage)
        {
            FinishCommandWithResult(cmd, new dravivioDeviceCommandFailResult(errMessage));
        }

        /// <summary>
        /// Completes only a command that is still queued, so a second finish for the same command
        /// is ignored. The handler and the event run outside the lock.
        /// </summary>
        protected void FinishCommandWithResult(dravivioDeviceCommand cmd, dravivioDeviceCommandResult result)
        {
            if (cmd == null || result == null) return;
            lock (commandsToCall)
            {
                if (!commandsToCall.Contains(cmd)) return;
                commandsToCall.Remove(cmd);
            }
            cmd.FinishHandler(this, result);
            CallEvent(_CommandFinished, this, cmd);
        }

        virtual public dravivioDeviceMainType MainType
        {
            get { return dravivioDeviceMainType.Unspecify; }
        }

        #endregion

        protected dravivioDeviceInfo devInfo;

        public dravivioDeviceInfo DeviceInfo
        {
            get { return devInfo; }
            set
            {
                if (devInfo != null)
                {
                    throw new InvalidOperationException("cannot rewrite device info");
                }
                devInfo = value;
            }
        }

        public virtual dravivioDeviceConnectionStatus ConnectionStatus
        {
            get { return dravivioDeviceConnectionStatus.Disconnected; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public dravivioDeviceAttributeValue[] CurrentValues
        {
            get
            {
                // Only non-expired values are returned, as a copy taken under the lock.
                lock (recorderValues)
                {
                    return recorderValues.Values.Where(x => x.IsValid).ToArray();
                }
            }
        }

        /// <summary>
        /// Unlike CurrentValues, this returns the stored value even if it has expired, or null when
        /// the attribute was never recorded.
        /// </summary>
        public dravivioDeviceAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType)
        {
            lock (recorderValues)
            {
                return recorderValues.GetValueOrDefault(AttributeType);
            }
        }
    }

    /// <summary>
    /// Recorded reading that remembers its device, its priority and its creation time, and expires
    /// VALID_TIME later.
    /// </summary>
    public class dravivioDeviceAttributeValue : dravivioAttributeValue
    {
        public delegate void dravivioDeviceAttributeValueAction(dravivioDeviceAttributeValue val);

        public DateTime TimeStamp { get; } = DateTime.Now;

        private volatile bool isValid = true;

        public dravivioDeviceAttributeValue(dravivioDevice device, dravivioAttribute attribute, double value, int priority = 0)
            : base(attribute, value)
        {
            Device = device;
            Priority = priority;
        }

        public dravivioDevice Device { get; private set; }
        public int Priority { get; private set; }

        /// <summary>
        /// Expiry is latched in the volatile field, so once a value reports invalid it stays
        /// invalid. With the default of 10 seconds, a value read 9.9 s after creation is valid and
        /// one read at 10 s is not.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (!base.IsValid) return false;
                if (!isValid) return false;
                if (DateTime.Now.Subtract(TimeStamp) >= VALID_TIME)
                {
                    isValid = false;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Shared by all values; it is internal to the assembly so it can be tuned without exposing
        /// a setter.
        /// </summary>
        public static TimeSpan VALID_TIME { get; internal set; } = TimeSpan.FromSeconds(10);

    }

}

namespace alroVel.Device
{
    using ANT;
    using BlueGiga;

    /// <summary>
    /// Serializable device identifier. The XmlInclude attributes let the ANT and BlueGiga subtypes
    /// round-trip through the base type.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(ANT.dravivioDeviceAntID))]
    [System.Xml.Serialization.XmlInclude(typeof(ANT.dravivioDeviceAntDualID))]
    [System.Xml.Serialization.XmlInclude(typeof(dravivioDeviceBlueGigaID))]
    public class dravivioDeviceID
    {
        [XmlElement]
        virtual public string IDValue
        {
            get { return sDevID; }
            set { sDevID = value; }
        }

        protected string sDevID;

        /// <summary>
        /// Compares the string IDs with culture-sensitive CompareTo, and subclasses may widen the
        /// match. Both IDValue strings must be non-null.
        /// </summary>
        public virtual bool ContainsID(dravivioDeviceID singleID)
        {
            return IDValue.CompareTo(singleID.IDValue) == 0;
        }

        public override string ToString()
        {
            return IDValue;
        }
    }
}

namespace alroVel.Device
{
    using ANT;
    using WinBLE;
    using IP;
    using IP.Cyclus2;
    using Trainer;
    using COM;
    using COM.KETTLER;

    /// <summary>
    /// Serializable device description. The XmlInclude list enumerates the subtypes that may appear
    /// in a saved configuration.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(WinBLE.dravivioDeviceWinBleInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(ANT.dravivioDeviceAntInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(Mock.dravivioDeviceMockInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(COM.dravivioDeviceComInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(COM.KETTLER.dravivioDeviceComInfoKettler))]
    [System.Xml.Serialization.XmlInclude(typeof(BlueGiga.dravivioDeviceInfoBlueGiga))]
    [System.Xml.Serialization.XmlInclude(typeof(IP.dravivioDeviceIPInfo))]
    [System.Xml.Serialization.XmlInclude(typeof(IP.Cyclus2.dravivioDeviceInfoCyclus2))]
    public abstract class dravivioDeviceInfo
    {
        protected dravivioDeviceID id;
        protected dravivioTrainerType representedTrainerInfo;
        private string userDefinedName;

        private bool _isRemoteControl;
        public bool IsRemoteControl
        {
            get { return _isRemoteControl; }
            set { _isRemoteControl = value; }
        }

        public dravivioCollectionNotificator<dravivioAttribute> SupportedAttributes
        {
            get { return supportedAttributes; }
        }

        /// <summary>
        /// Grows at runtime as the device records new attributes; see dravivioDevice.RecordValue.
        /// </summary>
        protected dravivioCollectionNotificator<dravivioAttribute> supportedAttributes = new dravivioCollectionNotificator<dravivioAttribute>();

        [System.Xml.Serialization.XmlIgnore]
        public dravivioTrainerType RepresentedTrainerInfo
        {
            get { return representedTrainerInfo; }
            set { representedTrainerInfo = value; }
        }

        /// <summary>
        /// A device counts as a trainer exactly when trainer info has been attached.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsTrainer
        {
            get { return RepresentedTrainerInfo != null; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual dravivioDeviceConnectionInterface ConnectionInterface
        {
            get { return dravivioDeviceConnectionInterface.Unspecified; }
        }

        protected dravivioDeviceInfo()
        {
        }

        public delegate void dravivioDeviceInfoAction(dravivioDeviceInfo deviceInfo);

        /// <summary>
        /// Assignable once, like DeviceInfo on the device, so an identity cannot change after
        /// registration.
        /// </summary>
        public dravivioDeviceID DeviceID
        {
            get { return id; }
            set
            {
                if (id != null)
                {
                    throw new InvalidOperationException("cannot rewrite device ID");
                }
                id = value;
            }
        }

        [XmlElement]
        public string UserDefinedName
        {
            get { return userDefinedName; }
            set { userDefinedName = value; }
        }

        /// <summary>
        /// The user-defined name wins when non-empty; otherwise the subtype's ToString is used.
        /// </summary>
        [XmlIgnore]
        public virtual string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(userDefinedName)) return userDefinedName;
                return ToString();
            }
        }
        /// <summary>
        /// Uses the raw ID value, so id must be set before this is called.
        /// </summary>
        public virtual string GetActivityStatisticID()
        {
            return id.IDValue;
        }

        /// <summary>
        /// Uses the connection interface name, which is Unspecified unless a subtype overrides
        /// ConnectionInterface.
        /// </summary>
        public virtual string GetActivityStatisticProtocol()
        {
            return ConnectionInterface.ToString();
        }
    }
}
