using System.Windows.Controls;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaction logic for TrainingMenuView.xaml
    /// </summary>
    public partial class TrainingMenuView : UserControl
    {
        /// <summary>
        /// Constructor. Layout and bindings are defined in TrainingMenuView.xaml.
        /// </summary>
        public TrainingMenuView() => InitializeComponent();
    }
}
