using System.Windows.Controls;

namespace EvriNia.Settings.Bike
{
    public partial class SelectSensorsView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds GoBack, Close and lstSensors by name; renaming them breaks binding.
        /// </summary>
        public SelectSensorsView() => InitializeComponent();
    }
}
