using System.Windows;
using System.Windows.Controls;
using alroVel.Route;
using EvriNia.Controls;
using EvriNia.Helper;
using static EvriNia.Controls.VTBind;

namespace EvriNia.Routes
{
    /// <summary>
    /// Presentation of a route with its properties.
    /// See related <see cref="RouteDetailViewModel"/>.
    /// </summary>
    public partial class RouteDetailView : DetailViewBase
    {
        /// <summary>
        /// The route object the details view works on.
        /// </summary>
        public dravivioRouteOverview Route => ((RouteDetailViewModel) DataContext).Route;

        /// <summary>
        /// Shows details of a route.
        /// </summary>
        /// <param name="route">Route to present its details</param>
        /// <param name="pointerPosition">Position of the pointer that was clicked to show details view</param>
        /// <param name="showVideoPreview">If true shows only top 3 records if false top 10 records</param>
        /// <param name="showRouteName">True if the name shold be displayed</param>
        public RouteDetailView(dravivioRouteOverview route, Point pointerPosition, bool showVideoPreview, bool showRouteName = false)
        {
            // Named elements such as spRouteName and pointer are assigned here, so this must run
            // before any of them are used below.
            InitializeComponent();
            // The record count follows the video preview flag: 3 with the preview, 10 without.
            var topCount = showVideoPreview ? 3 : 10;
            this.BindModel(new RouteDetailViewModel(route, topCount));

            SetPointer(pointer, pointerPosition);

            spRouteName.Visibility = UIHelper.BoolToVisibility(showRouteName);
            lblRouteInfo.Visibility = UIHelper.BoolToVisibility(!showRouteName);
            lblRouteDetail.Visibility = UIHelper.BoolToVisibility(!showRouteName & showVideoPreview);
            // Shows only when neither the name nor the video preview is shown. With the name but
            // no preview, neither records label is visible.
            lblTop10Records.Visibility = UIHelper.BoolToVisibility(!showRouteName && !showVideoPreview);
            lblStartAndMore.Visibility = UIHelper.BoolToVisibility(!showRouteName);
            // The top 3 label and the screen image depend only on showVideoPreview, whatever
            // showRouteName is.
            lblTop3Records.Visibility = UIHelper.BoolToVisibility(showVideoPreview);
            imgVideoScreen.Visibility = UIHelper.BoolToVisibility(showVideoPreview);
        }

        /// <summary>
        /// Called when close button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
