/*
 * Backs the detail screen of one online race. It shows the riders sorted by race number and a
 * countdown, and it lets the logged user register, unregister, enter the race or open its web
 * page. The constructor pulls the race manager, the logged user and the pretraining checker from
 * the IoC container and looks up the user's own rider entry. DoLoad subscribes to the race's
 * PropertyChanged event, starts the countdown, loads the riders and asks the manager for a fresh
 * copy of the race. DoUnload stops the countdown and unsubscribes, which it has to do to avoid
 * leaving a handler behind. Each change to the race's Riders list rebuilds the rider array and the
 * user's entry.
 */
using System;
using System.Linq;
using alroVel;
using alroVel.OnlineRace;
using Caliburn.Micro;
using alroVel.User;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.Main.BackendErrors;
using EvriNia.Training;

namespace EvriNia.OnlineRaces
{
    public class OnlineRaceDetailViewModel : SubscribedViewModelBase
    {
        private readonly dravivioOnlineRaceManager _manager;
        private readonly dravivioUser _user;
        private readonly dravivioOnlineRace _race;
        private readonly PretrainingCheckerService _pretrainingCheckerService;

        private dravivioOnlineRider[] _riders;
        /// <summary>
        /// The logged user's own rider entry in this race, or null when the user is not registered.
        /// It is read again every time the riders are reloaded.
        /// </summary>
        private dravivioOnlineRider _riderUser;
        private readonly OnlineRaceCountDown _countDown;
        /// <summary>
        /// Text typed into the password box. It is cleared after every registration attempt on a
        /// race that has a password.
        /// </summary>
        private string _password;
        private bool _showPassword;

        public OnlineRaceDetailViewModel(dravivioOnlineRace race)
        {
            _manager = IoC.Get<dravivioOnlineRaceManager>();
            _user = IoC.Get<dravivioApplicationBackend>().LoggedUser;
            _pretrainingCheckerService = IoC.Get<PretrainingCheckerService>();

            _race = race;
            _riderUser = _race.GetRiderById(_user.Id);
            _countDown = new OnlineRaceCountDown(_race, _user.Id);
        }

        public dravivioOnlineRace Race => _race;

        public dravivioOnlineRider[] Riders
        {
            get { return _riders; }
            set
            {
                _riders = value;
                NotifyOfPropertyChange("Riders");
            }
        }

