/*
 * Edits one bike of a user and writes the changes back when the editor unloads. WithBike must run
 * first: it binds the bike and owner that DoLoad needs. DoLoad copies the bike onto this view
 * model with AutoMapper and takes the owner's device manager, subscribing to its device and
 * property events. It then fills the trainer, sensor and gear collections. DoUnload removes those
 * handlers, maps the values back onto the bike and saves only when the bike differs from the
 * fingerprint taken at load. Weight is held in metric, while WeightGui shows it in the owner's
 * unit system.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using AutoMapper;
using Caliburn.Micro;
using alroVel;
using alroVel.Cache;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.Synchronization;
using alroVel.User;
using alroVel.User.Bike;
using EvriNia.Controls;
using EvriNia.Helper;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// OnExitMessage is handled by unloading, so edits are also saved when the application exits.
    /// </summary>
    public class BikeEditViewModel : SubscribedViewModelBase, IHandle<OnExitMessage>
    {
        dravivioBike _bike;
        dravivioUser _owner;
        dravivioDeviceTrainer _trainer;
        dravivioDeviceMainManager _deviceManager;
        /// <summary>
        /// Set from the owner in WithBike and again in DoLoad; every weight conversion and the
        /// weight symbol depend on it.
        /// </summary>
        dravivioUser.dravivioUserUnitSystem _unitSystem;
        string _name;
        /// <summary>
        /// Weight in the owner's units, kept apart from the metric Weight that AutoMapper copies to
        /// and from the bike.
        /// </summary>
        float _weightGui;
        /// <summary>
        /// Snapshot of the bike taken at load; while it is null, Save maps values but never writes
        /// the bike.
        /// </summary>
        dravivioEditFingerPrint editFingerPrint;
        bool _supportGearing;
        /// <summary>
        /// Both collections are cleared and refilled in place rather than replaced, so bound views
        /// keep the same instance.
        /// </summary>
        ObservableCollection<dravivioDevice> _sensors = new ObservableCollection<dravivioDevice>();
        ObservableCollection<dravivioGear> _gears = new ObservableCollection<dravivioGear>();
        dravivioURLCache _urlCache;
        EvriNia.Controls.DialogService _dialogService;

		/// <summary>
		/// Bike and owner are not supplied here; instances come from IoC and receive them through
		/// WithBike.
		/// </summary>
		public BikeEditViewModel(dravivioURLCache urlCache, IEventAggregator messenger, EvriNia.Controls.DialogService dialogService) { _urlCache = urlCache; _dialogService = dialogService; }

        public bool UseBlueGiga
        {
            // Reads false until DoLoad has obtained the device manager.
            get
            {
                if (_deviceManager == null) return false;
                return _deviceManager.SwitchUseBlueGiga;
            }
            // Change notification comes from the device manager's PropertyChanged handler, not
            // from this setter.
            set
            {
                if (_deviceManager == null) return;
                if (_deviceManager.SwitchUseBlueGiga == value) return;

                _deviceManager.SwitchUseBlueGiga = value;
            }
        }

        public string TrainerFullName
        {
            get { return TrainerType?.GetFullName(true); }
        }

        public dravivioBike Bike
        {
            get { return _bike; }
        }

        public dravivioDeviceMainManager DeviceManager
        {
            get { return _deviceManager; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; NotifyOfPropertyChange(); }
        }

        public string NameGui
        {
            get { return Name; }
            set
            {
                // Trimming comes before the mandatory and 200-character checks, so padded or
                // whitespace-only input is judged by its trimmed form.
                value = Validations.Trim(value);
                Validations.CheckMandatory(value);
                Validations.CheckMaxLength(value, 200);
                Name = value;

                NotifyOfPropertyChange();
            }
        }

        public float Weight { get; set; }

        public float WeightGui
        {
            get { return _weightGui; }
            set
            {
                // The limits are 5 and 30 metric units converted to the user's units and rounded
                // inward. For example, if they convert to 11.02 and 66.14, the accepted range is
                // 12 to 66.
                Validations.CheckMinMax(value, Math.Ceiling(ConvertWeightFromMetric(5f)), Math.Floor(ConvertWeightFromMetric(30f)));

                _weightGui = value;

                // The metric value is rounded to 2 decimals, so a round trip through the user's
                // units may differ slightly from the entry.
                Weight = (float)Math.Round(UnitHelper.ConvertUnitToMetric(UnitHelper.Quantity.Weight, value, _unitSystem), 2);
                NotifyOfPropertyChange();
            }
        }

        public string WeightSymbol
        {
            get { return UnitHelper.GetUnitSymbol(UnitHelper.Quantity.Weight, _unitSystem); }
        }

        public float Perimeter { get; set; }

        public float PerimeterGui
        {
            // The display value is Perimeter times 1000, and the setter divides by 1000. The
            // accepted 50–3000 range therefore stores 0.05–3.
            get { return Perimeter * 1000; }
            set
            {
                Validations.CheckMinMax(value, 50f, 3000f);

                Perimeter = (float)value / 1000;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Reads the bike directly, so ChangeAvatar has to raise this property's change itself.
        /// </summary>
        public string AvatarURL { get { return _bike.AvatarURL; } }

        public dravivioDeviceTrainer Trainer
        {
            get { return _trainer; }
            private set
            {
                _trainer = value;
                NotifyOfPropertyChange();
                // TrainerType and TrainerFullName are derived from the trainer, so they are
                // notified along with it.
                NotifyOfPropertyChange(() => TrainerType);
                NotifyOfPropertyChange(() => TrainerFullName);
            }
        }

        public dravivioTrainerType TrainerType
        {
            get
            {
                if (_trainer == null) return null;
                return _trainer.TrainerType;
            }
        }

        public bool SupportGearing
        {
            get { return _supportGearing; }
            set
            {
                _supportGearing = value;
                NotifyOfPropertyChange();
            }
        }

        public ObservableCollection<dravivioDevice> Sensors
        {
            get { return _sensors; }
        }

        public ObservableCollection<dravivioGear> Gears
        {
            get { return _gears; }
        }

        public dravivioUser LoggedUser { get; set; }

        /// <summary>
        /// Returns this so it can be chained onto IoC.Get. Only Name is copied here; the remaining
        /// fields are mapped in DoLoad.
        /// </summary>
        public BikeEditViewModel WithBike(dravivioBike bike, dravivioUser owner)
        {
            _bike = bike;
            _owner = owner;
            _unitSystem = owner.UnitSystem;
            Name = bike.Name;

            LoggedUser = owner;

            return this;
        }

        /// <summary>
        /// Writes the field rather than the WeightGui setter, so a stored weight outside the
        /// accepted range is still shown without failing validation.
        /// </summary>
        public void SetWeightGui()
        {
            _weightGui = ConvertWeightFromMetric(Weight);
            NotifyOfPropertyChange(() => WeightGui);
        }

        float ConvertWeightFromMetric(float weight)
        {
            return (float)Math.Round(UnitHelper.ConvertUnitFromMetric(UnitHelper.Quantity.Weight, weight, _unitSystem), 2);
        }

        public void TrainerDetail(dravivioDevice trainer)
        {
            NotificationHide();

            var sensorDetailVM = IoC.Get<SensorDetailViewModel>();
            sensorDetailVM.WithTrainer(trainer);
            SensorDetailView.ShowInDialog(sensorDetailVM);
        }

        /// <summary>
        /// The sensor list is not touched here; it refreshes through the DeviceAdded handler that
        /// DoLoad registered.
        /// </summary>
        public void AddSensors(IEnumerable<dravivioDeviceInfo> sensors)
        {
            foreach (var sensor in sensors)
            {
                _deviceManager.CreateDevice(sensor);
            }
        }

        public void DeleteSensor(dravivioDevice sensor)
        {
            _deviceManager.DestroyDevice(sensor);
        }

        public void SensorDetail(dravivioDevice sensor)
        {
            // The trainer's resistance controller gets the trainer detail dialog; any other sensor
            // gets the plain sensor detail.
            if (_trainer != null && Trainer.ResistanceContorollerDevice == sensor && sensor != null)
            {
                TrainerDetail(sensor);
                return;
            }

            NotificationHide();

            var sensorDetailVM = IoC.Get<SensorDetailViewModel>();
            sensorDetailVM.WithSensor(sensor);
            SensorDetailView.ShowInDialog(sensorDetailVM);
        }

        /// <summary>
        /// The first gear is 34/34. Each later one copies the last gear's front count and takes one
        /// fewer rear tooth, never below 10. For example, after 50/11 comes 50/10, and after 50/10
        /// comes 50/10 again.
        /// </summary>
        public void NewGear()
        {
            dravivioGear gear;

            var lastGear = _gears.LastOrDefault();

            if (lastGear == null)
            {
                gear = new dravivioGear(34, 34);
            }
            else
            {
                gear = new dravivioGear(lastGear.FrontCount, Math.Max(lastGear.RearCount - 1, 10));
            }

            // Added to both the bike's list and the bound list; the bound list is not re-sorted by
            // ratio until LoadGears runs again.
            _bike.Gears.Add(gear);
            _gears.Add(gear);
        }

        /// <summary>
        /// Removed from both lists so that the view and the saved bike stay in step.
        /// </summary>
        public void DeleteGear(dravivioGear gear)
        {
            _bike.Gears.Remove(gear);
            _gears.Remove(gear);
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            NotificationHide();

            // Mapping must come before SetWeightGui, because the metric Weight it converts arrives
            // with this copy.
            Mapper.Map(_bike, this);

            SetWeightGui();
            // The fingerprint is taken right after loading, so Save later compares the bike
            // against its state at this point.
            LoadEditFingerPrint();

            _unitSystem = _owner.UnitSystem;
            _deviceManager = _owner.DeviceManager;

            if (_deviceManager != null)
            {
                _deviceManager.DeviceAdded += DeviceManager_DeviceChanged;
                _deviceManager.DeviceRemoved += DeviceManager_DeviceChanged;
                _deviceManager.PropertyChanged += _deviceManager_PropertyChanged;

                // The one-time hardware check runs only when a Blue Giga object exists and the
                // switch is still off.
                if (_deviceManager.BlueGiga != null && !_deviceManager.SwitchUseBlueGiga)
                {
                    _deviceManager.BlueGiga.CheckHwOneTime();
                }
            }
            else
            {
                dravivioLogger.GetLogger(this).Error("User has no DeviceManager, user=" + _owner.UserName);
            }

            LoadTrainer();
            LoadSensors();
            LoadGears();

            // UseBlueGiga is notified because its value now comes from the device manager obtained
            // above.
            NotifyOfPropertyChange(() => UseBlueGiga);

			Refresh();
        }
        
        private void _deviceManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(dravivioDeviceMainManager.SwitchUseBlueGiga))
            {
                NotifyOfPropertyChange(() => UseBlueGiga);
            }
        }

        /// <summary>
        /// Handlers are removed before saving, and the fingerprint is cleared afterwards. A second
        /// unload still maps values but no longer saves.
        /// </summary>
        protected override void DoUnload()
        {
            base.DoUnload();

            if (_deviceManager != null)
            {
                _deviceManager.DeviceAdded -= DeviceManager_DeviceChanged;
                _deviceManager.DeviceRemoved -= DeviceManager_DeviceChanged;
                _deviceManager.PropertyChanged -= _deviceManager_PropertyChanged;
            }

            Save();
            ClearEditFingerPrint();
        }

        public void LoadTrainer()
        {
            Trainer = _deviceManager == null ? null : _deviceManager.Trainer;
            // Gearing support follows the trainer and is false when there is no trainer.
            SupportGearing = _trainer != null ? _trainer.SupportGearing : false;
        }

        void LoadSensors()
        {
            // Cleared before the null check, so without a device manager the list ends up empty
            // rather than stale.
            _sensors.Clear();

            if (_deviceManager == null) return;

            foreach (var device in _deviceManager.Devices)
            {
                _sensors.Add(device);
            }
        }

        void LoadGears()
        {
            _gears.Clear();

            // The displayed gears are ordered by GearRatio, while the bike's own list keeps its
            // order.
            foreach (var gear in _bike.Gears.OrderBy(g => g.GearRatio))
            {
                _gears.Add(gear);
            }
        }

        void Save()
        {
            // Copies the edited values back onto the bike before the fingerprint comparison, so
            // that comparison sees the edits.
            Mapper.Map(this, _bike);

            if (editFingerPrint != null && _bike.ShouldBeSaved(editFingerPrint))
            {
                _bike.Save();
            }
        }

        void LoadEditFingerPrint()
        {
            editFingerPrint = _bike.CreateEditFingerPrint();
        }

        public void ChangeAvatar()
        {
            NotificationHide();

            // An empty or null file name, as from a cancelled dialog, ends the method without
            // changes.
            var fileName = _dialogService.OpenImageDialog();

            if (String.IsNullOrEmpty(fileName)) return;

            Image image = null;

            try
            {
                // The image is loaded before touching the bike, so an unreadable file leaves the
                // avatar unchanged and only logs and publishes an error.
                image = Image.FromFile(fileName);
            }
            catch (Exception ex)
            {
                dravivioLogger.GetLogger(this).Warn("Cannot read image file=" + fileName + " " + ex);
                _messenger.PublishOnUIThread(EvriNia.Main.NotificationMessage.Error(Resources.OpenImageLoadError, this, false));
                return;
            }

            // A URL is created from the file's URI only when the bike has none. Otherwise the
            // existing URL is kept and the cache's image data under it is replaced.
            if (String.IsNullOrEmpty(_bike.AvatarURL))
            {
                var avatarUrl = new Uri(fileName).AbsoluteUri;
                _bike.AvatarURL = avatarUrl;
                NotifyOfPropertyChange(() => AvatarURL);
            }

            _bike.AvatarChanged = true;
            _urlCache.UpdateImageDataForUrl(image, _bike.AvatarURL);
        }

        public void ClearEditFingerPrint()
        {
            editFingerPrint = null;
        }

        /// <summary>
        /// Adding or removing a device can change both the sensor list and the trainer, so both are
        /// reloaded.
        /// </summary>
        void DeviceManager_DeviceChanged(dravivioDevice dev)
        {
            LoadSensors();
            LoadTrainer();
        }

        private BikeEditView GetView()
        {
            return (BikeEditView)GetView(null);
        }

        #region IHandle Methods

        public void Handle(OnExitMessage message)
        {
            Unload();
        }

        #endregion
    }
}
