using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    public partial class SelectTrainerView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds GoBack and lstTrainers by name; renaming them breaks binding.
        /// </summary>
        public SelectTrainerView()
        {
            InitializeComponent();
            // the dialog window the view is shown in, for the model to close it
            Loaded += (s, e) => this.GetBindModel<SelectTrainerViewModel>().InfoWindow = Window.GetWindow(this) as IInfoWindow;
        }

        private void Trainer_Click(object sender, RoutedEventArgs e)
        {
            this.GetBindModel<SelectTrainerViewModel>().Select((alroVel.Device.dravivioDeviceInfo)((FrameworkElement)sender).DataContext);
        }
    }
}
