/*
 * Forwards the brand, trainer and resistance-level list selections to the bound TrainerViewModel
 * and, once loaded, hands it the hosting window as its info window.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Device.Trainer;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for TrainerView.xaml
    /// </summary>
    public partial class TrainerView : UserControl
    {
        public TrainerView()
        {
            InitializeComponent();
            // Done on Loaded because Window.GetWindow finds the host only once the control is in a
            // window; a window that isn't an IInfoWindow yields null.
            Loaded += (s, e) => Model.InfoWindow = Window.GetWindow(this) as IInfoWindow;
        }

        /// <summary>
        /// Looked up again on every access.
        /// </summary>
        private TrainerViewModel Model => this.GetBindModel<TrainerViewModel>();

        private void Brand_SelectionChanged(object sender, SelectionChangedEventArgs e) => Model.SelectBrand(lstBrands.SelectedItem as dravivioTrainerBrand);

        private void Trainer_SelectionChanged(object sender, SelectionChangedEventArgs e) => Model.SelectTrainer(lstTrainers.SelectedItem as dravivioTrainerType);

        private void ResistanceLevel_SelectionChanged(object sender, SelectionChangedEventArgs e) => Model.SelectResistanceLevel(lstResistanceLevels.SelectedItem as dravivioTrainerType);
    }
}