        public OnlineRaceCountDown CountDown => _countDown;

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    NotifyOfPropertyChange("Password");
                }
            }
        }

        public bool ShowPassword
        {
            get { return _showPassword; }
            private set
            {
                if (_showPassword != value)
                {
                    _showPassword = value;
                    NotifyOfPropertyChange("ShowPassword");
                }
            }
        }

        public bool CanEnter
        {
            get
            {
                if (!_race.IsEnteringOrRunning())
                {
                    return false;
                }
                // The race must be in its entering or running phase, and the user must be a
                // registered rider who has not finished. Registered is tested first, so a null
                // _riderUser is never dereferenced.
                return Registered && _riderUser.Status != dravivioOnlineRiderStatus.Finished;
            }
        }

        public bool Registered
        {
            get { return _riderUser != null; }
        }

        public bool RegistrationClosed
        {
            get { return _race.RegistrationClosed; }
        }

        public bool UnregistrationClosed
        {
            // Unregistering is also blocked once the race reaches Running or any later status,
            // even while registration itself is still open.
            get { return _race.RegistrationClosed || _race.Status >= dravivioOnlineRaceStatus.Running; }
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // The handler is attached before the riders are loaded, so a Riders change that
            // arrives during the refresh below is still picked up.
            _race.PropertyChanged += Race_PropertyChanged;

            _countDown.Start();

            LoadRiders();
            // This call is not awaited. The fresh race is fetched in the background, and the view
            // refreshes when it arrives.
            RefreshRaceAsync();
        }

        protected override void DoUnload()
        {
            _countDown.Stop();

            _race.PropertyChanged -= Race_PropertyChanged;

            base.DoUnload();
        }

        public void StartRace()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(_race)));
        }

        public void ViewMore()
        {
            OpenUriHelper.Open(OpenUriHelper.GenerateUrlForOnlineRaceDetail(_user.UserName, _race.Id));
        }

        /// <summary>
        /// The password is checked before any progress overlay is shown. The trainer and
        /// subscription checks run only after a successful registration and only warn; they do not
        /// undo it.
        /// </summary>
        public async void Register()
        {
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));

            if (!CheckRegistrationPassword())
            {
                return;
            }

            _messenger.PublishOnUIThread(MainProgressMessage.Show);

            try
            {
                await _manager.RegisterToRace(_race.Id);
            }
            catch (alroVelException ex)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(BackendErrors.Translate(ex, Resources.errRegistration), this));
                return;
            }
            finally
            {
                // This runs on success and on the error return, so the progress overlay shown
                // above is always hidden again.
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }

            RefreshRaceAsync();

            // A warning appears only when the trainer check passes but the connected trainer does
            // not match the race's device filter.
            if (_pretrainingCheckerService.CheckTrainer(true) && !dravivioOnlineRaceDeviceFilterHelper.CheckTrainer(_user.DeviceManager.Trainer, _race.DeviceFilter))
            {
                _messenger.PublishOnUIThread(NotificationMessage.Warn(Resources.errTrainerType, this));
            }

            _pretrainingCheckerService.CheckSubscription(_race.Route.Premium, true);
        }

        public async void Unregister()
        {
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));
            _messenger.PublishOnUIThread(MainProgressMessage.Show);

            try
            {
                await _manager.UnregisterFromRace(_race.Id);
            }
            catch (alroVelException ex)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(BackendErrors.Translate(ex, Resources.errUnregistration), this));
                return;
            }
            finally
            {
                _messenger.PublishOnUIThread(MainProgressMessage.Hide);
            }

            RefreshRaceAsync();
        }

        /// <summary>
        /// Waits for the manager to reload the race, then updates the countdown text. Refresh
        /// raises change notifications for every property, so CanEnter, Registered and the closed
        /// flags are read again.
        /// </summary>
        private async void RefreshRaceAsync()
        {
            await _manager.GetFreshRace(_race.Id);

            _countDown.RefreshText();

            Refresh();
        }

        private void LoadRiders()
        {
            // The race's rider collection is copied before sorting by RaceNumber, so the view gets
            // its own array.
            Riders = _race.Riders.ToArray().OrderBy(r => r.RaceNumber).ToArray();

            _riderUser = _race.GetRiderById(_user.Id);

            NotifyOfPropertyChange(() => Registered);
            NotifyOfPropertyChange(() => CanEnter);
        }

        /// <summary>
        /// Returns true when the race has no password or the typed one matches. With nothing typed,
        /// it only reveals the password box and returns false without an error. A wrong password
        /// clears the input, keeps the box visible and shows an error.
        /// </summary>
        private bool CheckRegistrationPassword()
        {
            if (string.IsNullOrEmpty(_race.Password))
            {
                return true;
            }

            if (string.IsNullOrEmpty(_password))
            {
                Password = "";
                ShowPassword = true;
                return false;
            }

            // The race holds a hash rather than the plain password, so the typed text is hashed
            // and the two are compared ignoring case.
            var passwordHash = OpenUriHelper.GetPasswordControlHash(_password);
            if (string.Equals(_race.Password, passwordHash, StringComparison.InvariantCultureIgnoreCase))
            {
                Password = "";
                ShowPassword = false;
                return true;
            }

            Password = "";
            ShowPassword = true;
            _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.errRegistration + " - " + Main.BackendErrors.Resources.api4012, this));
            return false;
        }

        private void Race_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Riders")
            {
                // Only a change to Riders triggers a reload here. Other race property changes are
                // ignored by this handler.
                LoadRiders();
            }
        }
    }
}
