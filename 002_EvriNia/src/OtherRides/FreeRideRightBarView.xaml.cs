using System.Windows.Controls;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Right bar of the free ride and FTP test screens: calibration and start.
    /// </summary>
    public partial class FreeRideRightBarView : UserControl
    {
        public FreeRideRightBarView()
        {
            InitializeComponent();
        }
    }
}
