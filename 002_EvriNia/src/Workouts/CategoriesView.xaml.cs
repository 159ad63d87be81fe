using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.Workouts
{
    /// <summary>
    /// The workout categories: my list, popular and premium workouts, one tab each, with the
    /// filter bar on the right; only the shown tab's list is loaded, so only it takes the filter.
    /// </summary>
    public partial class CategoriesView : UserControl, IHasMainWindowConfig, IHasRightBar
    {
        private readonly MainWindowConfig _config = new MainWindowConfig();
        private readonly FrameworkElement _rightBar = new MyListFilterView();

        public CategoriesView()
        {
            InitializeComponent();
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
