using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Right bar of the race pre-training: calibration and entering the race.
    /// </summary>
    public partial class PretrainingRightBarView : UserControl
    {
        public PretrainingRightBarView()
        {
            InitializeComponent();
        }
    }
}
