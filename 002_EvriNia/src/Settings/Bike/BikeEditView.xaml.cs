/*
 * Code-behind for a bike editor that turns button clicks into calls on the BikeEditViewModel held
 * in its DataContext. Trainer and sensor actions first publish a hide message for any shown
 * notification, then run a connect step or a modal sensor picker, and pass the result to the view
 * model. Deleting the bike is handed to the model of the enclosing BikeSelectView after a yes/no
 * dialog. On load, the nearest parent ScrollViewer is scrolled back to the top.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Caliburn.Micro;

using alroVel.Device;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Helper;
namespace EvriNia.Settings.Bike
{
    public partial class BikeEditView : UserControl
    {
        IEventAggregator _messenger;

        public BikeEditView()
        {
            InitializeComponent();
            _messenger = IoC.Get<IEventAggregator>();
            this.Loaded += UserControl_Loaded;
            // shown by a template of the bike list: the model given as DataContext is bound here
            DataContextChanged += (s, e) => { if (e.NewValue is BikeEditViewModel) this.BindModel(e.NewValue); };
        }

        /// <summary>
        /// Hard cast: every handler below assumes the DataContext is a BikeEditViewModel, and any
        /// other type throws here.
        /// </summary>
        BikeEditViewModel ViewModel => (BikeEditViewModel)DataContext;

        private void btnSelectTrainer_Click(object sender, RoutedEventArgs e)
        {
            NotificationHide();

            // A false result from ConnectTrainer ends the handler, and a true result can still
            // leave Trainer null, so that is checked before the trainer is loaded and shown.
            if (!BikeSettingsUtil.ConnectTrainer(ViewModel.DeviceManager, ViewModel))
                return;
            if (ViewModel.DeviceManager.Trainer == null)
                return;

            ViewModel.LoadTrainer();
            BikeSettingsUtil.ShowTrainerDetail(ViewModel.DeviceManager.Trainer.ResistanceContorollerDevice, ViewModel.LoggedUser);
        }

        private void btnNewSensors_Click(object sender, RoutedEventArgs e)
        {
            NotificationHide();

            SelectSensorsView view = new SelectSensorsView();
            SelectSensorsViewModel model = VTBind.GetBindModel(view) as SelectSensorsViewModel;
            model.SetData(ViewModel.DeviceManager);

            InfoWindow window = new InfoWindow()
            {
                Title = EvriNia.Settings.Bike.Resources.btnNewSensors,
                MainContent = view
            };
            // ShowDialog blocks until the window closes, so the picker's result is read only after
            // the rider has finished choosing.
            window.ShowDialog();

            // Whatever the picker model returns is passed on to AddSensors as it is.
            IEnumerable<dravivioDeviceInfo> list = model.GetResult();
            ViewModel.AddSensors(list);
        }

        private void TrainerDetail_Click(object sender, RoutedEventArgs e)
        {
            // a trainer made of sensors has no device of its own: its sensors open from the list
            if (ViewModel.Trainer?.ResistanceContorollerDevice != null)
                ViewModel.TrainerDetail(ViewModel.Trainer.ResistanceContorollerDevice);
        }

        /// <summary>
        /// Each row's button carries its list item as DataContext, so the sender's DataContext is
        /// the sensor to open.
        /// </summary>
        private void SensorDetail_Click(object sender, RoutedEventArgs e) => ViewModel.SensorDetail((dravivioDevice)((FrameworkElement)sender).DataContext);

        private void DeleteSensor_Click(object sender, RoutedEventArgs e) => ViewModel.DeleteSensor((dravivioDevice)((FrameworkElement)sender).DataContext);

        private void DeleteGear_Click(object sender, RoutedEventArgs e) => ViewModel.DeleteGear((alroVel.User.Bike.dravivioGear)((FrameworkElement)sender).DataContext);

        /// <summary>
        /// The bike list the editor is shown in deletes the bike, after the rider confirms.
        /// </summary>
        private void DeleteBike_Click(object sender, RoutedEventArgs e)
        {
            // The editor sits inside a BikeSelectView, and that list's model both decides on and
            // performs the deletion.
            var bikes = UIHelper.TryFindParent<BikeSelectView>(this).GetBindModel<BikeSelectViewModel>();
            // With && short-circuiting, the confirmation dialog appears only when CanDeleteBike
            // allows the deletion.
            if (bikes.CanDeleteBike(ViewModel) && IoC.Get<DialogService>().ShowYesNoDialog(EvriNia.Settings.Bike.Resources.txtDeleteBikeWarning, EvriNia.Settings.Bike.Resources.txtDeleteBike))
                bikes.DeleteBike(ViewModel);
        }

        #region UI

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The control may be hosted without a ScrollViewer, hence the null check.
            ScrollViewer scrollViewer = UIHelper.TryFindParent<ScrollViewer>(this, null);
            if (scrollViewer != null)
                scrollViewer.ScrollToTop();
        }

        void NotificationHide()
        {
            // Publishing on the UI thread lets notification subscribers update controls directly.
            _messenger.PublishOnUIThread(NotificationMessage.Hide(this, true));
        }
        #endregion
    }
}
