using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Pre-training screen of the FTP test; its right bar starts the test.
    /// </summary>
    public partial class FtpTestView : UserControl, IHasRightBar
    {
        public FtpTestView()
        {
            InitializeComponent();
        }

        public FrameworkElement RightBar
        {
            get { return new FreeRideRightBarView(); }
        }
    }
}
