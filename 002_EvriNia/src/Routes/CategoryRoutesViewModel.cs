/*
 * Lists the routes of one category through the synchronized route list of the base class. The
 * constructor fetches the category's route overviews from the shared route manager. The category
 * id can force rating order when the filter is attached, and loading picks the text shown for an
 * empty list.
 */
using Caliburn.Micro;

using alroVel;
using alroVel.Category;
using alroVel.Route;
using alroVel.Route.Rlv;
using alroVel.Synchronization;
using alroVel.User;

using static EvriNia.Resources;

namespace EvriNia.Routes
{
    public class CategoryRoutesViewModel : SynchronizedRoutesViewModel
    {
        private dravivioCategory category;

        private string _categoryName;
        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                _categoryName = value;
                NotifyOfPropertyChange(() => CategoryName);
            }
        }

        private string _emptyListMessage;
        public string EmptyListMessage
        {
            get { return _emptyListMessage; }

            set
            {
                _emptyListMessage = value;
                NotifyOfPropertyChange(() => EmptyListMessage);
            }
        }

        public CategoryRoutesViewModel(dravivioCategory category)
        {
            // A null category is rejected here, since every later step reads its Id or Name.
            Preconditions.CheckArgumentNotNull(category, nameof(category));

            this.category = category;

            CategoryName = category.Name;

            // _routeManager is already set by the base constructor, and NullToEmpty keeps
            // _managerList non-null, which the base DoLoad needs when it subscribes and
            // synchronizes.
            _managerList = dravivioSynchronizableCollection<dravivioRouteOverview>.NullToEmpty(_routeManager.GetRouteOverviewsByCategoryId(category.Id));
        }

        public override void SetData(RouteFilterViewModel filterViewModel)
        {
            // Id 1 overrides the sort before the base call stores the filter and hooks up
            // filtering, so the first filter pass already uses rating order.
            if (category.Id == 1)
            {
                filterViewModel.SortedBy = SortedBy.Rating;
            }
            base.SetData(filterViewModel);
        }

        public void GoBack()
        {
            _messenger.PublishOnUIThread(new Main.MainNavigateMessage(new CategoriesView()));
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // Runs after base.DoLoad has loaded the routes and called Synchronize; ids 2 and 3 get
            // their own texts, and any other id gets the generic one.
            switch (category.Id)
            {
                case 2: EmptyListMessage = txtNoCreatedRoutes;
                    break;
                case 3: EmptyListMessage = txtNoFavouriteRoutes;
                    break;
                default: EmptyListMessage = txtNoRoutes;
                    break;
            }
        }
    }
}
