using System.Windows.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for SelectTrainerTypeView.xaml
    /// </summary>
    public partial class SelectTrainerTypeView : UserControl
    {
        public SelectTrainerTypeView()
        {
            // Loads SelectTrainerTypeView.xaml; named elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
