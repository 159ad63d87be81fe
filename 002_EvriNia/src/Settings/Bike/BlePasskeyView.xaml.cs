using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Asks for the passkey of a Bluetooth device being bonded.
    /// </summary>
    public partial class BlePasskeyView : UserControl
    {
        public BlePasskeyView()
        {
            InitializeComponent();
        }

        /// <summary>Blocks until the dialog closes.</summary>
        public static void ShowInDialog(BlePasskeyViewModel model)
        {
            var window = new InfoWindow { Title = EvriNia.Settings.Bike.Resources.txtBlePasskey };
            var view = new BlePasskeyView();
            view.BindModel(model);
            model.InfoWindow = window;
            window.MainContent = view;
            window.ShowDialog();
        }
    }
}
