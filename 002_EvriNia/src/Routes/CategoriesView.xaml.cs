/*
 * Shows the route categories. A category click goes to the bound CategoriesViewModel, while the
 * Popular, Premium and Favourite buttons each create a new view and publish it in a
 * MainNavigateMessage on the UI thread.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using alroVel.Category;
using EvriNia.Controls;
using EvriNia.Main;

namespace EvriNia.Routes
{
    /// <summary>
    /// The route categories, with the search bar as right bar; a search opens the browse view.
    /// </summary>
    public partial class CategoriesView : UserControl, IHasRightBar
    {
        private readonly FrameworkElement _rightBar;

        public CategoriesView()
        {
            _rightBar = new SearchBarView(true);
            InitializeComponent();
        }

        public FrameworkElement RightBar => _rightBar;

        private void Category_Click(object sender, RoutedEventArgs e)
        {
            // The DataContext of the clicked element is the category to open.
            this.GetBindModel<CategoriesViewModel>().OpenCategory((dravivioCategory)((FrameworkElement)sender).DataContext);
        }

        private static void Navigate(FrameworkElement view)
        {
            // Every navigation creates a fresh view; no view is reused between clicks.
            IoC.Get<IEventAggregator>().PublishOnUIThread(new MainNavigateMessage(view));
        }

        private void Popular_Click(object sender, RoutedEventArgs e) => Navigate(new PopularRoutesView());

        private void Premium_Click(object sender, RoutedEventArgs e) => Navigate(new PremiumRoutesView());

        private void Favourite_Click(object sender, RoutedEventArgs e) => Navigate(new FavouriteRoutesView());
    }
}
