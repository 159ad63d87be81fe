/*
 * Hosts the favourite routes list with a route filter view as its right bar and a window config
 * that turns the horizontal scroll bar off; once the XAML is built, the model bound to this view
 * is handed the filter's model.
 */
using System.Windows.Controls;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes
{
    /// <summary>
    /// Interaction logic for FavouriteRoutesView.xaml
    /// </summary>
    public partial class FavouriteRoutesView : UserControl, IHasRightBar, IHasMainWindowConfig
    {
        private readonly RouteFilterView _rightBar;
        private readonly MainWindowConfig _mainWindowConfig;

        public FavouriteRoutesView()
        {
            _rightBar = new RouteFilterView();
            _mainWindowConfig = new MainWindowConfig();
            _mainWindowConfig.ScrollBarConfig.HorizontalScrollBar = false;
            InitializeComponent();
            // Runs after InitializeComponent and after the filter view is created, so both views
            // exist before their models are linked.
            this.GetBindModel<RoutesViewModel>().SetData(_rightBar.GetBindModel<RouteFilterViewModel>());
        }

        public System.Windows.FrameworkElement RightBar
        {
            get { return _rightBar; }
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _mainWindowConfig; }
        }
    }
}
