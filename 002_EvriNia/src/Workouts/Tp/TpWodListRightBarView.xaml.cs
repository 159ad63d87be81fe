using System.Windows.Controls;

namespace EvriNia.Workouts.Tp
{
    /// <summary>
    /// Right bar of the workout screens: trainer calibration and the start of the workout shown.
    /// </summary>
    public partial class TpWodListRightBarView : UserControl
    {
        public TpWodListRightBarView()
        {
            InitializeComponent();
        }
    }
}
