/*
 * Holds the four filter choices for the activity list and broadcasts them through the event
 * aggregator: every setter stores its value and at once publishes a FilterActivitiesMessage
 * carrying all four current choices, which ActivitiesViewModel handles by rebuilding its list.
 */
using System;
using Caliburn.Micro;
using EvriNia.Routes;
using EvriNia.Activities.Messages;
using alroVel.Training;

namespace EvriNia.Activities
{
    public class ActivitiesFilterViewModel : ViewAware
    {
        private SortedBy _sortedBy;
        private readonly IEventAggregator messenger;
        private Distance _distance;
        private dravivioTrainingType _type;
        private Duration _duration;

        public SortedBy SortedBy
        {
            get
            {
                return _sortedBy;
            }
            set
            {
                _sortedBy = value;
                // Publishes on every assignment, including one that repeats the current value.
                Filter();
            }
        }

        public Distance Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                _distance = value;
                Filter();
            }
        }

        public dravivioTrainingType ActivityType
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

        public ActivitiesFilterViewModel()
        {
            // Must come before the property assignments below, since each setter calls Filter,
            // which uses messenger. The constructor therefore publishes four messages, the last
            // one holding all the defaults.
            messenger = IoC.Get<IEventAggregator>();
            SortedBy = SortedBy.Date;
            Distance = Distance.All;
            ActivityType = dravivioTrainingType.Unspecify;
            Duration = Duration.All;
        }

        public void Filter()
        {
            // Delivery is marshalled to the UI thread, so handlers can set bound properties
            // directly.
            messenger.PublishOnUIThread(new FilterActivitiesMessage(SortedBy, Distance, ActivityType, Duration));
        }

        public void Subscribe()
        {
            messenger.Subscribe(this);
        }

        public void Unsubscribe()
        {
            messenger.Unsubscribe(this);
        }
    }
}
