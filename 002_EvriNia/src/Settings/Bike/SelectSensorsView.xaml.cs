using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    public partial class SelectSensorsView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds GoBack, Close and lstSensors by name; renaming them breaks binding.
        /// </summary>
        public SelectSensorsView()
        {
            InitializeComponent();
            // the dialog window the view is shown in, for the model to close it
            Loaded += (s, e) => this.GetBindModel<SelectSensorsViewModel>().InfoWindow = Window.GetWindow(this) as IInfoWindow;
        }
    }
}
