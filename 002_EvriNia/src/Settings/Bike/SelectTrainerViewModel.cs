/*
 * Lists the trainers the manager discovers for one trainer type and hands the one the user picks
 * back through the info window. SetData supplies the manager and type before load, and DoLoad
 * starts Scan. Scan detaches old handlers, clears the list, subscribes and scans. Discovered infos
 * are added while holding a lock on this view model, the same object passed to
 * EnableCollectionSynchronization. Finishing, or failing to start, clears Progress and detaches
 * the handlers. Select closes the window with the chosen info unless the BlueGiga limit blocks it.
 */
using Caliburn.Micro;
using alroVel.Device;
using alroVel.Device.BlueGiga;
using alroVel.Device.Trainer;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Settings.Bike
{
    public class SelectTrainerViewModel : ViewModelBase, ICanGoBack
    {
        private dravivioDeviceMainManager manager;
        private dravivioTrainerType trainerTypeInfo;
        private dravivioDeviceInfo selectedTrainer;
        private bool _progress;

        public IInfoWindow InfoWindow { private get; set; }

        public bool Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value) return;
                _progress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        public SelectTrainerViewModel()
        {
            Trainers = new ObservableCollection<dravivioDeviceInfo>();

            BindingOperations.EnableCollectionSynchronization(Trainers, this);
        }

        public bool IsMock
        {
            // Returns false while no trainer type has been set.
            get { return trainerTypeInfo != null && trainerTypeInfo.TrainerClass == dravivioTrainerTypeClass.MOCK; }
        }

        public ObservableCollection<dravivioDeviceInfo> Trainers { get; private set; }

        public GoBackAction GoBackAction { get; set; }

        /// <summary>
        /// Only Select assigns this, and only after the limit check passes.
        /// </summary>
        public dravivioDeviceInfo SelectedTrainer { get { return selectedTrainer; } }

        public void SetData(dravivioDeviceMainManager manager, dravivioTrainerType trainerTypeInfo)
        {
            this.manager = manager;
            this.trainerTypeInfo = trainerTypeInfo;
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            Scan();
        }

        protected override void DoUnload()
        {
            base.DoUnload();
            ManagerEventsUnsubscribe();
        }

        private void ManagerEventsUnsubscribe()
        {
            manager.StopScanningTrainers();
            manager.TrainerDiscoverFinished -= Manager_TrainerDiscoverFinished;
            manager.NewTrainerDiscovered -= Manager_NewTrainerDiscovered;
        }

        public void Scan()
        {

            // Detaching first stops any previous scan and keeps handlers from being added twice
            // when Scan is repeated.
            ManagerEventsUnsubscribe();

            lock (this)
                Trainers.Clear();

            manager.TrainerDiscoverFinished += Manager_TrainerDiscoverFinished;
            manager.NewTrainerDiscovered += Manager_NewTrainerDiscovered;

            Progress = true;

            // When scanning cannot start, the finish handler is called directly so that Progress
            // is reset and the handlers are removed.
            if (!manager.ScanForNewTrainers(trainerTypeInfo))
                Manager_TrainerDiscoverFinished(manager);
        }

        public void Select(dravivioDeviceInfo trainerDeviceInfo)
        {
            // A BlueGiga trainer is refused when the manager already holds three live BlueGiga
            // devices; a trainer on another connection does not count against that limit.
            if (trainerDeviceInfo is dravivioDeviceInfoBlueGiga && manager.Devices.Count(x => x is dravivioDeviceBlueGiga) >= 3)
            {
                NotificationError(Resources.BlueGigaDevicesLimit);
                return;
            }

            // The choice is stored before closing so that SelectedTrainer already holds it while
            // the window closes.
            selectedTrainer = trainerDeviceInfo;
            InfoWindow.CloseWithResult(trainerDeviceInfo);
        }

        private void Manager_NewTrainerDiscovered(dravivioDeviceInfo trainer)
        {
            lock (this)
                Trainers.Add(trainer);
        }

        public void GoBack()
        {
            GoBackAction.GoBack();
        }

        private void Manager_TrainerDiscoverFinished(dravivioDeviceManager manager)
        {
            Progress = false;
            BikeSettingsUtil.ShowWinBleWarning(manager, this);
            // Detaching here limits each Scan to one discovery run.
            ManagerEventsUnsubscribe();
        }
    }
}
