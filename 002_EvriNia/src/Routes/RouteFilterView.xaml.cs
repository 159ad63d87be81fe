using System.Windows.Controls;

namespace EvriNia.Routes
{
    /// <summary>
    /// The filter and sort panel beside a route list.
    /// </summary>
    public partial class RouteFilterView : UserControl
    {
        public RouteFilterView()
        {
            InitializeComponent();
        }
    }
}
