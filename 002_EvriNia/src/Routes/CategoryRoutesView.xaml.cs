/*
 * Shows one category's routes. The constructor builds the filter panel, turns off the main
 * window's horizontal scroll bar, binds a CategoryRoutesViewModel for the category and then hands
 * that model the filter panel's model.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Category;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes
{
    /// <summary>
    /// The routes of one category with the filter panel as right bar.
    /// </summary>
    public partial class CategoryRoutesView : UserControl, IHasRightBar, IHasMainWindowConfig
    {
        private readonly RouteFilterView _rightBar;
        private readonly MainWindowConfig _mainWindowConfig = new MainWindowConfig();

        public CategoryRoutesView(dravivioCategory category)
        {
            _rightBar = new RouteFilterView();
            _mainWindowConfig.ScrollBarConfig.HorizontalScrollBar = false;
            InitializeComponent();
            var model = new CategoryRoutesViewModel(category);
            this.BindModel(model);
            // Runs after BindModel, so the bound list model receives the filter panel's model.
            model.SetData(_rightBar.GetBindModel<RouteFilterViewModel>());
        }

        public FrameworkElement RightBar => _rightBar;

        public MainWindowConfig MainWindowConfig => _mainWindowConfig;
    }
}
