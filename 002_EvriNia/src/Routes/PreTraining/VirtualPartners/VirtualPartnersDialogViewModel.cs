/*
 * Lets the user pick a recorded ride on the current route as a virtual partner. DoLoad publishes
 * CurrentRouteRequestMessage, and PretrainingViewModel answers it. The response handler creates a
 * partner manager for that route and a lazy-loading collection with pages of 100, then starts a
 * search. The edited filter reaches the provider's filter only when a search starts. A sort change
 * or Enter in the name box starts a search. If the filter changed while a load was running,
 * LoadingFinished queues another search.
 */
using Caliburn.Micro;
using alroVel.Route.RouteRecords;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using EvriNia.Controls;
using EvriNia.Helper.DataVirtualization;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    /// <summary>
    /// Holds the editable search filter. Changing UserName raises no notification and starts no
    /// search, while choosing a sort does both.
    /// </summary>
    public class VirtualPartnerDialogFilter : Caliburn.Micro.PropertyChangedBase
    {
        public Action SortChanged { get; set; }

        private dravivioApiOperationGetRouteRecords.Filter _filter = new dravivioApiOperationGetRouteRecords.Filter();

        public dravivioApiOperationGetRouteRecords.Filter Filter
        {
            get { return _filter; }
        }

        public string UserName
        {
            get { return _filter.UserName; }
            set
            {
                // The name is normalized before it is stored. For example, "  Alice " becomes
                // "alice", and a blank or whitespace-only value becomes null.
                value = string.IsNullOrWhiteSpace(value) ? null : value.Trim().ToLower();
                if (_filter.UserName == value)
                    return;

                _filter.UserName = value;
            }
        }

        public bool? SortUserName
        {
            get { return _filter.SortUserName; }
            set
            {
                if (_filter.SortUserName == value)
                    return;

                _filter.SortUserName = value;
                NotifyOfPropertyChange(() => SortUserName);
                // The two sorts exclude each other. Example: setting SortDuration to true while
                // SortUserName is true sets SortUserName to null, which notifies but does not
                // search because the value is null. Only one search then runs.
                if (_filter.SortUserName != null)
                {
                    this.SortDuration = null;
                    OnSortChanged();
                }
            }
        }
        public bool? SortDuration
        {
            get { return _filter.SortDuration; }
            set
            {
                if (_filter.SortDuration == value)
                    return;

                _filter.SortDuration = value;
                NotifyOfPropertyChange(() => SortDuration);
                if (_filter.SortDuration != null)
                {
                    this.SortUserName = null;
                    OnSortChanged();
                }
            }
        }

        private void OnSortChanged()
        {
            if (SortChanged != null)
                SortChanged();
        }
    }

    public class VirtualPartnersDialogViewModel : SubscribedViewModelBase, Caliburn.Micro.IHandle<CurrentRouteResponseMessage>
    {

        private LazyLoadingCollection<dravivioRouteRecord> _routeRecords;
        private string _routeName;
        private readonly VirtualPartnerDialogFilter _filter;
        private readonly dravivioUser _user;
        private readonly VirtualPartnerProvider _partnerProvider;

        public VirtualPartnersDialogViewModel()
        {
            _user = Caliburn.Micro.IoC.Get<alroVel.User.dravivioUsersManager>().LoggedUser;
            _filter = new VirtualPartnerDialogFilter();
            // A sort change starts a search right away.
            _filter.SortChanged = StartSearch;
            _partnerProvider = new VirtualPartnerProvider();
        }

        /// <summary>
        /// Set by the window that hosts the dialog. PartnerSelected uses it to close the dialog
        /// with the chosen record.
        /// </summary>
        public IInfoWindow InfoWindow { private get; set; }

        
        public LazyLoadingCollection<dravivioRouteRecord> RouteRecords
        {
            get { return _routeRecords; }
            set
            {
                _routeRecords = value;
                NotifyOfPropertyChange(() => RouteRecords);
            }
        }

        public string RouteName
        {
            get { return _routeName; }
            set
            {
                _routeName = value;
                NotifyOfPropertyChange(() => RouteName);
            }
        }
        
        public VirtualPartnerDialogFilter Filter
        {
            get { return _filter; }
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            // The answer arrives in Handle(CurrentRouteResponseMessage), which creates
            // RouteRecords.
            _messenger.PublishOnUIThread(new CurrentRouteRequestMessage());
        }


        public void PartnerSelected(dravivioRouteRecord selectedPartner)
        {
            this.InfoWindow.CloseWithResult(selectedPartner);
        }

        public void FilterUserNameKeyDowm(KeyEventArgs e)
        {
            if (e.Handled)
                return;

            switch (e.Key)
            {
                case Key.Return:
                    StartSearch();
                    break;
            }
        }

        public void StartSearch()
        {
            // Requests are ignored while a load runs. RouteRecords_LoadingFinished picks up filter
            // changes made in the meantime.
            if (RouteRecords.IsLoading)
                return;

            // Applies the edited filter to the provider's own filter object, which FetchRange
            // uses. The later comparison in LoadingFinished depends on this.
            _partnerProvider.Filter.Update(_filter.Filter);
            RouteRecords.StartLoading();
        }

        public void Handle(CurrentRouteResponseMessage message)
        {
            RouteName = message.Route.Name;
            // Each response creates a manager bound to that route's ID and the logged user.
            _partnerProvider.PartnerManager = new dravivioVirtualPartnerManager(message.Route.ID, _user);

            RouteRecords = new LazyLoadingCollection<dravivioRouteRecord>(_partnerProvider, pageSize: 100);
            this.RouteRecords.LoadingFinished += RouteRecords_LoadingFinished;
            StartSearch();
        }

        private void RouteRecords_LoadingFinished(object sender, EventArgs e)
        {
            // If the filter was edited during the load, another search is queued. The background
            // priority lets the current handler finish first. The view must be a DispatcherObject
            // for this cast to work.
            if (!_partnerProvider.Filter.Equals(_filter.Filter))
            {
                ((System.Windows.Threading.DispatcherObject)this.GetView()).Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => StartSearch()));
            }
        }

        /// <summary>
        /// Serves pages to the lazy-loading collection through the partner manager.
        /// </summary>
        internal class VirtualPartnerProvider : IItemsProvider<dravivioRouteRecord>
        {
            internal dravivioVirtualPartnerManager PartnerManager { get; set; }
            private dravivioApiOperationGetRouteRecords.Filter _filter = new dravivioApiOperationGetRouteRecords.Filter();

            internal dravivioApiOperationGetRouteRecords.Filter Filter
            {
                get { return _filter; }
            }

            public async Task<System.Collections.Generic.IList<dravivioRouteRecord>> FetchRange(int offset, int pageSize)
            {
                // Returns null until Handle has assigned a manager.
                if (this.PartnerManager == null)
                    return null;

                return await this.PartnerManager.SearchAsync(this.Filter, offset, pageSize);
            }
        }
    }
}
