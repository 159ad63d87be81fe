/*
 * Code-behind for a rating control whose send-button click hands the work to the view model's
 * SendRating.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Routes.Training
{
    public partial class RouteRateView : UserControl
    {
        public RouteRateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must be a RouteRateViewModel, or the cast throws; if it is null, the call
        /// throws instead.
        /// </summary>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            ((RouteRateViewModel)DataContext).SendRating();
        }
    }
}
