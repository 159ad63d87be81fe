/*
 * Hosts the user's own workout list page and gives the main window a filter side panel and a
 * config with horizontal scrolling turned off.
 */
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;
using EvriNia.Controls;

namespace EvriNia.Workouts
{
    public partial class MyListView : UserControl, IHasMainWindowConfig, IHasRightBar
    {
        private readonly MainWindowConfig _mainWindowConfig;

        public MyListView()
        {
            InitializeComponent();
                       
            _mainWindowConfig = new MainWindowConfig();
            _mainWindowConfig.ScrollBarConfig.HorizontalScrollBar = false;
        }

        public MainWindowConfig MainWindowConfig
        {
            get { return _mainWindowConfig; }
        }

        public FrameworkElement RightBar
        {
            // Every read of RightBar builds a new MyListFilterView, whereas the popular and
            // premium views keep a single instance.
            get { return new MyListFilterView(); }
        }
    }
}
