using System.Windows.Controls;

namespace EvriNia.Routes.PreTraining.RealPartners
{
    /// <summary>
    /// Interaction logic for RealPartnerView.xaml
    /// </summary>
    public partial class RealPartnerView : UserControl
    {
        /// <summary>
        /// Has no logic beyond loading its XAML layout.
        /// </summary>
        public RealPartnerView()
        {
            InitializeComponent();
        }
    }
}
