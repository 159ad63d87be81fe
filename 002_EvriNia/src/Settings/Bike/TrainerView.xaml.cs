using System.Windows.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for TrainerView.xaml
    /// </summary>
    public partial class TrainerView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the XAML layout; without it the Grid is never built.
        /// </summary>
        public TrainerView()
        {
            InitializeComponent();
        }
    }
}
