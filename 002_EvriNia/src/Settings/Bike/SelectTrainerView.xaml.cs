using System.Windows.Controls;

namespace EvriNia.Settings.Bike
{
    public partial class SelectTrainerView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds GoBack and lstTrainers by name; renaming them breaks binding.
        /// </summary>
        public SelectTrainerView() => InitializeComponent();
    }
}
