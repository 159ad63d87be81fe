/*
 * Hosts the cloud connection switches, passing view load and unload and each switch click on to
 * the bound CloudViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Settings
{
    /// <summary>
    /// The cloud connections; a switch clicked by the user links or unlinks its service.
    /// </summary>
    public partial class CloudView : UserControl
    {
        public CloudView()
        {
            InitializeComponent();
            // The model is looked up at each load and unload, so whichever model is bound at that
            // moment is used.
            Loaded += (s, e) => this.GetBindModel<CloudViewModel>().Loaded();
            Unloaded += (s, e) => this.GetBindModel<CloudViewModel>().Unloaded();
        }

        private void Connection_Click(object sender, RoutedEventArgs e)
        {
            var button = (VTToggleSwitchButton)sender;
            var model = this.GetBindModel<CloudViewModel>();
            // Any state other than checked, null included, goes to ConnectionUnchecked.
            if (button.IsChecked == true)
                model.ConnectionChecked(button);
            else
                model.ConnectionUnchecked(button);
        }
    }
}
