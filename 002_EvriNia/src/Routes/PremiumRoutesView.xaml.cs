/*
 * Hosts the premium-routes page and gives the main window a route filter side panel and a config
 * with horizontal scrolling turned off. The constructor ties the page's RoutesViewModel to the
 * panel's RouteFilterViewModel. RightBar always returns that same panel instance, so the panel on
 * screen is the one whose model was passed to SetData.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;
using EvriNia.Controls;

namespace EvriNia.Routes
{
    public partial class PremiumRoutesView : System.Windows.Controls.UserControl, IHasRightBar, IHasMainWindowConfig
    {
        private readonly RouteFilterView _rightBar;
        private readonly MainWindowConfig _mainWindowConfig;

        public PremiumRoutesView()
        {
            _rightBar = new RouteFilterView();
            _mainWindowConfig = new MainWindowConfig();
            _mainWindowConfig.ScrollBarConfig.HorizontalScrollBar = false;

            InitializeComponent();
            this.GetBindModel<RoutesViewModel>().SetData(_rightBar.GetBindModel<RouteFilterViewModel>());
        }

        public FrameworkElement RightBar
        {
            get { return _rightBar; }
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _mainWindowConfig; }
        }
    }
}
