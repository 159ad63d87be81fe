using System.Windows.Controls;

namespace EvriNia.Routes.PreTraining
{
    /// <summary>
    /// Right bar of the route pre-training: start training or race, the route's challenge,
    /// calibration.
    /// </summary>
    public partial class PretrainingRightBarView : UserControl
    {
        public PretrainingRightBarView()
        {
            InitializeComponent();
        }
    }
}
