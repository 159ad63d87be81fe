/*
 * Lists a user's bikes as BikeEditViewModel items and keeps the selected one in step with the bike
 * list's own SelectedBike in both directions. Load subscribes to the list's change event and to
 * the messenger, announces that bike settings are visible, and builds one edit view model per
 * bike. Unload undoes the subscriptions and announces the settings hidden. Setting SelectedBike
 * writes back to the bike list only when the value differs, and the list's change event re-reads
 * it. These equality checks keep the two updates from looping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.User;
using alroVel.User.Bike;

namespace EvriNia.Settings.Bike
{
    public class BikeSelectViewModel : PropertyChangedBase, IHandle<OnExitMessage>
    {
        dravivioUser _owner;
        dravivioBikeList _dravivioBikes;
        BindableCollection<BikeEditViewModel> _bikes;
        BikeEditViewModel _selectedBike;
        readonly IEventAggregator messenger;

        public BikeSelectViewModel(dravivioUsersManager usersManager, IEventAggregator messenger)
        {
            this.messenger = messenger;
            // The owner defaults to the logged-in user; SetData can replace it before Load runs.
            _owner = usersManager.LoggedUser;
            _bikes = new BindableCollection<BikeEditViewModel>();
        }

        public BindableCollection<BikeEditViewModel> Bikes
        {
            get { return _bikes; }
        }

        public BikeEditViewModel SelectedBike
        {
            get { return _selectedBike; }
            set
            {
                // Assigning the same view model again does nothing, and no change is raised.
                if (_selectedBike == value) return;
                _selectedBike = value;

                // Null is kept locally without clearing the bike list's selection. The list is
                // saved without synchronization only on a real change.
                if (value != null && _dravivioBikes.SelectedBike != value.Bike)
                {
                    _dravivioBikes.SelectedBike = value.Bike;
                    _dravivioBikes.SaveWithoutSynchronization();
                }

                NotifyOfPropertyChange();
            }
        }

        public void SetData(dravivioUser owner)
        {
            if (owner == null) throw new ArgumentNullException("owner");

            _owner = owner;
        }

        public void Load()
        {
            _dravivioBikes = _owner.Bikes;
            _dravivioBikes.SelectedBikeChanged += Bikes_SelectedBikeChanged;

            messenger.Subscribe(this);

            messenger.PublishOnUIThread(new BikeSettingsVisibleMessage(true));

            _bikes.Clear();

            // Each bike gets a fresh edit view model from IoC, bound to the bike and the owner.
            _bikes.AddRange(_dravivioBikes.Select(b => IoC.Get<BikeEditViewModel>().WithBike(b, _owner)));

            LoadSelectedBikeGui();
        }

        public void Unload()
        {
            _dravivioBikes.SelectedBikeChanged -= Bikes_SelectedBikeChanged;

            messenger.PublishOnUIThread(new BikeSettingsVisibleMessage(false));
            messenger.Unsubscribe(this);
        }

        void LoadSelectedBikeGui()
        {
            var selectedDravivioBike = _dravivioBikes.SelectedBike;
            // Becomes null when no edit view model wraps the list's selected bike.
            SelectedBike = _bikes.FirstOrDefault(b => b.Bike == selectedDravivioBike);
        }

        void Bikes_SelectedBikeChanged(dravivioBike oldValue, dravivioBike newValue)
        {
            LoadSelectedBikeGui();
        }

        /// <summary>
        /// A new bike is named from resources. Its Blue Giga switch starts from whether the
        /// hardware is inserted. It is selected at once, which stores the selection.
        /// </summary>
        public void NewBike()
        {
            dravivioBike newBike = new dravivioBike();
            newBike.Name = Resources.btnNewBike;
            newBike.DeviceConfiguration = new dravivioDeviceMainManagerConfiguration();
            newBike.DeviceConfiguration.BlueGigaSwitch = _owner.DeviceManager.BlueGiga.IsBlueGigaInserted;

            _dravivioBikes.Add(newBike);
            var newBikeVM = IoC.Get<BikeEditViewModel>().WithBike(newBike, _owner);
            _bikes.Add(newBikeVM);
            SelectedBike = newBikeVM;
        }

        public void DeleteBike(BikeEditViewModel bike)
        {
            dravivioLogger.GetLogger(this).Info("Deleting bike id=" + bike.Bike.Id);

            _dravivioBikes.Remove(bike.Bike);
            _bikes.Remove(bike);
            // Selection is re-read from the bike list because the removed bike may have been the
            // selected one.
            LoadSelectedBikeGui();
        }

        /// <summary>
        /// Caliburn.Micro pairs this guard with DeleteBike by name; the default bike cannot be
        /// deleted.
        /// </summary>
        public bool CanDeleteBike(BikeEditViewModel bike)
        {
            return !bike.Bike.Default;
        }

        public void Handle(OnExitMessage message)
        {
            Unload();
        }
    }
}
