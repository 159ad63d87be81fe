/*
 * Hosts the premium-workouts page. One MyListFilterView is built in the constructor and returned
 * on every RightBar read. The main window config turns horizontal scrolling off.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;
using EvriNia.Controls;

namespace EvriNia.Workouts
{
    public partial class PremiumWorkoutsView : UserControl, IHasMainWindowConfig, IHasRightBar
    {
        private readonly MainWindowConfig _config;
        private FrameworkElement _rightBar;
        public PremiumWorkoutsView()
        {
            InitializeComponent();

            _rightBar = new MyListFilterView();
            _config = new MainWindowConfig();
            _config.ScrollBarConfig.HorizontalScrollBar = false;
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _config; }
        }

        public FrameworkElement RightBar
        {
            get { return _rightBar; }
        }
    }
}
