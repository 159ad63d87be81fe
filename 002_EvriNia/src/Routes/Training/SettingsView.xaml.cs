using System.Windows.Controls;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsView() => InitializeComponent();

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => ((SettingsViewModel)DataContext).Close();
    }
}
