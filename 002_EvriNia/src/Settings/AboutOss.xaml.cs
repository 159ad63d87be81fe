using System.Windows.Controls;

namespace EvriNia.Settings
{
    /// <summary>
    /// Interaction logic for AboutOss.xaml
    /// </summary>
    public partial class AboutOss : UserControl
    {
        public AboutOss()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
