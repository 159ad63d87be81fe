using System.Windows;
using alroVel.Route;
using EvriNia.Controls;

namespace EvriNia.Routes.Created
{
    /// <summary>
    /// Detail of a route the user created: start a training on it.
    /// </summary>
    public partial class CreatedRouteDetailView : DetailViewBase
    {
        public CreatedRouteDetailView(dravivioRouteOverview route)
        {
            InitializeComponent();
            this.BindModel(new CreatedRouteDetailViewModel(route));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
