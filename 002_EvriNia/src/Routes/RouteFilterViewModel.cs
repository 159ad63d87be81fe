/*
 * Keeps the sort order and filter settings for a route list and calls FilterAction whenever the
 * sort or a filter value changes through its properties. All filter values live in one
 * RouteFilterParams object, exposed by FilterParams, so the callback can read the current settings
 * there. ShowMetricFilter is set once from the logged user's unit system. SetSortedBy is the only
 * way to change the order without notifying or filtering.
 */
using Caliburn.Micro;
using System;

namespace EvriNia.Routes
{
    public class RouteFilterViewModel : ViewModelBase
    {
        private SortedBy _sortedBy;
        private RouteFilterParams _filterParams;
        private bool _showMetricFilter;
        private bool _isEnabled = true;
        /// <summary>
        /// IsEnabled starts true. IsEnabled, SortOnly and ShowMetricFilter only raise changes and
        /// never run the filter.
        /// </summary>
        private bool _sortOnly;

        public RouteFilterViewModel()
        {
            _sortedBy = SortedBy.Name;
            _filterParams = RouteFilterParams.NoFilter;

            // Needs a logged user at construction. The metric filter is shown only for the Metric
            // unit system.
            ShowMetricFilter = IoC.Get<alroVel.User.dravivioUsersManager>().LoggedUser.UnitSystem == alroVel.User.dravivioUser.dravivioUserUnitSystem.Metric;
        }

        /// <summary>
        /// Optional callback. While it is null, property changes only notify.
        /// </summary>
        public Action FilterAction { get; set; }

        public RouteFilterParams FilterParams { get { return _filterParams; } }

        public SortedBy SortedBy
        {
            get { return _sortedBy; }
            set
            {
                _sortedBy = value;

                // Notifies before running the filter, so the callback already sees the new value.
                NotifyOfPropertyChange(nameof(SortedBy));

                DoFilter();
            }
        }

        public Distance Distance
        {
            get { return _filterParams.Distance; }
            set
            {
                // Changes the shared filter object in place, so FilterParams reflects it at once.
                _filterParams.Distance = value;

                NotifyOfPropertyChange(nameof(Distance));

                DoFilter();
            }
        }

        public AverageGrade AverageGrade
        {
            get { return _filterParams.AverageGrade; }
            set
            {
                _filterParams.AverageGrade = value;

                NotifyOfPropertyChange(nameof(AverageGrade));

                DoFilter();
            }
        }

        public MaxGrade MaxGrade
        {
            get { return _filterParams.MaxGrade; }
            set
            {
                _filterParams.MaxGrade = value;

                NotifyOfPropertyChange(nameof(MaxGrade));

                DoFilter();
            }
        }

        public int Rating
        {
            get { return _filterParams.Rating; }
            set
            {
                _filterParams.Rating = value;

                NotifyOfPropertyChange(nameof(Rating));

                DoFilter();
            }
        }

        public bool ShowMetricFilter
        {
            get { return _showMetricFilter; }
            set
            {
                _showMetricFilter = value;

                NotifyOfPropertyChange(nameof(ShowMetricFilter));
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;

                NotifyOfPropertyChange(nameof(IsEnabled));
            }
        }

        public bool SortOnly
        {
            get { return _sortOnly; }
            set
            {
                _sortOnly = value;

                NotifyOfPropertyChange(nameof(SortOnly));
            }
        }

        /// <summary>
        /// Sets the order without raising a change or calling FilterAction. A view bound to
        /// SortedBy is not told.
        /// </summary>
        public void SetSortedBy(SortedBy sortedBy)
        {
            _sortedBy = sortedBy;
        }

        private void DoFilter()
        {
            if (FilterAction != null)
                FilterAction.Invoke();
        }
    }
}
