using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Pre-ride screen of a free ride; its right bar starts the ride.
    /// </summary>
    public partial class FreeRideView : UserControl, IHasRightBar
    {
        public FreeRideView()
        {
            InitializeComponent();
        }

        public FrameworkElement RightBar
        {
            get { return new FreeRideRightBarView(); }
        }
    }
}
