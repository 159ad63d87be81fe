/*
 * Code-behind for the virtual-partner view; it only loads the view's XAML.
 */
using System.Windows.Controls;

namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    public partial class VirtualPartnerView : UserControl
    {
        public VirtualPartnerView()
        {
            InitializeComponent();
        }
    }
}
