/*
 * Shows the route manager's categories and keeps them current: loading subscribes to the manager's
 * SynchronizationFinished event and reads the list, each successful synchronization rereads it,
 * and unloading unsubscribes. Opening a category or receiving a route search publishes a
 * navigation message to another view.
 */
using System.Collections.Generic;
using System.Windows;

using Caliburn.Micro;

using alroVel;
using alroVel.Category;
using alroVel.Route;
using alroVel.Synchronization;

namespace EvriNia.Routes
{
    public class CategoriesViewModel : SubscribedViewModelBase, IHandle<SearchRoutesMessage>
    {
        private dravivioRouteManager routeManager;

        private IEnumerable<dravivioCategory> _categories;
        public IEnumerable<dravivioCategory> Categories
        {
            get { return _categories; }

            set
            {
                _categories = value;
                NotifyOfPropertyChange(() => Categories);
            }
        }

        public CategoriesViewModel()
        {
            routeManager = IoC.Get<dravivioRouteManager>();
        }

        public void OpenCategory(dravivioCategory category)
        {
            _messenger.PublishOnUIThread(new Main.MainNavigateMessage(new CategoryRoutesView(category)));
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // Subscribing before the first read means a synchronization that finishes right after
            // loading still refreshes the list.
            routeManager.SynchronizationFinished += RouteManager_SynchronizationFinished;

            LoadCategories();
        }

        protected override void DoUnload()
        {
            routeManager.SynchronizationFinished -= RouteManager_SynchronizationFinished;
            base.DoUnload();
        }

        private void LoadCategories()
        {
            Categories = routeManager.Categories;
        }

        private void RouteManager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            // A failed synchronization keeps the last loaded categories instead of replacing them.
            if (!success) return;

            LoadCategories();
        }

        public void Handle(SearchRoutesMessage message)
        {
            // Needs the view to be attached and to be a CategoriesView; its RightBar element is
            // handed to the browse view as the filter panel.
            FrameworkElement filterElement = (GetView() as CategoriesView).RightBar;
            _messenger.PublishOnCurrentThread(new Main.MainNavigateMessage(new BrowseRoutesView(message, filterElement)));
        }
    }
}
