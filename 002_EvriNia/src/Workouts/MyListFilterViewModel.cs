/*
 * Holds the workout filter choices from the side panel and broadcasts them. Each property setter
 * stores its value and then publishes, on the UI thread, a FilterWorkoutsMessage holding all five
 * current values. The class also handles SetDefaultSortMessage, but only between Loaded and
 * Unloaded, because those calls subscribe it to and unsubscribe it from the shared event
 * aggregator.
 */
using System;
using Caliburn.Micro;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;
using alroVel.Device;
using alroVel.Workout;
using EvriNia.Controls;
using alroVel;

namespace EvriNia.Workouts
{
    public class MyListFilterViewModel : ViewAware, IHandle<SetDefaultSortMessage>
    {
        private SortedBy _sortedBy;
        private Duration _duration;
        private TSS _TSS;
        private dravivioWorkoutType _type;
        private int _rating;
        private readonly IEventAggregator messanger;        

        public SortedBy SortedBy
        {
            get
            {
                return _sortedBy;
            }
            set
            {
                _sortedBy = value;
                // Only SortedBy raises a property change, so a default sort set from outside also
                // updates the panel's bound control. The other setters publish without notifying.
                NotifyOfPropertyChange("SortedBy");
                Filter();
            }
        }

        public Duration Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
                Filter();
            }
        }

        public TSS TSS
        {
            get
            {
                return _TSS;
            }
            set
            {
                _TSS = value;
                Filter();
            }
        }

        public dravivioWorkoutType WorkoutType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                Filter();
            }
        }

        public int Rating
        {
            get
            {
                return _rating;
            }
            set
            {
                _rating = value;
                Filter();
            }
        }

        public MyListFilterViewModel()
        {
            messanger = IoC.Get<IEventAggregator>();

            // The type starts as All. The other fields keep their default values until a setter
            // changes them.
            _type = dravivioWorkoutType.All;
        }        

        public void Loaded()
        {
            messanger.Subscribe(this);
        }

        public void Unloaded()
        {
            messanger.Unsubscribe(this);
        }

        void Filter()
        {
            messanger.PublishOnUIThread(new FilterWorkoutsMessage(SortedBy, Duration, TSS, WorkoutType, Rating));            
        }

        public void Handle(SetDefaultSortMessage message)
        {
            // Going through the setter means a default sort both updates the panel and republishes
            // the whole filter with the current values of the other fields.
            SortedBy = message.SortedBy;
        }
    }
}
