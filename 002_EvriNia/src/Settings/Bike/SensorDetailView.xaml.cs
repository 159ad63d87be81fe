/*
 * Code-behind for a sensor detail panel that is shown in a modal InfoWindow. It reads its view
 * model from DataContext and calls SetCrankLengthGui when Return is pressed. An instance method
 * hosts this view in a dialog, and a static method builds a new view for a given model and gives
 * that model the dialog window.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for SensorDetailView.xaml
    /// </summary>
    public partial class SensorDetailView : UserControl
    {
        public SensorDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast runs on every access, so a DataContext of any other type throws
        /// InvalidCastException when a handler uses it.
        /// </summary>
        SensorDetailViewModel ViewModel => (SensorDetailViewModel)DataContext;


        private void CrankLength_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                ViewModel.SetCrankLengthGui();
        }

        public void ShowInDialog(bool newBike = false)
        {
            InfoWindow flyout = new InfoWindow();
            flyout.Title = EvriNia.Settings.Resources.txtSettings + " " + EvriNia.Settings.Resources.tabBike;
            flyout.SetIconPath("materialdesign_bike");

            flyout.MainContent = this;

            // NewBike is deferred to the Loaded event, which fires only after ShowDialog below
            // puts the view into the window.
            if (newBike)
                Loaded += (s, e) => ((BikeSelectViewModel) DataContext).NewBike();

            flyout.ShowDialog();
        }

        public static void ShowInDialog(SensorDetailViewModel model)
        {
            InfoWindow flyout = new InfoWindow();
            flyout.Title = model.IsTrainer ? EvriNia.Settings.Bike.Resources.txtTrainerDetail : EvriNia.Settings.Bike.Resources.txtSensorDetail;
            flyout.SetIconPath("vt_trainer");
            var view = new SensorDetailView();
            view.BindModel(model);
            // The model gets the window before ShowDialog, so it already holds the window while
            // the dialog is open.
            model.InfoWindow = flyout;
            flyout.MainContent = view;
            flyout.ShowDialog();
        }
    }
}
