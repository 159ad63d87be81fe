/*
 * Extension methods narrow and order a sequence of activity list items by a training type, a
 * distance band, a duration band and a sort key. ActivitiesViewModel chains them as Select, Limit
 * by distance, Limit by duration, then Sort, and ends with ToArray. Each method checks only the
 * sequence for null and returns a deferred LINQ query, so nothing is evaluated until the caller
 * enumerates the result.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Activities.Messages;
using EvriNia.Routes;
using alroVel.Training;

namespace EvriNia.Activities
{
    public static class ActivitiesFilter
    {
        public static IEnumerable<dravivioActivityListItem> Sort(this IEnumerable<dravivioActivityListItem> activities, SortedBy sort)
        {
            if (activities == null)
            {
                throw new ArgumentNullException(nameof(activities));
            }

            switch (sort)
            {
                case SortedBy.Date:
                    // Newest first. OrderByDescending is stable, so activities with equal start
                    // times keep their incoming order.
                    return activities.OrderByDescending(a => a.StartTime);
                case SortedBy.TypeOfActivity:
                    // Groups by type in ascending enum order and, inside each type, lists the
                    // oldest first, unlike the Date case.
                    return activities.OrderBy(a => a.TrainingType).ThenBy(a => a.StartTime);
                case SortedBy.Duration:
                    return activities.OrderByDescending(a => a.DurationPrecise);
                case SortedBy.TSS:
                    // Reads the statistic from the wrapped activity info rather than from the list
                    // item itself.
                    return activities.OrderByDescending(a => a.Activity.StatisticTSS);
                default:
                    throw new ArgumentOutOfRangeException("sort=" + sort);
            }
        }

        public static IEnumerable<dravivioActivityListItem> Limit(this IEnumerable<dravivioActivityListItem> activities, Duration duration)
        {
            if (activities == null)
            {
                throw new ArgumentNullException(nameof(activities));
            }

            switch (duration)
            {
                case Duration.All:
                    return activities;
                case Duration.Half:
                    // Bands are half-open, with the lower bound included and the upper bound
                    // excluded, so exactly 30 minutes falls in One, not Half. TotalMinutes is
                    // fractional, so 29.99 minutes stays in Half and 45.5 minutes lands in One.
                    return activities.Where(a => a.DurationPrecise.TotalMinutes < 30);
                case Duration.One:
                    return activities.Where(a => a.DurationPrecise.TotalMinutes >= 30 && a.DurationPrecise.TotalMinutes < 60);
                case Duration.Two:
                    return activities.Where(a => a.DurationPrecise.TotalMinutes >= 60 && a.DurationPrecise.TotalMinutes < 120);
                case Duration.OverTwo:
                    return activities.Where(a => a.DurationPrecise.TotalMinutes >= 120);
                default:
                    throw new NotImplementedException("duration");
            }
        }

        public static IEnumerable<dravivioActivityListItem> Limit(this IEnumerable<dravivioActivityListItem> activities, Distance distance)
        {
            if (activities == null)
            {
                throw new ArgumentNullException(nameof(activities));
            }

            switch (distance)
            {
                case Distance.All:
                    return activities;
                case Distance.Ten:
                    // Same half-open banding as the duration filter, compared in whatever unit the
                    // list item's Distance uses: a value of 20 matches Thirty, not Twenty, and 9.9
                    // matches Ten.
                    return activities.Where(a => a.Distance < 10);
                case Distance.Twenty:
                    return activities.Where(a => a.Distance >= 10 && a.Distance < 20);
                case Distance.Thirty:
                    return activities.Where(a => a.Distance >= 20 && a.Distance < 30);
                case Distance.Fifty:
                    return activities.Where(a => a.Distance >= 30 && a.Distance < 50);
                case Distance.SeventyFive:
                    return activities.Where(a => a.Distance >= 50 && a.Distance < 75);
                case Distance.Hundred:
                    return activities.Where(a => a.Distance >= 75 && a.Distance < 100);
                case Distance.AboveHundred:
                    return activities.Where(a => a.Distance >= 100);
                default:
                    throw new NotImplementedException(nameof(distance));
            }
        }

        public static IEnumerable<dravivioActivityListItem> Select(this IEnumerable<dravivioActivityListItem> activities, dravivioTrainingType trainingType)
        {
            if (activities == null)
            {
                throw new ArgumentNullException(nameof(activities));
            }

            // Unspecify acts as the no-filter value and passes every activity through.
            if (trainingType == dravivioTrainingType.Unspecify)
            {
                return activities;
            }

            return activities.Where(a => a.TrainingType == trainingType);
        }
    }
}
