/*
 * Keeps the dashboard status bar in step with the logged-in user's bikes and devices. Load swaps
 * the user, bike list and device manager, and ReloadBikes copies the bikes into the bindable Bikes
 * collection and then picks the selection. Assigning SelectedBike re-attaches the device-manager
 * handlers and calls ReloadDevices. ReloadDevices rebuilds the trainer, remote-control,
 * per-attribute, ANT and Bluetooth flags from the full device list, and it runs again on every
 * device add, remove or connection change. Bike-list and device-manager handlers are detached
 * before their source field is replaced, so only the current user's objects raise events here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using EvriNia.Settings.Bike;
using alroVel;
using alroVel.Device;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.User.Subscription;

namespace EvriNia.Dashboard
{
    public class StatusBarViewModel : PropertyChangedBase, IHandle<BikeSettingsVisibleMessage>
    {
        /// <summary>
        /// The user whose bikes and devices are shown. It is null when nobody is logged in, and
        /// then _dravivioBikes and _deviceManager are null too.
        /// </summary>
        private dravivioUser _owner;

        private dravivioBikeList _dravivioBikes;
        private dravivioDeviceMainManager _deviceManager;
        /// <summary>
        /// A bindable copy of _dravivioBikes for the view. It is cleared and refilled as a whole on
        /// any add, remove or item change rather than patched.
        /// </summary>
        private BindableCollection<dravivioBike> _bikes;
        private dravivioBike _selectedBike;
        /// <summary>
        /// IsTrainer and IsRemoteControl are nullable so the view can tell no such device (null)
        /// from a device that is present but disconnected (false).
        /// </summary>
        private bool? _isTrainer;
        private string _trainerName;
        private bool? _isRemoteControl;
        private bool _isAnt;
        private bool _isWinBLE;
        private bool _isApiConnected;

        /// <summary>
        /// Starts enabled. Only Handle(BikeSettingsVisibleMessage) changes it afterwards.
        /// </summary>
        private bool _isEditEnabled = true;

        /// <summary>
        /// _attrs holds the four tracked attributes in a fixed order for binding through Attrs.
        /// _attrsDictionary indexes the same objects by attribute so SetAttrConnected can update
        /// them in place.
        /// </summary>
        private List<AttributeValueNotify<bool?>> _attrs;
        private Dictionary<dravivioAttribute, AttributeValueNotify<bool?>> _attrsDictionary;

        private readonly IEventAggregator _messenger;


        public StatusBarViewModel(dravivioUsersManager usersManager, IEventAggregator messenger)
        {
            _messenger = messenger;
            // Subscribing here lets Handle receive BikeSettingsVisibleMessage.
            _messenger.Subscribe(this);

            _bikes = new BindableCollection<dravivioBike>();
            _attrs = new List<AttributeValueNotify<bool?>>(4);
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.Cadence));
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.HeartRate));
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.Power));
            _attrs.Add(new AttributeValueNotify<bool?>(dravivioAttribute.Speed));
            // Both collections share the same AttributeValueNotify instances, so a value set
            // through the dictionary is what the bound list shows. Each attribute is listed once,
            // so Add meets no duplicate key.
            _attrsDictionary = new Dictionary<dravivioAttribute, AttributeValueNotify<bool?>>(_attrs.Count);
            foreach (var item in _attrs)
            {
                _attrsDictionary.Add(item.Attribute, item);
            }

            // The handler is attached before the first Load so that a user change after
            // construction is not missed. Load then fills the view for whoever is logged in now,
            // which may be nobody.
            usersManager.LoggedUserChanged += UsersManager_LoggedUserChanged;

            Load(usersManager.LoggedUser);
        }


        #region Props

        public BindableCollection<dravivioBike> Bikes => _bikes;

        public dravivioBike SelectedBike
        {
            get => _selectedBike;
            set
            {
                // Returning early on the same value also skips re-registering the handlers and
                // ReloadDevices.
                if (_selectedBike == value) return;
                _selectedBike = value;

                // The write-back runs only when the list holds a different bike. When the change
                // came from the list itself through Bikes_SelectedBikeChanged, the values already
                // match and nothing is saved, so the two do not feed each other. A null value is
                // never written to the list.
                if (_dravivioBikes != null && value != null && _dravivioBikes.SelectedBike != value)
                {
                    _dravivioBikes.SelectedBike = value;
                    _dravivioBikes.SaveWithoutSynchronization();
                }

                NotifyOfPropertyChange(() => SelectedBike);
                
                // Detaching before reading _owner.DeviceManager again keeps each handler attached
                // once, even when the manager object is unchanged. Without this, each bike change
                // would add another copy and ReloadDevices would run repeatedly per device event.
                UnregisterDeviceManagerEvents();
                _deviceManager = _owner?.DeviceManager;
                RegisterDeviceManagerEvents();

                // Device flags are recomputed for every new selection, including null.
                ReloadDevices();
            }
        }

        public bool? IsTrainer
        {
            get => _isTrainer;
            set
            {
                _isTrainer = value;
                NotifyOfPropertyChange(() => IsTrainer);
            }
        }

        public string TrainerName
        {
            get => _trainerName;
            set
            {
                _trainerName = value;
                NotifyOfPropertyChange(() => TrainerName);
            }
        }

        public List<AttributeValueNotify<bool?>> Attrs => _attrs;

        public bool? IsRemoteControl
        {
            get => _isRemoteControl;
            set
            {
                _isRemoteControl = value;
                NotifyOfPropertyChange(() => IsRemoteControl);
            }
        }

        public bool IsAnt
        {
            get => _isAnt;
            set
            {
                // Unlike the other flag setters, IsAnt skips the notification when the value is
                // unchanged.
                if (_isAnt == value) return;
                _isAnt = value;
                NotifyOfPropertyChange(() => IsAnt);
            }
        }

        public bool IsWinBLE
        {
            get => _isWinBLE;
            set
            {
                _isWinBLE = value;
                NotifyOfPropertyChange(() => IsWinBLE);
            }
        }

        public bool IsApiConnected
        {
            get => _isApiConnected;
            set
            {
                _isApiConnected = value;
                NotifyOfPropertyChange(() => IsApiConnected);
            }
        }

        public bool IsEditEnabled
        {
            get => _isEditEnabled;
            set
            {
                _isEditEnabled = value; 
                NotifyOfPropertyChange(() => IsEditEnabled);
            }
        }

        #endregion


        #region Privates

        /// <summary>
        /// Load drops the handlers from the old device manager and swaps the bike list; the
        /// SelectedBike setter then registers on the new user's manager.
        /// </summary>
        private void UsersManager_LoggedUserChanged(dravivioUser oldUser, dravivioUser newUser)
        {
            Load(newUser);
        }

        // General load

        private void UnregisterBikesEvents()
        {
            // Removes exactly the four handlers that RegisterBikesEvents adds. ItemAdded,
            // ItemRemoved and ItemChanged all lead to a full ReloadBikes.
            if (_dravivioBikes != null)
            {
                _dravivioBikes.SelectedBikeChanged -= Bikes_SelectedBikeChanged;
                _dravivioBikes.ItemAdded -= Bikes_ItemsChanged;
                _dravivioBikes.ItemRemoved -= Bikes_ItemsChanged;
                _dravivioBikes.ItemChanged -= Bikes_ItemsChanged;
            }
        }

        private void RegisterBikesEvents()
        {
            if (_dravivioBikes != null)
            {
                _dravivioBikes.SelectedBikeChanged += Bikes_SelectedBikeChanged;
                _dravivioBikes.ItemAdded += Bikes_ItemsChanged;
                _dravivioBikes.ItemRemoved += Bikes_ItemsChanged;
                _dravivioBikes.ItemChanged += Bikes_ItemsChanged;
            }
        }

        private void UnregisterDeviceManagerEvents()
        {
            // This handler set covers the manager itself, its ANT manager, its Windows BLE manager
            // and its BlueGiga part. Register and unregister must name the same set, or a replaced
            // manager keeps calling into this view.
            if (_deviceManager != null)
            {
                _deviceManager.DeviceAdded -= DeviceManager_DevicesChanged;
                _deviceManager.DeviceRemoved -= DeviceManager_DevicesChanged;
                _deviceManager.DeviceConnectionStatusChanged -= DeviceManager_DevicesChanged;
                _deviceManager.ANTManager.ANTStickInserted -= ANTManager_ANTStickEvent;
                _deviceManager.ANTManager.ANTStickRemoved -= ANTManager_ANTStickEvent;
                _deviceManager.BLEManager.WinBLETurnedON -= BLEManager_WinBLETurnedON;
                _deviceManager.BlueGiga.BlueGigaInsertedOrEjected -= BlueGiga_BlueGigaInsertedOrEjected;
                _deviceManager.PropertyChanged -= _deviceManager_PropertyChanged;
            }
        }

        private void RegisterDeviceManagerEvents()
        {
            if (_deviceManager != null)
            {
                _deviceManager.DeviceAdded += DeviceManager_DevicesChanged;
                _deviceManager.DeviceRemoved += DeviceManager_DevicesChanged;
                _deviceManager.DeviceConnectionStatusChanged += DeviceManager_DevicesChanged;
                _deviceManager.ANTManager.ANTStickInserted += ANTManager_ANTStickEvent;
                _deviceManager.ANTManager.ANTStickRemoved += ANTManager_ANTStickEvent;
                _deviceManager.BLEManager.WinBLETurnedON += BLEManager_WinBLETurnedON;
                _deviceManager.BlueGiga.BlueGigaInsertedOrEjected += BlueGiga_BlueGigaInsertedOrEjected;
                _deviceManager.PropertyChanged += _deviceManager_PropertyChanged;
            }
        }

        /// <summary>
        /// When the choice between BlueGiga and Windows Bluetooth switches, IsWinBLE is recomputed
        /// from whichever backend is now active. Each backend handler ignores events while the
        /// other backend is active.
        /// </summary>
        private void _deviceManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(dravivioDeviceMainManager.SwitchUseBlueGiga))
            {
                if (_deviceManager.SwitchUseBlueGiga)
                {
                    BlueGiga_BlueGigaInsertedOrEjected();
                }
                else
                {
                    BLEManager_WinBLETurnedON();
                }
            }
        }

        private void BlueGiga_BlueGigaInsertedOrEjected()
        {
            // While Windows Bluetooth is active, BlueGiga insert and eject events must not
            // overwrite IsWinBLE, because BLEManager_WinBLETurnedON sets it then.
            if (!_deviceManager.SwitchUseBlueGiga)
            {
                return;
            }

            // With BlueGiga active, IsWinBLE reports whether the dongle is inserted, so one flag
            // serves both Bluetooth backends.
            IsWinBLE = _deviceManager.BlueGiga.IsBlueGigaInserted;
        }
        

        // User related

        private void Load(dravivioUser owner)
        {
            // Handlers must leave the old bike list before _dravivioBikes is replaced, or that list
            // would keep updating this view.
            UnregisterBikesEvents();
            _bikes.Clear();

            UnregisterDeviceManagerEvents();

            // _owner, _dravivioBikes and _deviceManager are set together, so all three are null
            // when the new user is null.
            _owner = owner;
            _dravivioBikes = _owner?.Bikes;
            _deviceManager = _owner?.DeviceManager;

            RegisterBikesEvents();

            ReloadBikes();
        }


        // Bike related

        private void ReloadBikes()
        {
            // Rebuilds the whole collection from the source list, so the order follows
            // _dravivioBikes. With no user, the view shows an empty list and no selection.
            _bikes.Clear();
            if (_dravivioBikes != null)
            {
                _bikes.AddRange(_dravivioBikes);
            }
            LoadSelectedBikeGui();
        }

        private void LoadSelectedBikeGui()
        {
            if (_dravivioBikes == null)
            {
                SelectedBike = null;
                return;
            }

            var selectedBike = _dravivioBikes.SelectedBike;

            // The list's selection is looked up in _bikes with ==, so the result is null if that
            // bike is not among the items. Assigning SelectedBike runs the full setter, including
            // the device reload, whenever the result differs from the current selection.
            SelectedBike = _bikes.FirstOrDefault(b => b == selectedBike);
        }


        // Devices related

        private void ReloadDevices()
        {
            // BikeDevicesChangedMessage goes out before any flag is recomputed, and
            // RefreshTrainerMessage only at the end. With no device manager, the method returns
            // after ClearAttrs and the second message is not sent.
            _messenger.PublishOnUIThread(new BikeDevicesChangedMessage());

            // IsTrainer and TrainerName are null when there is no manager or no trainer.
            dravivioDeviceTrainer trainer = _deviceManager?.Trainer;
            IsTrainer = trainer?.IsConnected;
            TrainerName = trainer?.TrainerType.GetFullName(true);

            // Every attribute is reset to null (no device), and IsAnt and IsWinBLE to false,
            // before the device scan fills them in again.
            ClearAttrs();

            if (_deviceManager == null)
            {
                return;
            }

            // isRemote stays null if there is no remote-control device. It becomes true once any
            // remote is connected and then stays true; otherwise it is false. Example: a
            // disconnected remote followed by a connected one gives false, then true; the reverse
            // order gives true, which is kept.
            bool? isRemote = null;
            foreach (dravivioDevice device in _deviceManager.Devices)
            {
                bool connected = device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected;

                if (device.DeviceInfo.IsRemoteControl)
                {
                    if (isRemote != true)
                    {
                        isRemote = connected;
                    }
                }

                // Each supported attribute is merged through SetAttrConnected. Two devices
                // reporting Power, one disconnected and one connected, therefore leave Power true
                // in either order.
                foreach (dravivioAttribute attr in device.DeviceInfo.SupportedAttributes)
                {
                    SetAttrConnected(attr, connected);
                }
            }
            IsRemoteControl = isRemote;

            // Passing null is harmless here, because the handler ignores its argument and reads
            // _deviceManager instead.
            ANTManager_ANTStickEvent(null);

            // Only the active Bluetooth backend sets IsWinBLE; the other handler would return at
            // once.
            if (_deviceManager.SwitchUseBlueGiga)
            {
                BlueGiga_BlueGigaInsertedOrEjected();
            }
            else
            {
                BLEManager_WinBLETurnedON();
            }

            _messenger.PublishOnUIThread(new RefreshTrainerMessage());
        }

        private void Bikes_ItemsChanged(object sender, EventArgs e)
        {
            // Any add, remove or change in the bike list triggers a full rebuild and a fresh
            // selection lookup.
            ReloadBikes();
        }

        private void Bikes_SelectedBikeChanged(dravivioBike oldValue, dravivioBike newValue)
        {
            // The old and new values are not used. The selection is read again from the list.
            LoadSelectedBikeGui();
        }

        private void DeviceManager_DevicesChanged(dravivioDevice dev)
        {
            // Every device add, removal and connection status change recomputes all flags from the
            // full device list, rather than updating the one device.
            ReloadDevices();
        }

        private void ANTManager_ANTStickEvent(dravivioDeviceManager manager)
        {
            // IsAnt is false when there is no ANT manager and true while at least one ANT stick is
            // counted. The manager argument is ignored.
            if (_deviceManager.ANTManager == null)
            {
                IsAnt = false;
            }
            else
            {
                IsAnt = _deviceManager.ANTManager.ANTSticksCount > 0;
            }
        }

        private void BLEManager_WinBLETurnedON()
        {
            // Skips while BlueGiga is active, so that the dongle's inserted state is not
            // overwritten.
            if (_deviceManager.SwitchUseBlueGiga)
            {
                return;
            }

            IsWinBLE = _deviceManager.BLEManager.IsWinBleTurnedON;
        }

        private void ClearAttrs()
        {
            foreach (var attr in _attrsDictionary.Values)
            {
                attr.Value = null;
            }
            IsAnt = false;
            IsWinBLE = false;
        }

        private void SetAttrConnected(dravivioAttribute attr, bool connected)
        {
            AttributeValueNotify<bool?> notify;
            // Attributes outside the four tracked ones are ignored.
            if (!_attrsDictionary.TryGetValue(attr, out notify))
            {
                return;
            }

            // An attribute already true stays true. One connected device is enough, and a later
            // disconnected device that supports it cannot clear it.
            if (notify.Value == true)
            {
                return;
            }

            notify.Value = connected;
        }

        // Command from XAML

        public void NewBike()
        {
            // NewBike and EditBike open the same BikeSelectView dialog and differ only in the
            // newBike flag passed to ShowInDialog.
            ShowBikeSettings(true);
        }

        public void EditBike()
        {
            ShowBikeSettings(false);
        }

        private void ShowBikeSettings(bool newBike)
        {
            var dlg = new BikeSelectView();
            dlg.ShowInDialog(newBike);
        }

        #endregion

        public void Handle(BikeSettingsVisibleMessage message)
        {
            // Editing from the status bar is turned off while the bike settings view reports
            // itself visible, and turned back on when it reports hidden.
            IsEditEnabled = !message.IsVisible;
        }
    }
}
