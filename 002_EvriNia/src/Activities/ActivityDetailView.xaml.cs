/*
 * Code-behind for an activity detail control that builds a right bar for the same activity and
 * binds a detail view model before loading its XAML. Once its tab control loads, it hands that tab
 * control to the model.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Activity;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Activities
{
    public partial class ActivityDetailView : UserControl, IHasRightBar
    {
        private readonly ActivityRightBarView _rightBar;

        public FrameworkElement RightBar
        {
            get { return _rightBar; }
        }

        public ActivityDetailView(dravivioActivity activity, bool fromRouteTraining = false)
        {
            _rightBar = new ActivityRightBarView(activity);

            VTBind.BindModel(this, new ActivityDetailViewModel(activity, fromRouteTraining));

            InitializeComponent();
        }

        private void tabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, so both model calls may repeat. Loaded always
            // runs before TabControlLoaded.
            var model = (ActivityDetailViewModel)VTBind.GetBindModel(this);
            model.Loaded();
            model.TabControlLoaded(tabControl);
        }
    }
}
