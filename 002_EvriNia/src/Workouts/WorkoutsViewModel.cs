/*
 * Common base for the workout lists. The constructor takes the workout manager from the IoC
 * container, and a derived class fills _all. Each FilterWorkoutsMessage rebuilds Workouts from
 * _all by duration, TSS, type and rating, then sorts the result. A message that arrives while _all
 * is still null is only kept in lastFilterMessage. Choosing a workout publishes a navigation to
 * its pre-training view instead of holding a selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Main;
using EvriNia.Routes;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Base of the workout lists: keeps every loaded workout in _all and shows the subset the
    /// filter bar's last message selects, sorted as it asks.
    /// </summary>
    public abstract class WorkoutsViewModel : SubscribedViewModelBase, IHandle<FilterWorkoutsMessage>
    {
        protected readonly dravivioWorkoutManager _manager;
        protected dravivioWorkout[] _all;
        protected FilterWorkoutsMessage lastFilterMessage;
        private dravivioWorkout[] _workouts;

        protected WorkoutsViewModel()
        {
            _manager = IoC.Get<dravivioWorkoutManager>();
        }

        public dravivioWorkout[] Workouts
        {
            get { return _workouts; }
            set
            {
                _workouts = value;
                NotifyOfPropertyChange(() => Workouts);
            }
        }

        /// <summary>True means table view; shared with the route lists.</summary>
        public bool ViewMode
        {
            get { return Properties.Settings.Default.DefaultViewMode == DefaultViewMode.Table; }
            set
            {
                Properties.Settings.Default.DefaultViewMode = value ? DefaultViewMode.Table : DefaultViewMode.Details;
                Properties.Settings.Default.Save();
                NotifyOfPropertyChange(() => ViewMode);
            }
        }

        /// <summary>Choosing a workout in the list opens its pre-training screen.</summary>
        public dravivioWorkout SelectedWorkout
        {
            // Always null, so the selection is never kept here.
            get { return null; }
            set
            {
                if (value != null)
                    _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(value)));
            }
        }

        public void Handle(FilterWorkoutsMessage message)
        {
            lastFilterMessage = message;
            if (_all == null)
                return;
            // For example, a 45-minute workout passes Duration.One and fails Duration.Half. Any
            // workout rated below message.Rating is dropped.
            IEnumerable<dravivioWorkout> list = _all.Where(w => InDuration(w.DurationTimeSpan.TotalMinutes, message.Duration)
                && InTss(w.TSS, message.TSS)
                && (message.WorkoutType == dravivioWorkoutType.All || w.Type == message.WorkoutType)
                && w.Rating >= message.Rating);
            switch (message.SortedBy)
            {
                case SortedBy.Duration: list = list.OrderBy(w => w.Duration); break;
                case SortedBy.TSS: list = list.OrderBy(w => w.TSS); break;
                // Rating sorts highest first. Every other case, including an unknown value, sorts
                // by name.
                case SortedBy.Rating: list = list.OrderByDescending(w => w.Rating); break;
                default: list = list.OrderBy(w => w.Name); break;
            }
            Workouts = list.ToArray();
        }

        /// <summary>
        /// Upper bounds are inclusive: exactly 30 minutes counts as Half, 60 as One and 120 as Two.
        /// </summary>
        private static bool InDuration(double minutes, Duration duration)
        {
            switch (duration)
            {
                case Duration.Half: return minutes <= 30;
                case Duration.One: return minutes > 30 && minutes <= 60;
                case Duration.Two: return minutes > 60 && minutes <= 120;
                case Duration.Three: return minutes > 120;
                default: return true;
            }
        }

        private static bool InTss(float tss, TSS bucket)
        {
            // Bucket i covers (bounds[i-1], bounds[i]], so TSS values other than All must be 1 to
            // 6. Bucket 2 takes 26 or 50 but not 25. Because the lower bound is exclusive, a TSS
            // of exactly 0 gets in only through the extra i == 1 test.
            float[] bounds = { 0, 25, 50, 75, 100, 200, float.MaxValue };
            if (bucket == TSS.All)
                return true;
            int i = (int)bucket;
            return tss > bounds[i - 1] && tss <= bounds[i] || i == 1 && tss == 0;
        }
    }
}
