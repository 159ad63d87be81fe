/*
 * Immutable filter request that carries a sort order, distance, training type and duration choice.
 * The unqualified Distance, Duration and SortedBy resolve to the EvriNia.Routes enums, not the
 * Workouts ones.
 */
using System;
using alroVel.Training;
using EvriNia.Routes;

namespace EvriNia.Activities.Messages
{
    public class FilterActivitiesMessage
    {
        public SortedBy SortedBy { get; private set; }
        public Distance Distance { get; private set; }
        public dravivioTrainingType Type { get; private set; }
        public Duration Duration { get; private set; }

        /// <summary>
        /// Values are stored exactly as given, with no checks.
        /// </summary>
        public FilterActivitiesMessage(SortedBy sort, Distance distance, dravivioTrainingType type, Duration duration)
        {
            this.SortedBy = sort;
            this.Distance = distance;
            this.Type = type;
            this.Duration = duration;
        }
    }
}
