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
            Loaded += (s, e) =>
            {
                var model = this.GetBindModel<SelectSensorsViewModel>();
                model.InfoWindow = Window.GetWindow(this) as IInfoWindow;
                // only a host that shows this view in place of its own content has somewhere to go back to
                GoBack.Visibility = model.GoBackAllowed ? Visibility.Visible : Visibility.Collapsed;
            };
        }
    }
}
