using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Settings;

namespace EvriNia.Routes
{
    /// <summary>
    /// Asks for the serial key of a licensed route video; the key is checked by the server.
    /// </summary>
    public partial class BrarelioLicenceDialogView : UserControl
    {
        public BrarelioLicenceDialogViewModel ViewModel { get; }

        public BrarelioLicenceDialogView()
        {
            InitializeComponent();
            ViewModel = IoC.Get<BrarelioLicenceDialogViewModel>();
            this.BindModel(ViewModel);
            Loaded += (s, e) => ViewModel.InfoWindow = Window.GetWindow(this) as IInfoWindow;
        }
    }
}
