using System.Windows.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// The sponsor of the route or workout being ridden, if any; a click opens its web page.
    /// </summary>
    public partial class SponsorshipView : UserControl
    {
        public SponsorshipView()
        {
            InitializeComponent();
        }
    }
}
