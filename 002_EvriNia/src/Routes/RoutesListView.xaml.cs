using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using alroVel.Route;
using EvriNia.Routes.Created;

namespace EvriNia.Routes
{
    /// <summary>
    /// A list of route overviews (the Routes of the data context); a click opens the route's
    /// detail panel over the list below the clicked row.
    /// </summary>
    public partial class RoutesListView : UserControl
    {
        public RoutesListView()
        {
            InitializeComponent();
        }

        /// <summary>Created routes open their own detail panel.</summary>
        public bool CreatedRoutes { get; set; }

        private void List_Click(object sender, MouseButtonEventArgs e)
        {
            var route = (e.OriginalSource as FrameworkElement)?.DataContext as dravivioRouteOverview;
            if (route != null)
                ShowDetail(route, e.GetPosition(overlay));
        }

        public void ShowDetail(dravivioRouteOverview route, Point position)
        {
            for (int i = overlay.Children.Count - 1; i > 0; i--)
                overlay.Children.RemoveAt(i);
            FrameworkElement detail = CreatedRoutes
                ? (FrameworkElement)new CreatedRouteDetailView(route)
                : new RouteDetailView(route, position, true);
            detail.VerticalAlignment = VerticalAlignment.Top;
            overlay.Children.Add(detail);
        }
    }
}
