/*
 * Sets up the screen shown before a route training. It binds a PretrainingViewModel for the route
 * overview, gives the route to the right bar's model, and has the route and partner list models
 * load with the view. The click handlers forward to the clicked row's partner or goal model, or to
 * the route model for video download and update.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Route;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Routes.PreTraining.RealPartners;

namespace EvriNia.Routes.PreTraining
{
    /// <summary>
    /// Before a route training: video choice and download, partners and goals; the right bar
    /// starts the training or race.
    /// </summary>
    public partial class PretrainingView : UserControl, IHasRightBar
    {
        private readonly PretrainingRightBarView _rightBar = new PretrainingRightBarView();
        private readonly PretrainingViewModel _model;

        public PretrainingView(dravivioRouteOverview route)
        {
            InitializeComponent();
            _model = new PretrainingViewModel(route);
            this.BindModel(_model);
            _rightBar.GetBindModel<PretrainingRightBarViewModel>().SetData(route);
            // the route view model loads with this view (video screen and downloads)
            VTBind.EnsureLoading(this, _model.PretrainingRouteViewModel);
            VTBind.EnsureLoading(this, _model.PartnerGoalList);
        }

        /// <summary>A downloaded or imported route is already complete.</summary>
        public PretrainingView(dravivioRoute route) : this(route.OverView)
        {
            // Runs after the overview constructor has built _model, so the full route is set on a
            // ready model.
            _model.SetFullRoute(route);
        }

        public FrameworkElement RightBar => _rightBar;

        /// <summary>
        /// Each partner row's DataContext is its PartnerGoalSelectViewModel; any other context
        /// makes this cast throw.
        /// </summary>
        private static PartnerGoalSelectViewModel Partner(object sender) => (PartnerGoalSelectViewModel)((FrameworkElement)sender).DataContext;

        private void VirtualPartner_Click(object sender, RoutedEventArgs e) => Partner(sender).ShowVirtualPartnerDialog();

        private void RealPartner_Click(object sender, RoutedEventArgs e) => Partner(sender).ShowRealPartnerDialog();

        private void TimeGoal_Click(object sender, RoutedEventArgs e) => Partner(sender).ShowTimeGoalDialog();

        private void FtpGoal_Click(object sender, RoutedEventArgs e) => Partner(sender).ShowFTPGoalDialog();

        private void Remove_Click(object sender, RoutedEventArgs e) => Partner(sender).RemovePartner();

        /// <summary>
        /// Here the row holds a RealPartnerViewModel instead.
        /// </summary>
        private void EditBike_Click(object sender, RoutedEventArgs e) => ((RealPartnerViewModel)((FrameworkElement)sender).DataContext).EditBike();

        /// <summary>
        /// Both video actions go to the route model, not to the clicked item.
        /// </summary>
        private void StartDownload_Click(object sender, RoutedEventArgs e) => _model.PretrainingRouteViewModel.StartDownload();

        private void UpdateVideo_Click(object sender, RoutedEventArgs e) => _model.PretrainingRouteViewModel.UpdateVideo();
    }
}
