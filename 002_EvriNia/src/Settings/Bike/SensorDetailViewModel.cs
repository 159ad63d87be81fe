/*
 * Backs the detail view for one device: live readings for up to four attributes, device
 * information items, firmware update state, power meter crank length and manual zero, and an
 * editable IP address for IP devices. Assigning Device, directly or through WithSensor or
 * WithTrainer, detaches from any previous device. It then subscribes to the new device's readings
 * and supported-attribute changes and creates the information provider, update controller and
 * power controller whose events feed the view. Power controller operations show progress on
 * InfoWindow until their finished event arrives, so InfoWindow must be set before they start.
 * UnloadDevice, called by the Device setter and by DoUnload, removes the per-device subscriptions
 * and releases the helpers.
 */
using AutoMapper;
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Device.BLE.BrinedexUpdateFW;
using alroVel.Device.Contoller;
using alroVel.Device.Contoller.DeviceInformation;
using alroVel.Device.IP;
using alroVel.Device.Model;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Controls;
using EvriNia.Helper;
using System.Windows;
using EvriNia.Settings.BrinedexFWUpdate;

namespace EvriNia.Settings.Bike
{
    public class SensorDetailViewModel :
        ViewModelBase
    {
        /// <summary>
        /// Fixed list of the four displayable readings in display order; a null Value marks an
        /// attribute the device does not support.
        /// </summary>
        private IList<AttributeValueNotify<String>> _currentValues;
        /// <summary>
        /// Holds the same objects as _currentValues, keyed by attribute, so device events can
        /// update an entry without a search.
        /// </summary>
        private Dictionary<dravivioAttribute, AttributeValueNotify<String>> _currentValuesDictionary;
        private dravivioUser _user;
        private dravivioUser.dravivioUserUnitSystem _unitSystem;
        private dravivioDevice _device;

        private CalibrationButtonViewModel _calibrationButton;

        private bool _brinedexUpdateAvailable;
        /// <summary>
        /// Set once a firmware send status has been seen; from then on any terminal update status
        /// closes the info window.
        /// </summary>
        private bool dfuCalled = false;

        private float _crankLength;
        /// <summary>
        /// True while CrankLength holds an edit not yet written to the device; SetCrankLengthGui
        /// checks it.
        /// </summary>
        private bool _canSetCrankLengthGuiEnabled;

        /// <summary>
        /// Flattened user-readable values from every accessible item of infoProvider, rebuilt on
        /// each refresh.
        /// </summary>
        private List<dravivioDeviceInformationDisplayItem> infoItems = new List<dravivioDeviceInformationDisplayItem>();

        private dravivioDeviceInformationProvider infoProvider;
        private BrinedexDeviceUpdateController brinedexUpdate;
        private dravivioDevicePowerMeterController powerController;

        public SensorDetailViewModel(dravivioUsersManager usersManager, CalibrationButtonViewModel calibrationButton)
        {
            _user = usersManager.LoggedUser;
            _unitSystem = _user.UnitSystem;

            _calibrationButton = calibrationButton;

            _currentValues = new List<AttributeValueNotify<String>>(4);
            _currentValues.Add(new AttributeValueNotify<String>(dravivioAttribute.HeartRate));
            _currentValues.Add(new AttributeValueNotify<String>(dravivioAttribute.Speed));
            _currentValues.Add(new AttributeValueNotify<String>(dravivioAttribute.Cadence));
            _currentValues.Add(new AttributeValueNotify<String>(dravivioAttribute.Power));

            // The four attributes above are distinct; a repeated one would make Dictionary.Add
            // throw.
            _currentValuesDictionary = new Dictionary<dravivioAttribute, AttributeValueNotify<String>>(_currentValues.Count);
            foreach (AttributeValueNotify<String> av in _currentValues)
            {
                _currentValuesDictionary.Add(av.Attribute, av);
            }
        }

        public Controls.IInfoWindow InfoWindow { protected get; set; }

        public object CalibrationButton
        {
            get { return _calibrationButton; }
        }

        public bool IsTrainer { get; private set; }

        public dravivioDevice Device
        {
            get { return _device; }
            set
            {
                Preconditions.CheckArgumentNotNull(value);
                // Runs while _device still refers to the old device, so its handlers are removed
                // before the field is replaced.
                UnloadDevice();

                _device = value;
                dravivioCollectionNotificator<dravivioAttribute> supp = _device.DeviceInfo.SupportedAttributes;
                supp.ItemAdded += SupportedAttributes_ItemsChanged;
                supp.ItemRemoved += SupportedAttributes_ItemsChanged;
                _device.NewValue += Device_NewValue;

                // Runs after subscribing, so the readings start from the device's current values
                // instead of waiting for the next event.
                ReloadAttributes();

                infoProvider = new dravivioDeviceInformationProvider(_device);
                infoProvider.ItemsRefreshed += infoProvider_ItemsRefreshed;

                brinedexUpdate = new BrinedexDeviceUpdateController(_device,_user.Email,AssemblyInfoHelper.GetInformationalVersion());
                brinedexUpdate.onStatusChanged += brinedexUpdate_onStatusChanged;

                powerController = new dravivioDevicePowerMeterController(_device);
                powerController.onManualZeroSetupFinished += PowerController_onManualZeroSetupFinished;
                powerController.OnCrankLengthGetFinished += PowerController_OnCrankLengthGetFinished;
                powerController.OnCrankLengthSetFinished += PowerController_OnCrankLengthSetFinished;

                // The reply arrives in PowerController_OnCrankLengthGetFinished, which fills
                // CrankLength and re-announces SupportCrankLength.
                powerController.StartCrankLegthRequest();

                // SupportManualZero reads from the new powerController, so the view is told to
                // re-read it.
                NotifyOfPropertyChange(() => SupportManualZero);
            }
        }

        public IEnumerable<dravivioDeviceInformationDisplayItem> CurrentInfoValues
        {
            // ToList returns a fresh copy, so the view gets a snapshot that later Clear and
            // AddRange calls on infoItems do not change.
            get { return infoItems.ToList(); }
        }

        public IEnumerable<AttributeValueNotify<string>> CurrentValues
        {
            get
            {
                // Lazy filter over the fixed list: after ReloadAttributes only attributes the
                // device supports carry a non-null string, so only those are shown.
                return _currentValues.Where(cv => cv.Value != null);
            }
        }

        public bool BrinedexUpdateAvailable
        {
            get { return _brinedexUpdateAvailable; }
            private set
            {
                if (_brinedexUpdateAvailable == value) return;
                _brinedexUpdateAvailable = value;
                NotifyOfPropertyChange("BrinedexUpdateAvailable");
            }
        }

        public bool IPAddressEditable
        {
            get
            {
                return Device is dravivioDeviceIP;
            }
        }

        public String IPAddress
        {
            get
            {
                dravivioDeviceIP ip = Device as dravivioDeviceIP;
                if (ip == null) return null;

                return ip.DeviceInfo.DeviceID.IDValue;
            }
            set
            {
                // On a non-IP device the assignment does nothing, and the getter returns null.
                dravivioDeviceIP ip = Device as dravivioDeviceIP;
                if (ip == null) return;

                ip.DeviceInfo.DeviceID.IDValue = value;
                Device.Disconnect();
                Device.Connect();
            }
        }

        public bool SupportCrankLength
        {
            get
            {
                if (powerController == null) return false;
                return powerController.SupportCrankLength;
            }
        }

        public float CrankLength
        {
            get
            {
                return _crankLength;
            }
            set
            {
                if (_crankLength == value) return;

                _crankLength = value;
                // Any change, including one made by the device callbacks, enables the set action;
                // the callbacks clear the flag again afterwards, so only a user edit leaves it on.
                CanSetCrankLengthGui = true;
                NotifyOfPropertyChange("CrankLength");
            }
        }

        public bool CanSetCrankLengthGui
        {
            get
            {
                return _canSetCrankLengthGuiEnabled;
            }
            set
            {
                if (_canSetCrankLengthGuiEnabled == value) return;

                _canSetCrankLengthGuiEnabled = value;
                NotifyOfPropertyChange("CanSetCrankLengthGui");
            }
        }

        public bool SupportManualZero
        {
            get
            {
                if (powerController == null) return false;
                return powerController.SupportManualZero;
            }
        }

        /// <summary>
        /// Both With methods return this, so the caller can assign the device and use the view
        /// model in one expression.
        /// </summary>
        public SensorDetailViewModel WithSensor(dravivioDevice device)
        {
            Device = device;
            IsTrainer = false;
            // Sensors get no calibration button, so CalibrationButton returns null; WithTrainer
            // keeps the injected one.
            _calibrationButton = null;

            return this;
        }


        public SensorDetailViewModel WithTrainer(dravivioDevice device)
        {
            Device = device;
            IsTrainer = true;

            return this;
        }

        public void BrinedexUpdate()
        {
            // Only devices of the checked type can take an update from here; others get an
            // information message instead.
            if (!(Device is alroVel.Device.BlueGiga.dravivioDeviceBlueGiga))
            {
                NotificationInfo(Resources.txtUpdateAvailableViaBlueGiga);
                return;
            }
            dravivioDeviceMainManager DeviceManager = _user.DeviceManager;
            // Nothing starts before the check has found a version this connection can install.
            if (!brinedexUpdate.StartUpdateFirmware(DeviceManager)) return;
            BrinedexFWUpdateViewModel swm = IoC.Get<EvriNia.Settings.BrinedexFWUpdate.BrinedexFWUpdateViewModel>();
            swm.SetUpdater(brinedexUpdate);
            // The update view model takes over brinedexUpdate, so this view detaches from it and
            // drops the reference without disposing, leaving UnloadBrinedexUpdate nothing to dispose
            // later.
            UnloadInfoProvider();
            brinedexUpdate.onStatusChanged -= brinedexUpdate_onStatusChanged;
            brinedexUpdate = null;

            InfoWindow infoWindow = new InfoWindow();
            infoWindow.Title = EvriNia.Resources.txtFirmwareUpdateWinTitle;
            infoWindow.MainContent = new EvriNia.Settings.BrinedexFWUpdate.BrinedexDeviceFWUpdate() { DataContext = swm };
            // InfoWindow must already be assigned here; the current window closes before the
            // update dialog blocks in ShowDialog.
            InfoWindow.Close();
            infoWindow.SetIconPath("vt_trainer");
            infoWindow.ShowDialog();
        }

        private void PowerController_onManualZeroSetupFinished(dravivioDevice dev, bool success, string resultMessage)
        {
            // Turns off the progress that PerformManualZero showed when BeginSetManualZero
            // returned true.
            InfoWindow.ProgressVisible = false;
            if (success)
            {
                NotificationInfo(EvriNia.Resources.ManualZeroSuccess);
            }
            else
            {
                NotificationError(EvriNia.Resources.ManualZeroFailed);
            }
        }

        private void PowerController_OnCrankLengthSetFinished(dravivioDevice dev, bool success, string resultMessage)
        {
            InfoWindow.ProgressVisible = false;
            if (success)
            {
                NotificationInfo(EvriNia.Resources.txtCrankLengthSetSuccess);
            }
            else
            {
                // On failure the view is reset to the value the controller holds. That assignment
                // re-enables the set action, so the flag is cleared at the end for both outcomes.
                CrankLength = powerController.CrankLength;
                NotificationError(resultMessage);
            }
            CanSetCrankLengthGui = false;
        }

        private void PowerController_OnCrankLengthGetFinished(dravivioDevice dev, bool success, string resultMessage)
        {
            if (success)
            {
                CrankLength = powerController.CrankLength;
                // Cleared after the assignment because the CrankLength setter turns it on; a value
                // read from the device is not an edit.
                CanSetCrankLengthGui = false;
            }
            // Raised for both outcomes, so the view re-reads SupportCrankLength once the request
            // has completed.
            NotifyOfPropertyChange(() => SupportCrankLength);
        }

        public void SetCrankLengthGui()
        {
            // Nothing is sent unless there is a controller and an unsent edit.
            if (powerController == null || !CanSetCrankLengthGui) return;

            // Progress is shown only if the request was started;
            // PowerController_OnCrankLengthSetFinished hides it again.
            if (powerController.BeginSetCrankLength(CrankLength))
            {
                InfoWindow.ProgressVisible = true;
            }
        }

        public void PerformManualZero()
        {
            if (powerController == null) return;

            if (powerController.BeginSetManualZero())
            {
                InfoWindow.ProgressVisible = true;
            }
        }

        private void brinedexUpdate_onStatusChanged(BrinedexDeviceUpdateController value)
        {
            // The update action is offered for NewVersionAvailable and also for NoUpdatePossible;
            // every other status hides it.
            BrinedexUpdateAvailable = value.Status == BrinedexDeviceUpdateController.UpdateStatus.NewVersionAvailable || value.Status == BrinedexDeviceUpdateController.UpdateStatus.NoUpdatePossible;

            if (value.Status == BrinedexDeviceUpdateController.UpdateStatus.SendFirmware)
            {
                dfuCalled = true;
            }
            // On a terminal status the info window closes if firmware was sent at some point. If
            // it never was, the window closes only when the controller reports a recovery mode
            // other than None.
            if (value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateCompleted ||
                value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateError ||
                value.Status == BrinedexDeviceUpdateController.UpdateStatus.UpdateAborted)
            {
                if (dfuCalled)
                {
                    if (InfoWindow != null)
                    {
                        InfoWindow.Close();
                    }
                }
                else
                {
                    if (value.RecoveryMode != BrinedexDeviceUpdateController.RecoveryModeType.None)
                    {
                        if (InfoWindow != null)
                        {
                            InfoWindow.Close();
                        }
                    }
                }
            }

        }

        void infoProvider_ItemsRefreshed(dravivioDeviceInformationProvider value)
        {
            infoItems.Clear();

            // With no provider, the cleared list is published as empty.
            if (infoProvider == null)
            {
                NotifyOfPropertyChange(() => CurrentInfoValues);
                return;
            }

            // Each item can contribute several display values, and AddRange keeps them in provider
            // order.
            foreach (dravivioDeviceInformationItem item in infoProvider.AccessibleItems)
            {
                infoItems.AddRange(item.UserReadableValues);
            }

            NotifyOfPropertyChange(() => CurrentInfoValues);
        }


        protected override void DoUnload()
        {
            // Releasing the device first removes this view model's handlers before the base unload
            // runs.
            UnloadDevice();

            base.DoUnload();
        }

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);

        }

        private void UnloadDevice()
        {
            if (_device == null) return;

            _device.NewValue -= Device_NewValue;
            dravivioCollectionNotificator<dravivioAttribute> supp = _device.DeviceInfo.SupportedAttributes;
            supp.ItemAdded -= SupportedAttributes_ItemsChanged;
            supp.ItemRemoved -= SupportedAttributes_ItemsChanged;

            // Each helper checks for null, so this also works after BrinedexUpdate has already
            // dropped brinedexUpdate.
            UnloadInfoProvider();
            UnloadBrinedexUpdate();
            if (powerController != null)
            {
                powerController.onManualZeroSetupFinished -= PowerController_onManualZeroSetupFinished;
                powerController.OnCrankLengthGetFinished -= PowerController_OnCrankLengthGetFinished;
                powerController.OnCrankLengthSetFinished -= PowerController_OnCrankLengthSetFinished;
                // After the field is nulled, SupportCrankLength and SupportManualZero report false
                // and the power actions return early.
                powerController.Dispose();
                powerController = null;
            }
        }

        private void UnloadInfoProvider()
        {
            if (infoProvider != null)
            {
                infoProvider.ItemsRefreshed -= infoProvider_ItemsRefreshed;
                infoProvider.Dispose();
                infoProvider = null;
            }
        }

        private void UnloadBrinedexUpdate()
        {
            if (brinedexUpdate != null)
            {
                brinedexUpdate.onStatusChanged -= brinedexUpdate_onStatusChanged;
                brinedexUpdate.Dispose();
                brinedexUpdate = null;
            }
        }

        private void SupportedAttributes_ItemsChanged(object sender, EventArgs e)
        {
            ReloadAttributes();
        }

        private void ReloadAttributes()
        {
            // Every entry is cleared first, so an attribute dropped from the supported set
            // disappears from CurrentValues.
            ClearCurrentValues();

            foreach (dravivioAttribute attr in _device.DeviceInfo.SupportedAttributes)
            {
                dravivioDeviceAttributeValue val = _device.GetCurrectValueByAttribute(attr);
                // A supported attribute with no current value is passed as NaN, so it still gets a
                // non-null string and stays listed.
                SetCurrentValue(attr, val == null ? Double.NaN : val.Value);
            }
            // Only here is CurrentValues re-announced; later readings update the existing entries,
            // which raise their own Value changes.
            NotifyOfPropertyChange(() => CurrentValues);
        }

        /// <summary>
        /// Runs for each reading the device raises and updates the matching entry in place.
        /// </summary>
        private void Device_NewValue(dravivioDeviceAttributeValue val)
        {
            SetCurrentValue(val.Attribute, val.Value);
        }

        private void SetCurrentValue(dravivioAttribute attr, double value)
        {
            AttributeValueNotify<String> attrNotify;
            // A missing key means the attribute has no display slot, so the value is dropped.
            if (!_currentValuesDictionary.TryGetValue(attr, out attrNotify))
            {
                return;
            }
            attrNotify.Value = ConvertAttributeValue(attr, value);
        }

        private void ClearCurrentValues()
        {
            foreach (var v in _currentValuesDictionary.Values)
            {
                v.Value = null;
            }
        }

        private String ConvertAttributeValue(dravivioAttribute attr, double value)
        {
            String attrUnit = GetAttributeUnits(attr);
            String vstr;

            // Invalid values show as a dash followed by the unit. Speed is multiplied by 3.6 to
            // turn metres per second into km/h before unit conversion, so 10 becomes 36 km/h.
            // Other values are only rounded to whole numbers, so a heart rate of 142.6 becomes 143
            // BPM.
            if (!dravivioAttributeValue.IsValidValue(value)) vstr = "-";
            else if (attr == dravivioAttribute.Speed)
            {
                vstr = String.Format("{0:0}",
                    UnitHelper.ConvertUnitFromMetric(UnitHelper.Quantity.SpeedKmph, ((float)value) * 3.6f, _unitSystem));

            }
            else
            {
                vstr = String.Format("{0:0}", value);
            }

            // A null unit from GetAttributeUnits concatenates as empty, leaving the number and a
            // trailing space.
            return vstr + " " + attrUnit;

        }

        private String GetAttributeUnits(dravivioAttribute attr)
        {

            switch (attr)
            {
                case dravivioAttribute.HeartRate: return "BPM";
                // Only speed depends on the user's unit system; the symbol comes from the same
                // quantity used for the conversion above.
                case dravivioAttribute.Speed: return UnitHelper.GetUnitSymbol(UnitHelper.Quantity.SpeedKmph, _unitSystem);
                case dravivioAttribute.Cadence: return "RPM";
                case dravivioAttribute.Power: return "W";
                default: return null;
            }
        }
    }

    /// <summary>
    /// Carries a single visibility flag for bike settings, set once at construction.
    /// </summary>
    public class BikeSettingsVisibleMessage
    {
        public BikeSettingsVisibleMessage(bool isVisible)
        {
            IsVisible = isVisible;
        }
        public bool IsVisible { get; private set; }
    }
}
